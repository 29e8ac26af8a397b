using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using XREService.Models;

namespace XREService.Migrations
{
    [DbContext(typeof(XREServiceContext))]
    [Migration("20181023065025_InitialCreate")]
    public partial class InitialCreate : Migration
    {
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // One row per stored overlay document. KMLData holds the document text itself, and the
            // View, Frustum and CustomView columns keep the view settings saved with it.
            migrationBuilder.CreateTable(
                name: "KMLs",
                columns: table => new
                {
                    KMLId = table.Column<int>(nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    KMLData = table.Column<string>(nullable: true),
                    KMLOriginalFileName = table.Column<string>(nullable: true),
                    KMLReferenceMode = table.Column<string>(nullable: true),
                    ViewLeft = table.Column<double>(nullable: false),
                    ViewRight = table.Column<double>(nullable: false),
                    ViewTop = table.Column<double>(nullable: false),
                    ViewBottom = table.Column<double>(nullable: false),
                    ViewRoll = table.Column<double>(nullable: false),
                    ViewPitch = table.Column<double>(nullable: false),
                    ViewHeading = table.Column<double>(nullable: false),
                    ViewAltitude = table.Column<double>(nullable: false),
                    ViewRange = table.Column<double>(nullable: false),
                    ViewRefLat = table.Column<double>(nullable: false),
                    ViewRefLon = table.Column<double>(nullable: false),
                    ViewRefAlt = table.Column<double>(nullable: false),
                    Frustum_Left = table.Column<double>(nullable: false),
                    Frustum_Right = table.Column<double>(nullable: false),
                    Frustum_Top = table.Column<double>(nullable: false),
                    Frustum_Bottom = table.Column<double>(nullable: false),
                    CustomView_LowerLeft_X = table.Column<double>(nullable: false),
                    CustomView_LowerLeft_Y = table.Column<double>(nullable: false),
                    CustomView_UpperRight_X = table.Column<double>(nullable: false),
                    CustomView_UpperRight_Y = table.Column<double>(nullable: false),
                    CustomView_HorizFov = table.Column<double>(nullable: false),
                    CustomView_VertFov = table.Column<double>(nullable: false),
                    CustomView_BaseView = table.Column<double>(nullable: false),
                    CustomView_HorizAngularAdjustmentMode = table.Column<int>(nullable: false),
                    CustomView_VertAngularAdjustmentMode = table.Column<int>(nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_KMLs", x => x.KMLId);
                });

            migrationBuilder.CreateTable(
                name: "Layers",
                columns: table => new
                {
                    LayerID = table.Column<int>(nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    KMLRefID = table.Column<int>(nullable: false),
                    LayerName = table.Column<string>(nullable: true),
                    LayerType = table.Column<string>(nullable: true),
                    LayerProperties = table.Column<string>(nullable: true),
                    LayerData = table.Column<string>(nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_Layers", x => x.LayerID);
                    table.ForeignKey(
                        name: "FK_Layers_KMLs_KMLRefID",
                        column: x => x.KMLRefID,
                        principalTable: "KMLs",
                        principalColumn: "KMLId",
                        onDelete: ReferentialAction.Cascade);
                });

            // Actors and Files_Layers both reference Layers, so they must be created after it;
            // SQLite checks foreign key targets when rows are inserted, but EF Core emits the
            // tables in dependency order so the schema reads parent before child.
            migrationBuilder.CreateTable(
                name: "Actors",
                columns: table => new
                {
                    ActorID = table.Column<int>(nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    ActorName = table.Column<string>(nullable: true),
                    LayerRefID = table.Column<int>(nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_Actors", x => x.ActorID);
                    table.ForeignKey(
                        name: "FK_Actors_Layers_LayerRefID",
                        column: x => x.LayerRefID,
                        principalTable: "Layers",
                        principalColumn: "LayerID",
                        onDelete: ReferentialAction.Cascade);
                });

            // Files_Layers keeps attached file contents as BLOBs in the same database, so deleting
            // a layer also drops the file bytes through the cascade.
            migrationBuilder.CreateTable(
                name: "Files_Layers",
                columns: table => new
                {
                    Binary_FileID = table.Column<int>(nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    LayerRefID = table.Column<int>(nullable: false),
                    Binary_FileName = table.Column<string>(nullable: true),
                    Binary_Data = table.Column<byte[]>(nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_Files_Layers", x => x.Binary_FileID);
                    table.ForeignKey(
                        name: "FK_Files_Layers_Layers_LayerRefID",
                        column: x => x.LayerRefID,
                        principalTable: "Layers",
                        principalColumn: "LayerID",
                        onDelete: ReferentialAction.Cascade);
                });

            // SymbolId is a long while every other key is an int, so symbols can outnumber the
            // other rows; ActorRefID stays int to match ActorID.
            migrationBuilder.CreateTable(
                name: "Symbols",
                columns: table => new
                {
                    SymbolId = table.Column<long>(nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    ActorRefID = table.Column<int>(nullable: false),
                    Symbol_ClassName = table.Column<string>(nullable: true),
                    Symbol_Data = table.Column<string>(nullable: true),
                    Substitute_ClassName = table.Column<string>(nullable: true),
                    Substitute_Data = table.Column<string>(nullable: true),
                    Scale = table.Column<double>(nullable: false),
                    Rotation = table.Column<double>(nullable: false),
                    X = table.Column<float>(nullable: false),
                    Y = table.Column<float>(nullable: false),
                    Z = table.Column<float>(nullable: false),
                    Visible = table.Column<bool>(nullable: false),
                    Heading = table.Column<float>(nullable: false),
                    Pitch = table.Column<float>(nullable: false),
                    Roll = table.Column<float>(nullable: false),
                    Scale_X = table.Column<float>(nullable: false),
                    Scale_Y = table.Column<float>(nullable: false),
                    Scale_Z = table.Column<float>(nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_Symbols", x => x.SymbolId);
                    // Cascade makes the whole tree go with its root: deleting one KMLs row removes
                    // its Layers, their Actors and Files_Layers, and those actors' Symbols. The
                    // database enforces this only when SQLite foreign keys are enabled on the
                    // connection.
                    table.ForeignKey(
                        name: "FK_Symbols_Actors_ActorRefID",
                        column: x => x.ActorRefID,
                        principalTable: "Actors",
                        principalColumn: "ActorID",
                        onDelete: ReferentialAction.Cascade);
                });

            // SQLite does not index foreign key columns by itself; these indexes keep child
            // lookups and cascading deletes from scanning the whole child table.
            migrationBuilder.CreateIndex(
                name: "IX_Actors_LayerRefID",
                table: "Actors",
                column: "LayerRefID");

            migrationBuilder.CreateIndex(
                name: "IX_Files_Layers_LayerRefID",
                table: "Files_Layers",
                column: "LayerRefID");

            migrationBuilder.CreateIndex(
                name: "IX_Layers_KMLRefID",
                table: "Layers",
                column: "KMLRefID");

            migrationBuilder.CreateIndex(
                name: "IX_Symbols_ActorRefID",
                table: "Symbols",
                column: "ActorRefID");
        }

        /// <summary>
        /// Rolling back removes every table and all stored data; no rows are kept.
        /// </summary>
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Drops run child before parent: Files_Layers and Symbols first, then Actors, Layers
            // and KMLs. Dropping a parent while a child still references it would fail when
            // foreign key enforcement is on.
            migrationBuilder.DropTable(
                name: "Files_Layers");

            migrationBuilder.DropTable(
                name: "Symbols");

            migrationBuilder.DropTable(
                name: "Actors");

            migrationBuilder.DropTable(
                name: "Layers");

            migrationBuilder.DropTable(
                name: "KMLs");
        }
    }
}
