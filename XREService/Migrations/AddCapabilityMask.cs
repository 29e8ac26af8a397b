/*
 * Adds four nullable integer columns to ExportPresets and a ClosedCaptionMode column to
 * ExportInfos, and removes them again on downgrade. Up uses plain AddColumn calls. Down instead
 * rebuilds both tables with SQLite SQL: it copies each table into a NEW_ table that lacks the
 * added columns, swaps the tables while foreign keys are switched off, and then recreates the
 * indexes.
 */
using Microsoft.EntityFrameworkCore.Migrations;

using XREService.Models;

namespace XREService.Migrations
{
	public partial class AddCapabilityMask : Migration
	{
		/// <summary>
		/// The AddColumn calls only add new nullable columns, so their order does not matter and no
		/// existing data is changed.
		/// </summary>
		protected override void Up( MigrationBuilder migrationBuilder )
		{
			// Because a default is given, existing preset rows receive the
			// CtsPlugInDynamicExporterCapsMask_v1 constant instead of NULL, and so do new rows
			// inserted without this column.
			migrationBuilder.AddColumn<int>(
				name: "DynamicCapabilityMask",
				table: "ExportPresets",
				nullable: true,
				defaultValue: CtsPlugInDynamicCaps.CtsPlugInDynamicExporterCapsMask_v1 );

			// No default value is given, so every existing row receives NULL for this column.
			migrationBuilder.AddColumn<int>(
				name: "ExporterPassThroughDataType",
				table: "ExportPresets",
				nullable: true );

			// Same as above: existing rows get NULL.
			migrationBuilder.AddColumn<int>(
				name: "ExporterPassThroughDataTypeMask",
				table: "ExportPresets",
				nullable: true );

			// As with DynamicCapabilityMask, existing presets are filled with the static v1 mask
			// constant instead of NULL.
			migrationBuilder.AddColumn<int>(
				name: "StaticCapabilityMask",
				table: "ExportPresets",
				nullable: true,
				defaultValue: CtsPlugInStaticCaps.CtsPlugInStaticExporterCapsMask_v1 );

			// Existing export settings get no ClosedCaptionMode (NULL).
			migrationBuilder.AddColumn<int>(
				name: "ClosedCaptionMode",
				table: "ExportInfos",
				nullable: true );
		}

		protected override void Down( MigrationBuilder migrationBuilder )
		{
			// Recreate the Export Info table and copy existing the data
			migrationBuilder.Sql( @"CREATE TABLE NEW_ExportInfos (
                                    ExportInfoId BLOB NOT NULL CONSTRAINT PK_ExportInfos PRIMARY KEY,
                                    ExportPresetId BLOB NOT NULL,
                                    ProjectTemplateId BLOB NULL,
                                    ExportTo16bit2ch INTEGER NOT NULL,
                                    DisplayTimecode INTEGER NOT NULL,
                                    ExportBetweenInOut INTEGER NOT NULL,
                                    ExportGrowing INTEGER NOT NULL,
                                    RestripeTimeCode INTEGER NOT NULL,
                                    StartTimeCode TEXT NULL, 
                                    CONSTRAINT FK_ExportInfos_ExportPresets_ExportPresetId FOREIGN KEY(ExportPresetId) REFERENCES ExportPresets(ExportPresetId) ON DELETE CASCADE,
                                    CONSTRAINT FK_ExportInfos_ProjectTemplates_ProjectTemplateId FOREIGN KEY(ProjectTemplateId) REFERENCES ProjectTemplates(ProjectTemplateId) ON DELETE SET NULL                                
                                );" );

			// INSERT without a column list maps columns by position, so this SELECT list must
			// match the column order of NEW_ExportInfos. ClosedCaptionMode is not selected, so its
			// values are lost.
			migrationBuilder.Sql( @"INSERT INTO NEW_ExportInfos 
                                        SELECT 
                                            ExportInfoId,
                                            ExportPresetId,
                                            ProjectTemplateId,
                                            ExportTo16bit2ch,
                                            DisplayTimecode,
                                            ExportBetweenInOut,
                                            ExportGrowing,
                                            RestripeTimeCode,
                                            StartTimeCode
                                        FROM ExportInfos;" );

			// Recreate the Export Preset table and copy existing the data
			migrationBuilder.Sql( @"CREATE TABLE NEW_ExportPresets (
                                    ExportPresetId BLOB NOT NULL CONSTRAINT PK_ExportPresets PRIMARY KEY,
                                    ExportPresetName TEXT NOT NULL,
                                    ExportPresetVisibleName TEXT NOT NULL,
                                    Contents TEXT NOT NULL,
                                    StaticCapability INTEGER NOT NULL,
                                    DynamicCapability INTEGER NOT NULL,
                                    CustomFolderSelectionDialog INTEGER NOT NULL,
                                    FileExtentions TEXT NULL
                                    );" );

			// The four mask and pass-through columns are left out here, so their data is
			// discarded. NEW_ExportPresets declares no foreign keys of its own.
			migrationBuilder.Sql( @"INSERT INTO NEW_ExportPresets 
                                        SELECT 
                                            ExportPresetId,
                                            ExportPresetName,
                                            ExportPresetVisibleName,
                                            Contents,
                                            StaticCapability,
                                            DynamicCapability,
                                            CustomFolderSelectionDialog,
                                            FileExtentions
                                        FROM ExportPresets;" );

			// Rebuild the database
			migrationBuilder.Sql( @"PRAGMA foreign_keys=OFF", suppressTransaction: true );

			// Drop the current tables that are using the capability masks
			migrationBuilder.Sql( @"DROP TABLE ExportInfos", suppressTransaction: true );
			migrationBuilder.Sql( @"ALTER TABLE NEW_ExportInfos RENAME TO ExportInfos", suppressTransaction: true );

			migrationBuilder.Sql( @"DROP TABLE ExportPresets", suppressTransaction: true );
			// ExportInfos' foreign key refers to the table by the name ExportPresets, so after
			// this rename it points at the rebuilt preset table.
			migrationBuilder.Sql( @"ALTER TABLE NEW_ExportPresets RENAME TO ExportPresets", suppressTransaction: true );

			// Turn the foreign key back on
			migrationBuilder.Sql( @"PRAGMA foreign_keys=ON", suppressTransaction: true );

			// Make sure we recreated the contents of the table correctly
			migrationBuilder.Sql( @"PRAGMA foreign_key_check", suppressTransaction: true );

			// The rebuilt tables have lost the indexes of the old ones.
			migrationBuilder.CreateIndex( name: "IX_ExportInfos_ExportPresetId", table: "ExportInfos", column: "ExportPresetId" );
			migrationBuilder.CreateIndex( name: "IX_ExportInfos_ProjectTemplateId", table: "ExportInfos", column: "ProjectTemplateId" );
			// The copied rows already satisfy this unique index, because the old table enforced
			// the same uniqueness on ExportPresetName.
			migrationBuilder.CreateIndex( name: "IX_ExportPresets_ExportPresetName", table: "ExportPresets", column: "ExportPresetName", unique: true );

		}
	}
}
