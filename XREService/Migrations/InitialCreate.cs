/*
 * Builds the first version of the SQLite database schema for XREServiceContext and seeds its
 * default settings. Up creates each table only after the tables its foreign keys point to, so
 * principals such as Changes, Config, ExportPresets, ProjectTemplates and Subscriptions come
 * first, and the tables that depend on them follow. The link from Jobs to Locations cannot be
 * declared with Jobs, because Locations is created later and itself points back to Jobs; it is
 * added as the last step instead. Seed rows are inserted once their tables exist, and the indexes
 * are created after all tables are in place.
 */
using System;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using XREService.Models;

namespace XREService.Migrations
{
    [DbContext(typeof(XREServiceContext))]
    [Migration("20181023065025_InitialCreate")]
    public partial class InitialCreate : Migration
    {
        /// <summary>
        /// Runs every step in a fixed order, and each step needs the tables named by its foreign
        /// keys to exist already. Moving a CreateTable above its principal table, or moving a seed
        /// insert above its table, makes the migration fail partway. If Up is edited, the model
        /// snapshot and XREServiceContext have to describe the same schema, or the next generated
        /// migration will try to undo the difference.
        /// </summary>
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Changes has no foreign keys, so it can be created first. The Sqlite:Autoincrement
            // annotation makes SQLite hand out ever-increasing ChangeId values and never reuse the
            // id of a deleted row. SubscriptionChanges relies on this, because an old link can
            // never end up matching a new change.
            migrationBuilder.CreateTable(
                name: "Changes",
                columns: table => new
                {
                    ChangeId = table.Column<long>(nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    Resource = table.Column<int>(nullable: false),
                    Event = table.Column<int>(nullable: false),
                    DataTime = table.Column<DateTime>(nullable: false),
                    Id = table.Column<Guid>(nullable: true),
                    KeyPath = table.Column<string>(nullable: true),
                    Value = table.Column<string>(nullable: true)
                },
                constraints: table =>
                {
                    // ChangeId is a long because the table grows with every recorded change.
                    // SubscriptionChanges uses the same type for its key so the two columns can be
                    // joined.
                    table.PrimaryKey("PK_Changes", x => x.ChangeId);
                });

            // Config is created before WatchSetting because the WatchSetting key is also a foreign
            // key into this table.
            migrationBuilder.CreateTable(
                name: "Config",
                columns: table => new
                {
                    ConfigId = table.Column<int>(nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    ProjectFolderPath = table.Column<string>(nullable: true),
                    DaysKeepHistory = table.Column<int>(nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_Config", x => x.ConfigId);
                });

            // ExportPresetName, ExportPresetVisibleName and Contents are non-null, so an insert
            // that leaves any of them empty fails here rather than storing a partial preset. The
            // unique index created further down also rejects a second preset with the same name.
            migrationBuilder.CreateTable(
                name: "ExportPresets",
                columns: table => new
                {
                    ExportPresetId = table.Column<Guid>(nullable: false),
                    ExportPresetName = table.Column<string>(nullable: false),
                    ExportPresetVisibleName = table.Column<string>(nullable: false),
                    Contents = table.Column<string>(nullable: false),
                    StaticCapability = table.Column<int>(nullable: false),
                    DynamicCapability = table.Column<int>(nullable: false),
                    CustomFolderSelectionDialog = table.Column<bool>(nullable: false),
                    FileExtentions = table.Column<string>(nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_ExportPresets", x => x.ExportPresetId);
                });

            // Both the name and the path are required. The name is made unique by an index created
            // later in Up.
            migrationBuilder.CreateTable(
                name: "ProjectTemplates",
                columns: table => new
                {
                    ProjectTemplateId = table.Column<Guid>(nullable: false),
                    ProjectTemplateName = table.Column<string>(nullable: false),
                    ProjectTemplatePath = table.Column<string>(nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_ProjectTemplates", x => x.ProjectTemplateId);
                });

            // Expiry is nullable, so a subscription can be stored without an end time.
            migrationBuilder.CreateTable(
                name: "Subscriptions",
                columns: table => new {
                    SubscriptionId = table.Column<Guid>(nullable: false),
                    Expiry = table.Column<DateTime>(nullable: true)
                },
                constraints: table => {
                    table.PrimaryKey("PK_Subscriptions", x => x.SubscriptionId);
                });

            // WatchSetting has no key of its own. ConfigId is both its primary key and its foreign
            // key, which allows at most one WatchSetting row for each Config row.
            migrationBuilder.CreateTable(
                name: "WatchSetting",
                columns: table => new
                {
                    ConfigId = table.Column<int>(nullable: false),
                    ExistingFileRule = table.Column<int>(nullable: false),
                    PostConversionRule = table.Column<int>(nullable: false),
                    DetectionRules = table.Column<string>(nullable: true),
                    NameRule = table.Column<int>(nullable: false),
                    SameNameRule = table.Column<int>(nullable: false)
                },
                constraints: table =>
                {
                    // Because the primary key is the foreign key, a WatchSetting row cannot exist
                    // unless a Config row with the same ConfigId already exists.
                    table.PrimaryKey("PK_WatchSetting", x => x.ConfigId);
                    // With cascade delete, removing a Config row also removes its WatchSetting
                    // row.
                    table.ForeignKey(
                        name: "FK_WatchSetting_Config_ConfigId",
                        column: x => x.ConfigId,
                        principalTable: "Config",
                        principalColumn: "ConfigId",
                        onDelete: ReferentialAction.Cascade);
                });

            // ExportInfos is created after both ExportPresets and ProjectTemplates because it
            // references each of them. ExportPresetId is required, while ProjectTemplateId may be
            // null.
            migrationBuilder.CreateTable(
                name: "ExportInfos",
                columns: table => new
                {
                    ExportInfoId = table.Column<Guid>(nullable: false),
                    ExportPresetId = table.Column<Guid>(nullable: false),
                    ProjectTemplateId = table.Column<Guid>(nullable: true),
                    ExportTo16bit2ch = table.Column<bool>(nullable: false),
                    DisplayTimecode = table.Column<bool>(nullable: false),
                    ExportBetweenInOut = table.Column<bool>(nullable: false),
                    ExportGrowing = table.Column<bool>(nullable: false),
                    RestripeTimeCode = table.Column<bool>(nullable: false),
                    StartTimeCode = table.Column<string>(nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_ExportInfos", x => x.ExportInfoId);
                    // Deleting a preset deletes every ExportInfo that uses it. That delete is then
                    // blocked if a Job or WatchInfo still points at one of those ExportInfos,
                    // because those links use Restrict.
                    table.ForeignKey(
                        name: "FK_ExportInfos_ExportPresets_ExportPresetId",
                        column: x => x.ExportPresetId,
                        principalTable: "ExportPresets",
                        principalColumn: "ExportPresetId",
                        onDelete: ReferentialAction.Cascade);
                    // SetNull keeps the ExportInfo when its project template is deleted and only
                    // clears ProjectTemplateId. This works only because that column is nullable.
                    table.ForeignKey(
                        name: "FK_ExportInfos_ProjectTemplates_ProjectTemplateId",
                        column: x => x.ProjectTemplateId,
                        principalTable: "ProjectTemplates",
                        principalColumn: "ProjectTemplateId",
                        onDelete: ReferentialAction.SetNull);
                });

            // SubscriptionChanges is a join table between Changes and Subscriptions, so both of
            // those tables must already exist when it is created.
            migrationBuilder.CreateTable(
                name: "SubscriptionChanges",
                columns: table => new {
                    ChangeId = table.Column<long>(nullable: false),
                    SubscriptionId = table.Column<Guid>(nullable: false)
                },
                constraints: table => {
                    // The composite key allows each change to be linked to a given subscription
                    // only once. Its index begins with ChangeId, so lookups by SubscriptionId get
                    // their own index further down.
                    table.PrimaryKey("PK_SubscriptionChanges", x => new { x.ChangeId, x.SubscriptionId });
                    // Cascade delete on both sides removes a link when either its change or its
                    // subscription is deleted. For example, removing one subscription that has 10
                    // linked changes deletes those 10 link rows but leaves the Changes rows in
                    // place.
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

            // Each filter belongs to exactly one subscription, since SubscriptionId is non-null.
            // KeyPathPatterns is nullable text.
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
                    // Deleting a subscription also deletes its filters.
                    table.ForeignKey(
                        name: "FK_SubscriptionFilters_Subscriptions_SubscriptionId",
                        column: x => x.SubscriptionId,
                        principalTable: "Subscriptions",
                        principalColumn: "SubscriptionId",
                        onDelete: ReferentialAction.Cascade);
                });

            // Jobs is created before Locations, Logs and Details because each of them has a JobId
            // foreign key into this table. An insert that omits Priority or State gets the column
            // defaults 500 and 1. SourceLocationId is non-null, but its foreign key to Locations
            // is only added at the very end of Up.
            migrationBuilder.CreateTable(
                name: "Jobs",
                columns: table => new
                {
                    JobId = table.Column<Guid>(nullable: false),
                    JobName = table.Column<string>(nullable: false),
                    Priority = table.Column<int>(nullable: false, defaultValue: 500),
                    State = table.Column<int>(nullable: false, defaultValue: 1),
                    Progress_Numerator = table.Column<int>(nullable: false),
                    Progress_Denominator = table.Column<int>(nullable: false),
                    SourceLocationId = table.Column<long>(nullable: false),
                    RenderedResult = table.Column<string>(nullable: true),
                    RenderedHresult = table.Column<int>(nullable: true),
                    Comment = table.Column<string>(nullable: true),
                    SendBy = table.Column<string>(nullable: true),
                    ProcessBy = table.Column<string>(nullable: true),
                    CreationTimeUtc = table.Column<DateTime>(nullable: true),
                    StartTimeUtc = table.Column<DateTime>(nullable: true),
                    EndTimeUtc = table.Column<DateTime>(nullable: true),
                    LastUpdateTimeUtc = table.Column<DateTime>(nullable: true),
                    ExportInfoId = table.Column<Guid>(nullable: true),
                    AttributesJson = table.Column<string>(nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_Jobs", x => x.JobId);
                    // Restrict makes deleting an ExportInfo fail while any job still references
                    // it. A job with a null ExportInfoId is not affected.
                    table.ForeignKey(
                        name: "FK_Jobs_ExportInfos_ExportInfoId",
                        column: x => x.ExportInfoId,
                        principalTable: "ExportInfos",
                        principalColumn: "ExportInfoId",
                        onDelete: ReferentialAction.Restrict);
                });

            // Details uses JobId as both its primary key and its foreign key, so each job has at
            // most one Details row. The FrameRate numerator and denominator columns are the only
            // ones here that cannot be null.
            migrationBuilder.CreateTable(
                name: "Details",
                columns: table => new
                {
                    JobId = table.Column<Guid>(nullable: false),
                    ExporterName = table.Column<string>(nullable: true),
                    Duration = table.Column<int>(nullable: true),
                    FrameRate_Numerator = table.Column<int>(nullable: false),
                    FrameRate_Denominator = table.Column<int>(nullable: false),
                    DropFrameFlag = table.Column<bool>(nullable: true),
                    ProjectName = table.Column<string>(nullable: true),
                    SequenceName = table.Column<string>(nullable: true),
                    UserProfileName = table.Column<string>(nullable: true),
                    WindowsUserName = table.Column<string>(nullable: true),
                    ComputerName = table.Column<string>(nullable: true),
                    IpAddress = table.Column<string>(nullable: true),
                    ApplicationVersion = table.Column<string>(nullable: true),
                    ProjectFileSerializeVersion = table.Column<string>(nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_Details", x => x.JobId);
                    // Deleting a job also deletes its Details row.
                    table.ForeignKey(
                        name: "FK_Details_Jobs_JobId",
                        column: x => x.JobId,
                        principalTable: "Jobs",
                        principalColumn: "JobId",
                        onDelete: ReferentialAction.Cascade);
                });

            // LocationType, OriginalPath and DisplayPath are required. JobId is nullable, so a
            // location can exist without a job, for example as a watch or output folder referenced
            // from WatchInfos.
            migrationBuilder.CreateTable(
                name: "Locations",
                columns: table => new
                {
                    LocationId = table.Column<long>(nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    OriginalPath = table.Column<string>(nullable: false),
                    DisplayPath = table.Column<string>(nullable: false),
                    LocationType = table.Column<string>(nullable: false),
                    JobId = table.Column<Guid>(nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_Locations", x => x.LocationId);
                    // Deleting a job cascades to the locations that carry its JobId. Deleting a
                    // location, through the foreign key added at the end of Up, cascades to the
                    // jobs that use it as their source. The two deletes can therefore chain:
                    // removing a source location removes its jobs, and with them those jobs' other
                    // locations, logs and details.
                    table.ForeignKey(
                        name: "FK_Locations_Jobs_JobId",
                        column: x => x.JobId,
                        principalTable: "Jobs",
                        principalColumn: "JobId",
                        onDelete: ReferentialAction.Cascade);
                });

            // Logs gets an autoincrement key so that log ids keep increasing and are not reused
            // after a delete. An insert that omits Category gets the default value 1.
            migrationBuilder.CreateTable(
                name: "Logs",
                columns: table => new
                {
                    LogId = table.Column<long>(nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    JobId = table.Column<Guid>(nullable: false),
                    DateTime = table.Column<DateTime>(nullable: true),
                    Category = table.Column<int>(nullable: false, defaultValue: 1),
                    Content = table.Column<string>(nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_Logs", x => x.LogId);
                    // Deleting a job removes all of its log rows.
                    table.ForeignKey(
                        name: "FK_Logs_Jobs_JobId",
                        column: x => x.JobId,
                        principalTable: "Jobs",
                        principalColumn: "JobId",
                        onDelete: ReferentialAction.Cascade);
                });

            // Credentials is keyed by LocationId, so a location can have at most one credential
            // row. Credentials must be created after Locations because of this link.
            migrationBuilder.CreateTable(
                name: "Credentials",
                columns: table => new
                {
                    LocationId = table.Column<long>(nullable: false),
                    UserName = table.Column<string>(nullable: false),
                    Password = table.Column<string>(nullable: true)
                },
                constraints: table =>
                {
                    // Because the key is also the foreign key, a credential row can only exist for
                    // a location that already exists. Deleting the location deletes its
                    // credentials as well.
                    table.PrimaryKey("PK_Credentials", x => x.LocationId);
                    table.ForeignKey(
                        name: "FK_Credentials_Locations_LocationId",
                        column: x => x.LocationId,
                        principalTable: "Locations",
                        principalColumn: "LocationId",
                        onDelete: ReferentialAction.Cascade);
                });

            // WatchInfos comes after ExportInfos and Locations because it references both. It
            // points at Locations twice, once for the watched folder and once for the output
            // folder, and both of those columns are nullable.
            migrationBuilder.CreateTable(
                name: "WatchInfos",
                columns: table => new
                {
                    WatchInfoId = table.Column<Guid>(nullable: false),
                    WatchInfoName = table.Column<string>(nullable: false),
                    Enabled = table.Column<bool>(nullable: false),
                    WatchFolderLocationId = table.Column<long>(nullable: true),
                    OutputFolderLocationId = table.Column<long>(nullable: true),
                    WatchSubFolders = table.Column<bool>(nullable: false),
                    DuplicateHierarchy = table.Column<bool>(nullable: false),
                    OnlyGrowing = table.Column<bool>(nullable: false),
                    ExportInfoId = table.Column<Guid>(nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_WatchInfos", x => x.WatchInfoId);
                    // Restrict makes deleting an ExportInfo fail while a WatchInfo still uses it.
                    table.ForeignKey(
                        name: "FK_WatchInfos_ExportInfos_ExportInfoId",
                        column: x => x.ExportInfoId,
                        principalTable: "ExportInfos",
                        principalColumn: "ExportInfoId",
                        onDelete: ReferentialAction.Restrict);
                    // Restrict blocks deleting a location that a WatchInfo uses as its output
                    // folder. A location that is referenced here cannot be removed, even by the
                    // cascade that runs from deleting its job.
                    table.ForeignKey(
                        name: "FK_WatchInfos_Locations_OutputFolderLocationId",
                        column: x => x.OutputFolderLocationId,
                        principalTable: "Locations",
                        principalColumn: "LocationId",
                        onDelete: ReferentialAction.Restrict);
                    // The watched folder is protected the same way, so a location must be detached
                    // from every WatchInfo before it can be deleted.
                    table.ForeignKey(
                        name: "FK_WatchInfos_Locations_WatchFolderLocationId",
                        column: x => x.WatchFolderLocationId,
                        principalTable: "Locations",
                        principalColumn: "LocationId",
                        onDelete: ReferentialAction.Restrict);
                });

            // Seeds the single settings row with ConfigId 1. This insert has to run before the
            // WatchSetting insert, because that row's ConfigId must find this row.
            migrationBuilder.InsertData(
                table: "Config",
                columns: new[] { "ConfigId", "DaysKeepHistory", "ProjectFolderPath" },
                values: new object[] { 1, 30, "" });

            // The seeded rule columns are stored as integers, and DetectionRules is stored as a
            // string. Its ConfigId of 1 ties it to the Config row inserted just above.
            migrationBuilder.InsertData(
                table: "WatchSetting",
                columns: new[] { "ConfigId", "DetectionRules", "ExistingFileRule", "NameRule", "PostConversionRule", "SameNameRule" },
                values: new object[] { 1, "[0,2]", 2, 2, 0, 1 });

            // The foreign key columns on ExportInfos get non-unique indexes, so many export infos
            // can share a preset or a project template.
            migrationBuilder.CreateIndex(
                name: "IX_ExportInfos_ExportPresetId",
                table: "ExportInfos",
                column: "ExportPresetId");

            migrationBuilder.CreateIndex(
                name: "IX_ExportInfos_ProjectTemplateId",
                table: "ExportInfos",
                column: "ProjectTemplateId");

            // The unique index rejects a second preset with the same ExportPresetName, even if its
            // ExportPresetId is different.
            migrationBuilder.CreateIndex(
                name: "IX_ExportPresets_ExportPresetName",
                table: "ExportPresets",
                column: "ExportPresetName",
                unique: true);

            migrationBuilder.CreateIndex(
                name: "IX_Jobs_ExportInfoId",
                table: "Jobs",
                column: "ExportInfoId");

            // This index exists before the matching foreign key is added at the end of Up, so both
            // lookups by source location and the cascade check can use it.
            migrationBuilder.CreateIndex(
                name: "IX_Jobs_SourceLocationId",
                table: "Jobs",
                column: "SourceLocationId");

            migrationBuilder.CreateIndex(
                name: "IX_Locations_JobId",
                table: "Locations",
                column: "JobId");

            migrationBuilder.CreateIndex(
                name: "IX_Logs_JobId",
                table: "Logs",
                column: "JobId");

            // The unique index rejects duplicate template names.
            migrationBuilder.CreateIndex(
                name: "IX_ProjectTemplates_ProjectTemplateName",
                table: "ProjectTemplates",
                column: "ProjectTemplateName",
                unique: true);

            migrationBuilder.CreateIndex(
                name: "IX_SubscriptionChanges_SubscriptionId",
                table: "SubscriptionChanges",
                column: "SubscriptionId");

            migrationBuilder.CreateIndex(
                name: "IX_SubscriptionFilters_SubscriptionId",
                table: "SubscriptionFilters",
                column: "SubscriptionId");

            // The unique index lets each ExportInfo belong to at most one WatchInfo. SQLite treats
            // NULLs as distinct in a unique index, so any number of WatchInfos can have no
            // ExportInfo.
            migrationBuilder.CreateIndex(
                name: "IX_WatchInfos_ExportInfoId",
                table: "WatchInfos",
                column: "ExportInfoId",
                unique: true);

            migrationBuilder.CreateIndex(
                name: "IX_WatchInfos_OutputFolderLocationId",
                table: "WatchInfos",
                column: "OutputFolderLocationId");

            migrationBuilder.CreateIndex(
                name: "IX_WatchInfos_WatchFolderLocationId",
                table: "WatchInfos",
                column: "WatchFolderLocationId");

            // The unique index rejects a second WatchInfo with the same name.
            migrationBuilder.CreateIndex(
                name: "IX_WatchInfos_WatchInfoName",
                table: "WatchInfos",
                column: "WatchInfoName",
                unique: true);

            // Added last because Locations did not yet exist when Jobs was created. This key
            // closes the loop between Jobs and Locations. With cascade delete, removing a location
            // deletes every job whose SourceLocationId points to it.
            migrationBuilder.AddForeignKey(
                name: "FK_Jobs_Locations_SourceLocationId",
                table: "Jobs",
                column: "SourceLocationId",
                principalTable: "Locations",
                principalColumn: "LocationId",
                onDelete: ReferentialAction.Cascade);
        }
    }
}
