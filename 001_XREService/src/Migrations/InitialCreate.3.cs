using System;
using Microsoft.EntityFrameworkCore.Migrations;

namespace XREService.Migrations {
    public partial class InitialCreate : Migration {
        /// <summary>
        /// Creates only the subscription tables; the Changes table must already exist because
        /// SubscriptionChanges references it, so this step fails on a database without it.
        /// </summary>
        protected override void Up(MigrationBuilder migrationBuilder) {
            migrationBuilder.CreateTable(
                name: "Subscriptions",
                columns: table => new {
                    SubscriptionId = table.Column<Guid>(nullable: false),
                    Expiry = table.Column<DateTime>(nullable: true)
                },
                constraints: table => {
                    table.PrimaryKey("PK_Subscriptions", x => x.SubscriptionId);
                });

            // Deleting a subscription removes its filters through the cascade below, so filters
            // never outlive their subscription.
            migrationBuilder.CreateTable(
                name: "SubscriptionFilters",
                columns: table => new {
                    SubscriptionFilterId = table.Column<Guid>(nullable: false),
                    Resource = table.Column<int>(nullable: false),
                    Event = table.Column<int>(nullable: false),
                    SubscriptionId = table.Column<Guid>(nullable: false),
                    KeyPathPatterns = table.Column<string>(nullable: true)
                },
                constraints: table => {
                    table.PrimaryKey("PK_SubscriptionFilters", x => x.SubscriptionFilterId);
                    table.ForeignKey(
                        name: "FK_SubscriptionFilters_Subscriptions_SubscriptionId",
                        column: x => x.SubscriptionId,
                        principalTable: "Subscriptions",
                        principalColumn: "SubscriptionId",
                        onDelete: ReferentialAction.Cascade);
                });

            // Join table linking each change to every subscription that should receive it.
            migrationBuilder.CreateTable(
                name: "SubscriptionChanges",
                columns: table => new {
                    ChangeId = table.Column<long>(nullable: false),
                    SubscriptionId = table.Column<Guid>(nullable: false)
                },
                constraints: table => {
                    // The composite key allows a change to be queued once per subscription;
                    // inserting the same pair twice violates the key.
                    table.PrimaryKey("PK_SubscriptionChanges", x => new { x.ChangeId, x.SubscriptionId });
                    // Cascades from both sides mean a row disappears when either its change or its
                    // subscription is deleted, so pruning history also clears pending deliveries.
                    table.ForeignKey(
                        name: "FK_SubscriptionChanges_Changes_ChangeId",
                        column: x => x.ChangeId,
                        principalTable: "Changes",
                        principalColumn: "ChangeId",
                        onDelete: ReferentialAction.Cascade);
                    table.ForeignKey(
                        name: "FK_SubscriptionChanges_Subscriptions_SubscriptionId",
                        column: x => x.SubscriptionId,
                        principalTable: "Subscriptions",
                        principalColumn: "SubscriptionId",
                        onDelete: ReferentialAction.Cascade);
                });
        }
    }
}
