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
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.CreateTable(
                name: "Changes",
                columns: table => new
                {
                    ChangeId = table.Column<long>(nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    FilesChanged = table.Column<int>(nullable: false),
                    TotalFiles = table.Column<int>(nullable: false),
                    LastChange = table.Column<DateTime>(nullable: false),
                    FileSetId = table.Column<Guid>(nullable: true),
                    PresetHash = table.Column<string>(nullable: true),
                    InputHash = table.Column<string>(nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_Changes", x => x.ChangeId);
                });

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

            migrationBuilder.CreateTable(
                name: "ExportPresets",
                columns: table => new
                {
                    ExportPresetId = table.Column<Guid>(nullable: false),
                    ExportPresetName = table.Column<string>(nullable: false),
                    ExportPresetText = table.Column<string>(nullable: false),
                    ExportPresetDescription = table.Column<string>(nullable: false),
                    ExportPresetThreads = table.Column<int>(nullable: false),
                    ExportPresetPriority = table.Column<int>(nullable: false),
                    IsFactoryPreset = table.Column<bool>(nullable: false),
                    PresetLicensed = table.Column<string>(nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_ExportPresets", x => x.ExportPresetId);
                });

            migrationBuilder.CreateTable(
                name: "ProjectTemplates",
                columns: table => new
                {
                    ProjectTemplateId = table.Column<Guid>(nullable: false),
                    ProjectTemplateName = table.Column<string>(nullable: false),
                    ProjectTemplateDescription = table.Column<string>(nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_ProjectTemplates", x => x.ProjectTemplateId);
                });

            migrationBuilder.CreateTable(
                name: "Subscriptions",
                columns: table => new
                {
                    SubscriptionId = table.Column<Guid>(nullable: false),
                    LastFileCheck = table.Column<DateTime>(nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_Subscriptions", x => x.SubscriptionId);
                });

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
                    table.PrimaryKey("PK_WatchSetting", x => x.ConfigId);
                    table.ForeignKey(
                        name: "FK_WatchSetting_Config_ConfigId",
                        column: x => x.ConfigId,
                        principalTable: "Config",
                        principalColumn: "ConfigId",
                        onDelete: ReferentialAction.Cascade);
                });

            migrationBuilder.CreateTable(
                name: "ExportInfos",
                columns: table => new
                {
                    ExportInfoId = table.Column<Guid>(nullable: false),
                    ExportPresetId = table.Column<Guid>(nullable: false),
                    ProjectTemplateId = table.Column<Guid>(nullable: true),
                    MakeSubfolder = table.Column<bool>(nullable: false),
                    PurgeFolder = table.Column<bool>(nullable: false),
                    KeepProjects = table.Column<bool>(nullable: false),
                    PreserveSubFolders = table.Column<bool>(nullable: false),
                    TemplateData = table.Column<string>(nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_ExportInfos", x => x.ExportInfoId);
                    table.ForeignKey(
                        name: "FK_ExportInfos_ExportPresets_ExportPresetId",
                        column: x => x.ExportPresetId,
                        principalTable: "ExportPresets",
                        principalColumn: "ExportPresetId",
                        onDelete: ReferentialAction.Cascade);
                    table.ForeignKey(
                        name: "FK_ExportInfos_ProjectTemplates_ProjectTemplateId",
                        column: x => x.ProjectTemplateId,
                        principalTable: "ProjectTemplates",
                        principalColumn: "ProjectTemplateId",
                        onDelete: ReferentialAction.SetNull);
                });

            migrationBuilder.CreateTable(
                name: "SubscriptionChanges",
                columns: table => new
                {
                    SubscriptionId = table.Column<Guid>(nullable: false),
                    CurrentChangeIndex = table.Column<long>(nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_SubscriptionChanges", x => x.SubscriptionId);
                });

            migrationBuilder.CreateTable(
                name: "SubscriptionFilters",
                columns: table => new
                {
                    SubscriptionFilterId = table.Column<Guid>(nullable: false),
                    SubscriptionId = table.Column<Guid>(nullable: false),
                    FilterType = table.Column<int>(nullable: false),
                    FilterOperand = table.Column<int>(nullable: false),
                    FilterMatch = table.Column<string>(nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_SubscriptionFilters", x => x.SubscriptionFilterId);
                    table.ForeignKey(
                        name: "FK_SubscriptionFilters_Subscriptions_SubscriptionId",
                        column: x => x.SubscriptionId,
                        principalTable: "Subscriptions",
                        principalColumn: "SubscriptionId",
                        onDelete: ReferentialAction.Cascade);
                });

            migrationBuilder.CreateTable(
                name: "Jobs",
                columns: table => new
                {
                    JobId = table.Column<Guid>(nullable: false),
                    ReportName = table.Column<string>(nullable: false),
                    ProgressPercentage = table.Column<int>(nullable: false, defaultValue: 500),
                    ProgressMessage = table.Column<int>(nullable: false, defaultValue: 1),
                    FilesProcessed = table.Column<int>(nullable: false),
                    FilesNotProcessed = table.Column<int>(nullable: false),
                    SourceLocationId = table.Column<long>(nullable: false),
                    Media = table.Column<string>(nullable: true),
                    JobType = table.Column<int>(nullable: true),
                    AppVersion = table.Column<string>(nullable: true),
                    WizardVersion = table.Column<string>(nullable: true),
                    OutputDir = table.Column<string>(nullable: true),
                    StartTime = table.Column<DateTime>(nullable: true),
                    RunTime = table.Column<DateTime>(nullable: true),
                    EndTime = table.Column<DateTime>(nullable: true),
                    AddTime = table.Column<DateTime>(nullable: true),
                    ExportInfoId = table.Column<Guid>(nullable: true),
                    Osinfo = table.Column<string>(nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_Jobs", x => x.JobId);
                    table.ForeignKey(
                        name: "FK_Jobs_ExportInfos_ExportInfoId",
                        column: x => x.ExportInfoId,
                        principalTable: "ExportInfos",
                        principalColumn: "ExportInfoId",
                        onDelete: ReferentialAction.Restrict);
                });

            migrationBuilder.CreateTable(
                name: "Details",
                columns: table => new
                {
                    JobId = table.Column<Guid>(nullable: false),
                    FullName = table.Column<string>(nullable: true),
                    Result = table.Column<int>(nullable: true),
                    FileType = table.Column<int>(nullable: false),
                    FrameCount = table.Column<int>(nullable: false),
                    Preview = table.Column<bool>(nullable: true),
                    ColorSpace = table.Column<string>(nullable: true),
                    FrameRate = table.Column<string>(nullable: true),
                    FrameSize = table.Column<string>(nullable: true),
                    PixelFormat = table.Column<string>(nullable: true),
                    Codec = table.Column<string>(nullable: true),
                    Duration = table.Column<string>(nullable: true),
                    Logs = table.Column<string>(nullable: true),
                    OutputFiles = table.Column<string>(nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_Details", x => x.JobId);
                    table.ForeignKey(
                        name: "FK_Details_Jobs_JobId",
                        column: x => x.JobId,
                        principalTable: "Jobs",
                        principalColumn: "JobId",
                        onDelete: ReferentialAction.Cascade);
                });

            migrationBuilder.CreateTable(
                name: "Locations",
                columns: table => new
                {
                    LocationId = table.Column<long>(nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    FolderPath = table.Column<string>(nullable: false),
                    ItemPath = table.Column<string>(nullable: false),
                    FolderUrl = table.Column<string>(nullable: false),
                    JobId = table.Column<Guid>(nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_Locations", x => x.LocationId);
                    table.ForeignKey(
                        name: "FK_Locations_Jobs_JobId",
                        column: x => x.JobId,
                        principalTable: "Jobs",
                        principalColumn: "JobId",
                        onDelete: ReferentialAction.Cascade);
                });

            migrationBuilder.CreateTable(
                name: "Logs",
                columns: table => new
                {
                    LogId = table.Column<long>(nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    JobId = table.Column<Guid>(nullable: false),
                    TimeStamp = table.Column<DateTime>(nullable: true),
                    LogType = table.Column<int>(nullable: false, defaultValue: 1),
                    MessageText = table.Column<string>(nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_Logs", x => x.LogId);
                    table.ForeignKey(
                        name: "FK_Logs_Jobs_JobId",
                        column: x => x.JobId,
                        principalTable: "Jobs",
                        principalColumn: "JobId",
                        onDelete: ReferentialAction.Cascade);
                });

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
                    table.PrimaryKey("PK_Credentials", x => x.LocationId);
                    table.ForeignKey(
                        name: "FK_Credentials_Locations_LocationId",
                        column: x => x.LocationId,
                        principalTable: "Locations",
                        principalColumn: "LocationId",
                        onDelete: ReferentialAction.Cascade);
                });

            migrationBuilder.CreateTable(
                name: "WatchInfos",
                columns: table => new
                {
                    WatchInfoId = table.Column<Guid>(nullable: false),
                    WatchInfoName = table.Column<string>(nullable: false),
                    Active = table.Column<bool>(nullable: false),
                    WatchFolderLocationId = table.Column<long>(nullable: true),
                    OutputFolderLocationId = table.Column<long>(nullable: true),
                    Recursive = table.Column<bool>(nullable: false),
                    UseSubscription = table.Column<bool>(nullable: false),
                    CredentialsRequired = table.Column<bool>(nullable: false),
                    ExportInfoId = table.Column<Guid>(nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_WatchInfos", x => x.WatchInfoId);
                    table.ForeignKey(
                        name: "FK_WatchInfos_ExportInfos_ExportInfoId",
                        column: x => x.ExportInfoId,
                        principalTable: "ExportInfos",
                        principalColumn: "ExportInfoId",
                        onDelete: ReferentialAction.Restrict);
                    table.ForeignKey(
                        name: "FK_WatchInfos_Locations_OutputFolderLocationId",
                        column: x => x.OutputFolderLocationId,
                        principalTable: "Locations",
                        principalColumn: "LocationId",
                        onDelete: ReferentialAction.Restrict);
                    table.ForeignKey(
                        name: "FK_WatchInfos_Locations_WatchFolderLocationId",
                        column: x => x.WatchFolderLocationId,
                        principalTable: "Locations",
                        principalColumn: "LocationId",
                        onDelete: ReferentialAction.Restrict);
                });

            migrationBuilder.InsertData(
                table: "Config",
                columns: new[] { "ConfigId", "DaysKeepHistory", "ProjectFolderPath" },
                values: new object[] { 1, 30, "" });

            migrationBuilder.InsertData(
                table: "WatchSetting",
                columns: new[] { "ConfigId", "DetectionRules", "ExistingFileRule", "NameRule", "PostConversionRule", "SameNameRule" },
                values: new object[] { 1, "[0,2]", 2, 2, 0, 1 });

            migrationBuilder.CreateIndex(
                name: "IX_ExportInfos_ExportPresetId",
                table: "ExportInfos",
                column: "ExportPresetId");

            migrationBuilder.CreateIndex(
                name: "IX_ExportInfos_ProjectTemplateId",
                table: "ExportInfos",
                column: "ProjectTemplateId");

            migrationBuilder.CreateIndex(
                name: "IX_ExportPresets_ExportPresetName",
                table: "ExportPresets",
                column: "ExportPresetName",
                unique: true);

            migrationBuilder.CreateIndex(
                name: "IX_Jobs_ExportInfoId",
                table: "Jobs",
                column: "ExportInfoId");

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

            migrationBuilder.CreateIndex(
                name: "IX_WatchInfos_WatchInfoName",
                table: "WatchInfos",
                column: "WatchInfoName",
                unique: true);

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
