/*
 * Adds six single-column, non-unique indexes to the Jobs table, on its creation, start, end and
 * last-update times and on Priority and State. Down drops the same six by name, which lets the
 * migration be reverted. The Jobs indexes on SourceLocationId and ExportInfoId also appear in the
 * model above but are not touched here.
 */
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Migrations;
using XREService.Models;

namespace XREService.Migrations
{
    [DbContext(typeof(XREServiceContext))]
    [Migration("20190319032421_AddJobIndex")]
    public partial class AddJobIndex : Migration
    {
        /// <summary>
        /// Each index name follows the IX_Table_Column pattern that Down uses to find it, so
        /// renaming one here needs the same rename there.
        /// </summary>
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.CreateIndex(
                name: "IX_Jobs_CreationTimeUtc",
                table: "Jobs",
                column: "CreationTimeUtc");

            migrationBuilder.CreateIndex(
                name: "IX_Jobs_EndTimeUtc",
                table: "Jobs",
                column: "EndTimeUtc");

            migrationBuilder.CreateIndex(
                name: "IX_Jobs_LastUpdateTimeUtc",
                table: "Jobs",
                column: "LastUpdateTimeUtc");

            migrationBuilder.CreateIndex(
                name: "IX_Jobs_Priority",
                table: "Jobs",
                column: "Priority");

            migrationBuilder.CreateIndex(
                name: "IX_Jobs_StartTimeUtc",
                table: "Jobs",
                column: "StartTimeUtc");

            migrationBuilder.CreateIndex(
                name: "IX_Jobs_State",
                table: "Jobs",
                column: "State");
        }

        /// <summary>
        /// Undoes Up one index at a time; the Jobs columns and their data stay, and only the six
        /// indexes are removed.
        /// </summary>
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.DropIndex(
                name: "IX_Jobs_CreationTimeUtc",
                table: "Jobs");

            migrationBuilder.DropIndex(
                name: "IX_Jobs_EndTimeUtc",
                table: "Jobs");

            migrationBuilder.DropIndex(
                name: "IX_Jobs_LastUpdateTimeUtc",
                table: "Jobs");

            migrationBuilder.DropIndex(
                name: "IX_Jobs_Priority",
                table: "Jobs");

            migrationBuilder.DropIndex(
                name: "IX_Jobs_StartTimeUtc",
                table: "Jobs");

            migrationBuilder.DropIndex(
                name: "IX_Jobs_State",
                table: "Jobs");
        }
    }
}
