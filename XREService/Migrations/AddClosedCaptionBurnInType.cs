/*
 * An Entity Framework Core migration for a SQLite store. Up adds two nullable integer
 * closed-caption columns to ExportInfos. Down removes them by rebuilding the table: it creates a
 * copy without those columns, copies the rows, swaps the copy in with foreign-key enforcement off,
 * then re-checks the keys and recreates the indexes.
 */
using Microsoft.EntityFrameworkCore.Migrations;

namespace XREService.Migrations {
    public partial class AddClosedCaptionBurnInType : Migration {
        protected override void Up(MigrationBuilder migrationBuilder) {
            // Both columns are nullable and have no default, so existing ExportInfos rows get NULL
            // in them.
            migrationBuilder.AddColumn<int>(
                name: "ClosedCaptionBurnInStream",
                table: "ExportInfos",
                nullable: true);

            migrationBuilder.AddColumn<int>(
                name: "ClosedCaptionBurnInType",
                table: "ExportInfos",
                nullable: true);

        }

        /// <summary>
        /// Reverses Up by rebuilding ExportInfos without the two columns Up added. The steps must
        /// run in order, because each one expects the table state left by the step before it.
        /// </summary>
        protected override void Down(MigrationBuilder migrationBuilder) {
            // Declares the same columns, primary key and foreign-key rules as ExportInfos, minus
            // ClosedCaptionBurnInStream and ClosedCaptionBurnInType.
            migrationBuilder.Sql("CREATE TABLE NEW_ExportInfos (\r\n" +
                                    "                                    ExportInfoId BLOB NOT NULL CONSTRAINT PK_ExportInfos PRIMARY KEY,\r\n" +
                                    "                                    ExportPresetId BLOB NOT NULL,\r\n" +
                                    "                                    ProjectTemplateId BLOB NULL,\r\n" +
                                    "                                    ExportTo16bit2ch INTEGER NOT NULL,\r\n" +
                                    "                                    DisplayTimecode INTEGER NOT NULL,\r\n" +
                                    "                                    ExportBetweenInOut INTEGER NOT NULL,\r\n" +
                                    "                                    ExportGrowing INTEGER NOT NULL,\r\n" +
                                    "                                    RestripeTimeCode INTEGER NOT NULL,\r\n" +
                                    "                                    StartTimeCode TEXT NULL, \r\n" +
                                    "                                    ClosedCaptionMode INTEGER NULL,\r\n" +
                                    "                                    ClosedCaptionSidecarMatchName TEXT NULL, \r\n" +
                                    "                                    CONSTRAINT FK_ExportInfos_ExportPresets_ExportPresetId FOREIGN KEY(ExportPresetId) REFERENCES ExportPresets(ExportPresetId) ON DELETE CASCADE,\r\n" +
                                    "                                    CONSTRAINT FK_ExportInfos_ProjectTemplates_ProjectTemplateId FOREIGN KEY(ProjectTemplateId) REFERENCES ProjectTemplates(ProjectTemplateId) ON DELETE SET NULL                                \r\n" +
                                "                                );");

            // The INSERT has no column list, so the SELECT order must match the NEW_ExportInfos
            // declaration column for column. The false argument keeps this step inside the
            // migration transaction.
            migrationBuilder.Sql("INSERT INTO NEW_ExportInfos \r\n" +
                                        "                                        SELECT \r\n" +
                                        "                                            ExportInfoId,\r\n" +
                                        "                                            ExportPresetId,\r\n" +
                                        "                                            ProjectTemplateId,\r\n" +
                                        "                                            ExportTo16bit2ch,\r\n" +
                                        "                                            DisplayTimecode,\r\n" +
                                        "                                            ExportBetweenInOut,\r\n" +
                                        "                                            ExportGrowing,\r\n" +
                                        "                                            RestripeTimeCode,\r\n" +
                                        "                                            StartTimeCode,\r\n" +
                                        "                                            ClosedCaptionMode,\r\n" +
                                        "                                            ClosedCaptionSidecarMatchName\r\n" +
                                        "                                        FROM ExportInfos;", false);

            // i hate this but i need a foreign key here and there is no other way to drop columns and/or change column types in EF Core 2.1
            migrationBuilder.Sql("PRAGMA foreign_keys=OFF", true);
            migrationBuilder.Sql("DROP TABLE ExportInfos", true);
            // After the rename, the copied rows sit under the original table name, with the
            // constraint names declared in the CREATE statement.
            migrationBuilder.Sql("ALTER TABLE NEW_ExportInfos RENAME TO ExportInfos", true);
            migrationBuilder.Sql("PRAGMA foreign_keys=ON", true);
            // Once enforcement is back on, this lists any rows whose foreign keys no longer match
            // a parent row.
            migrationBuilder.Sql("PRAGMA foreign_key_check", true);

            // The rebuilt table has lost the indexes of the old one.
            migrationBuilder.CreateIndex(
                name: "IX_ExportInfos_ExportPresetId",
                table: "ExportInfos",
                column: "ExportPresetId");

            // Recreates the index on the nullable ProjectTemplateId key, the second of the two
            // indexes the old table had.
            migrationBuilder.CreateIndex(
                name: "IX_ExportInfos_ProjectTemplateId",
                table: "ExportInfos",
                column: "ProjectTemplateId");

        }
    }
}
