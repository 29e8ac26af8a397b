using System;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;
using XREService.Models;

namespace XREService.Migrations
{
    [DbContext(typeof(XREServiceContext))]
    [Migration("20190625093856_ChangeProjectTemplateDeleteBehaviorCascade")]
    public class ChangeProjectTemplateDeleteBehaviorCascade : Migration
    {
        /// <summary>
        /// SQLite cannot change the ON DELETE action of an existing foreign key, so ExportInfos is
        /// rebuilt. The steps are to create NEW_ExportInfos with the wanted constraints, copy the
        /// rows, drop the old table and rename the new one. Only the ProjectTemplateId reference
        /// changes, from SET NULL to CASCADE. Every column keeps its name, type and nullability.
        /// </summary>
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.Sql(@"CREATE TABLE NEW_ExportInfos (
                                    ExportInfoId BLOB NOT NULL CONSTRAINT PK_ExportInfos PRIMARY KEY,
                                    ExportPresetId BLOB NOT NULL,
                                    ProjectTemplateId BLOB NULL,
                                    ExportTo16bit2ch INTEGER NOT NULL,
                                    DisplayTimecode INTEGER NOT NULL,
                                    ExportBetweenInOut INTEGER NOT NULL,
                                    ExportGrowing INTEGER NOT NULL,
                                    RestripeTimeCode INTEGER NOT NULL,
                                    StartTimeCode TEXT NULL, 
                                    ClosedCaptionMode INTEGER NULL,
                                    ClosedCaptionSidecarMatchName TEXT NULL,
                                    ClosedCaptionBurnInStream INTEGER NULL,
                                    ClosedCaptionBurnInType INTEGER NULL,
                                    CONSTRAINT FK_ExportInfos_ExportPresets_ExportPresetId FOREIGN KEY(ExportPresetId) REFERENCES ExportPresets(ExportPresetId) ON DELETE CASCADE,
                                    CONSTRAINT FK_ExportInfos_ProjectTemplates_ProjectTemplateId FOREIGN KEY(ProjectTemplateId) REFERENCES ProjectTemplates(ProjectTemplateId) ON DELETE CASCADE
                                );", suppressTransaction: false);

            // INSERT without a column list fills columns by position, so this SELECT must name the
            // columns in the same order as the CREATE TABLE above. A column added to one must be
            // added at the same place in the other.
            migrationBuilder.Sql(@"INSERT INTO NEW_ExportInfos 
                                        SELECT 
                                            ExportInfoId,
                                            ExportPresetId,
                                            ProjectTemplateId,
                                            ExportTo16bit2ch,
                                            DisplayTimecode,
                                            ExportBetweenInOut,
                                            ExportGrowing,
                                            RestripeTimeCode,
                                            StartTimeCode,
                                            ClosedCaptionMode,
                                            ClosedCaptionSidecarMatchName,
                                            ClosedCaptionBurnInStream,
                                            ClosedCaptionBurnInType
                                        FROM ExportInfos;", suppressTransaction: false);

            migrationBuilder.Sql("PRAGMA foreign_keys=OFF", true);
            migrationBuilder.Sql("DROP TABLE ExportInfos", true);
            // Jobs and WatchInfos refer to ExportInfos by name, so after the rename their
            // references resolve to the rebuilt table.
            migrationBuilder.Sql("ALTER TABLE NEW_ExportInfos RENAME TO ExportInfos", true);
            migrationBuilder.Sql("PRAGMA foreign_keys=ON", true);
            // Lists every row whose reference has no matching parent, covering rows copied while
            // checks were off.
            migrationBuilder.Sql("PRAGMA foreign_key_check", true);

            // The rebuilt table has lost the indexes of the old one.
            migrationBuilder.CreateIndex(
                name: "IX_ExportInfos_ExportPresetId",
                table: "ExportInfos",
                column: "ExportPresetId");

            migrationBuilder.CreateIndex(
                name: "IX_ExportInfos_ProjectTemplateId",
                table: "ExportInfos",
                column: "ProjectTemplateId");
        }

        /// <summary>
        /// Down rebuilds the table in the same steps, with ProjectTemplateId set to ON DELETE SET
        /// NULL. Deleting a template then clears the reference in its ExportInfos instead of
        /// deleting them.
        /// </summary>
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.Sql(@"CREATE TABLE NEW_ExportInfos (
                                    ExportInfoId BLOB NOT NULL CONSTRAINT PK_ExportInfos PRIMARY KEY,
                                    ExportPresetId BLOB NOT NULL,
                                    ProjectTemplateId BLOB NULL,
                                    ExportTo16bit2ch INTEGER NOT NULL,
                                    DisplayTimecode INTEGER NOT NULL,
                                    ExportBetweenInOut INTEGER NOT NULL,
                                    ExportGrowing INTEGER NOT NULL,
                                    RestripeTimeCode INTEGER NOT NULL,
                                    StartTimeCode TEXT NULL, 
                                    ClosedCaptionMode INTEGER NULL,
                                    ClosedCaptionSidecarMatchName TEXT NULL,
                                    ClosedCaptionBurnInStream INTEGER NULL,
                                    ClosedCaptionBurnInType INTEGER NULL,
                                    CONSTRAINT FK_ExportInfos_ExportPresets_ExportPresetId FOREIGN KEY(ExportPresetId) REFERENCES ExportPresets(ExportPresetId) ON DELETE CASCADE,
                                    CONSTRAINT FK_ExportInfos_ProjectTemplates_ProjectTemplateId FOREIGN KEY(ProjectTemplateId) REFERENCES ProjectTemplates(ProjectTemplateId) ON DELETE SET NULL
                                );", suppressTransaction: false);

            // Same rule as in Up: the SELECT's column order must match the CREATE TABLE.
            migrationBuilder.Sql(@"INSERT INTO NEW_ExportInfos 
                                        SELECT 
                                            ExportInfoId,
                                            ExportPresetId,
                                            ProjectTemplateId,
                                            ExportTo16bit2ch,
                                            DisplayTimecode,
                                            ExportBetweenInOut,
                                            ExportGrowing,
                                            RestripeTimeCode,
                                            StartTimeCode,
                                            ClosedCaptionMode,
                                            ClosedCaptionSidecarMatchName,
                                            ClosedCaptionBurnInStream,
                                            ClosedCaptionBurnInType
                                        FROM ExportInfos;", suppressTransaction: false);

            // Same order and reason as in Up: enforcement goes off before the drop, then comes
            // back on and is checked after the rename.
            migrationBuilder.Sql("PRAGMA foreign_keys=OFF", true);
            migrationBuilder.Sql("DROP TABLE ExportInfos", true);
            migrationBuilder.Sql("ALTER TABLE NEW_ExportInfos RENAME TO ExportInfos", true);
            migrationBuilder.Sql("PRAGMA foreign_keys=ON", true);
            migrationBuilder.Sql("PRAGMA foreign_key_check", true);
        }

        /// <summary>
        /// The model snapshot EF compares with the entity classes when it scaffolds the next
        /// migration. It must describe the schema as Up leaves it, including the Cascade from
        /// ExportInfo to ProjectTemplate.
        /// </summary>
        protected override void BuildTargetModel(ModelBuilder modelBuilder)
        {
            modelBuilder
                .HasAnnotation("ProductVersion", "2.1.8-servicing-32085");

            modelBuilder.Entity("XREService.Models.Change", b =>
                {
                    b.Property<long>("ChangeId")
                        .ValueGeneratedOnAdd();

                    b.Property<DateTime>("DataTime");

                    b.Property<int>("Event");

                    b.Property<Guid?>("Id");

                    b.Property<string>("KeyPath");

                    b.Property<int>("Resource");

                    b.Property<string>("Value");

                    b.HasKey("ChangeId");

                    b.HasIndex("DataTime");

                    b.HasIndex("Event");

                    b.HasIndex("Resource");

                    b.ToTable("Changes");
                });

            modelBuilder.Entity("XREService.Models.Config", b =>
                {
                    b.Property<int>("ConfigId")
                        .ValueGeneratedOnAdd();

                    b.Property<int>("DaysKeepHistory");

                    b.Property<string>("ProjectFolderPath");

                    b.HasKey("ConfigId");

                    b.ToTable("Config");

                    // Seed row: there is one Config, with ConfigId 1, and WatchSetting below
                    // reuses that key for its single row.
                    b.HasData(
                        new { ConfigId = 1, DaysKeepHistory = 30, ProjectFolderPath = "" }
                    );
                });

            modelBuilder.Entity("XREService.Models.Credential", b =>
                {
                    // Not generated: a Credential takes the LocationId of its Location,
                    // one-to-one, and is deleted with it.
                    b.Property<long>("LocationId");

                    b.Property<string>("Password");

                    b.Property<string>("UserName")
                        .IsRequired();

                    b.HasKey("LocationId");

                    b.ToTable("Credentials");
                });

            modelBuilder.Entity("XREService.Models.Detail", b =>
                {
                    // Not generated: a Detail takes the JobId of its Job, one-to-one, and is
                    // deleted with the job.
                    b.Property<Guid>("JobId");

                    b.Property<string>("ApplicationVersion");

                    b.Property<long?>("ClosedCaptionFileLocationId");

                    b.Property<string>("ComputerName");

                    b.Property<bool?>("DropFrameFlag");

                    b.Property<int?>("Duration");

                    b.Property<string>("ExporterName");

                    b.Property<string>("IpAddress");

                    b.Property<string>("ProjectFileSerializeVersion");

                    b.Property<string>("ProjectName");

                    b.Property<string>("SequenceName");

                    b.Property<string>("UserProfileName");

                    b.Property<string>("WindowsUserName");

                    b.HasKey("JobId");

                    b.HasIndex("ClosedCaptionFileLocationId");

                    b.ToTable("Details");
                });

            modelBuilder.Entity("XREService.Models.ExportInfo", b =>
                {
                    b.Property<Guid>("ExportInfoId")
                        .ValueGeneratedOnAdd();

                    b.Property<int?>("ClosedCaptionBurnInStream");

                    b.Property<int?>("ClosedCaptionBurnInType");

                    b.Property<int?>("ClosedCaptionMode");

                    b.Property<string>("ClosedCaptionSidecarMatchName");

                    b.Property<bool>("DisplayTimecode");

                    b.Property<bool>("ExportBetweenInOut");

                    b.Property<bool>("ExportGrowing");

                    b.Property<Guid>("ExportPresetId");

                    b.Property<bool>("ExportTo16bit2ch");

                    b.Property<Guid?>("ProjectTemplateId");

                    b.Property<bool>("RestripeTimeCode");

                    b.Property<string>("StartTimeCode");

                    b.HasKey("ExportInfoId");

                    b.HasIndex("ExportPresetId");

                    b.HasIndex("ProjectTemplateId");

                    b.ToTable("ExportInfos");
                });

            modelBuilder.Entity("XREService.Models.ExportPreset", b =>
                {
                    b.Property<Guid>("ExportPresetId")
                        .ValueGeneratedOnAdd();

                    b.Property<string>("Contents")
                        .IsRequired();

                    b.Property<bool>("CustomFolderSelectionDialog");

                    b.Property<int>("DynamicCapability");

                    b.Property<int?>("DynamicCapabilityMask");

                    b.Property<string>("ExportPresetName")
                        .IsRequired();

                    b.Property<string>("ExportPresetVisibleName")
                        .IsRequired();

                    b.Property<int?>("ExporterPassThroughDataType");

                    b.Property<int?>("ExporterPassThroughDataTypeMask");

                    b.Property<string>("FileExtentions");

                    b.Property<int>("StaticCapability");

                    b.Property<int?>("StaticCapabilityMask");

                    b.HasKey("ExportPresetId");

                    // Unique, so saving a second preset with the same ExportPresetName fails.
                    // ErrorHandlingMiddleware turns SQLite's UNIQUE error into 409 Conflict.
                    b.HasIndex("ExportPresetName")
                        .IsUnique();

                    b.ToTable("ExportPresets");
                });

            modelBuilder.Entity("XREService.Models.Job", b =>
                {
                    b.Property<Guid>("JobId")
                        .ValueGeneratedOnAdd();

                    b.Property<string>("AttributesJson");

                    b.Property<string>("Comment");

                    b.Property<DateTime?>("CreationTimeUtc")
                        .ValueGeneratedOnAdd();

                    b.Property<DateTime?>("EndTimeUtc");

                    b.Property<Guid?>("ExportInfoId");

                    b.Property<string>("JobName")
                        .IsRequired();

                    b.Property<DateTime?>("LastUpdateTimeUtc")
                        .ValueGeneratedOnAdd();

                    // With a database default, EF leaves Priority out of the INSERT while it holds
                    // the CLR default. A new job with Priority 0 is therefore stored as 500.
                    b.Property<int>("Priority")
                        .ValueGeneratedOnAdd()
                        .HasDefaultValue(500);

                    b.Property<string>("ProcessBy");

                    b.Property<int?>("RenderedHresult");

                    b.Property<string>("RenderedResult");

                    b.Property<string>("SendBy");

                    b.Property<long>("SourceLocationId");

                    b.Property<DateTime?>("StartTimeUtc");

                    // As with Priority, a new job with State 0 is stored as 1.
                    b.Property<int>("State")
                        .ValueGeneratedOnAdd()
                        .HasDefaultValue(1);

                    b.HasKey("JobId");

                    b.HasIndex("CreationTimeUtc");

                    b.HasIndex("EndTimeUtc");

                    b.HasIndex("ExportInfoId");

                    b.HasIndex("LastUpdateTimeUtc");

                    b.HasIndex("Priority");

                    b.HasIndex("SourceLocationId");

                    b.HasIndex("StartTimeUtc");

                    b.HasIndex("State");

                    b.ToTable("Jobs");
                });

            modelBuilder.Entity("XREService.Models.Location", b =>
                {
                    b.Property<long>("LocationId")
                        .ValueGeneratedOnAdd();

                    b.Property<string>("DisplayPath")
                        .IsRequired();

                    b.Property<string>("LocationType")
                        .IsRequired();

                    b.Property<string>("OriginalPath")
                        .IsRequired();

                    b.HasKey("LocationId");

                    b.ToTable("Locations");

                    // All Location kinds share the Locations table. LocationType holds "Location",
                    // "ClosedCaptionFile", "Destination" or "Source" and decides which class a row
                    // is read as.
                    b.HasDiscriminator<string>("LocationType").HasValue("Location");
                });

            modelBuilder.Entity("XREService.Models.Log", b =>
                {
                    b.Property<long>("LogId")
                        .ValueGeneratedOnAdd();

                    // As with Priority, a new log with Category 0 is stored as 1.
                    b.Property<int>("Category")
                        .ValueGeneratedOnAdd()
                        .HasDefaultValue(1);

                    b.Property<string>("Content");

                    b.Property<DateTime?>("DateTime")
                        .ValueGeneratedOnAdd();

                    b.Property<Guid>("JobId");

                    b.HasKey("LogId");

                    b.HasIndex("JobId");

                    b.ToTable("Logs");
                });

            modelBuilder.Entity("XREService.Models.ProjectTemplate", b =>
                {
                    b.Property<Guid>("ProjectTemplateId")
                        .ValueGeneratedOnAdd();

                    b.Property<string>("ProjectTemplateName")
                        .IsRequired();

                    b.Property<string>("ProjectTemplatePath")
                        .IsRequired();

                    b.HasKey("ProjectTemplateId");

                    // Unique, so saving a duplicate template name fails with the same 409 as
                    // preset names.
                    b.HasIndex("ProjectTemplateName")
                        .IsUnique();

                    b.ToTable("ProjectTemplates");
                });

            modelBuilder.Entity("XREService.Models.Subscription", b =>
                {
                    b.Property<Guid>("SubscriptionId")
                        .ValueGeneratedOnAdd();

                    b.Property<DateTime?>("Expiry");

                    b.HasKey("SubscriptionId");

                    b.ToTable("Subscriptions");
                });

            modelBuilder.Entity("XREService.Models.SubscriptionChange", b =>
                {
                    b.Property<long>("ChangeId");

                    b.Property<Guid>("SubscriptionId");

                    // Composite key, so a change is linked to a given subscription at most once.
                    b.HasKey("ChangeId", "SubscriptionId");

                    b.HasIndex("SubscriptionId");

                    b.ToTable("SubscriptionChanges");
                });

            modelBuilder.Entity("XREService.Models.SubscriptionFilter", b =>
                {
                    b.Property<Guid>("SubscriptionFilterId")
                        .ValueGeneratedOnAdd();

                    b.Property<int>("Event");

                    b.Property<string>("KeyPathPatterns");

                    b.Property<int>("Resource");

                    b.Property<Guid>("SubscriptionId");

                    b.HasKey("SubscriptionFilterId");

                    b.HasIndex("SubscriptionId");

                    b.ToTable("SubscriptionFilters");
                });

            modelBuilder.Entity("XREService.Models.WatchInfo", b =>
                {
                    b.Property<Guid>("WatchInfoId")
                        .ValueGeneratedOnAdd();

                    b.Property<bool>("DuplicateHierarchy");

                    b.Property<bool>("Enabled");

                    b.Property<Guid?>("ExportInfoId");

                    b.Property<bool>("OnlyGrowing");

                    b.Property<long?>("OutputFolderLocationId");

                    b.Property<long?>("WatchFolderLocationId");

                    b.Property<string>("WatchInfoName")
                        .IsRequired();

                    b.Property<bool>("WatchSubFolders");

                    b.HasKey("WatchInfoId");

                    // Unique, so an ExportInfo belongs to at most one WatchInfo. Several rows with
                    // a null ExportInfoId are still allowed, because SQLite unique indexes treat
                    // nulls as distinct.
                    b.HasIndex("ExportInfoId")
                        .IsUnique();

                    b.HasIndex("OutputFolderLocationId");

                    b.HasIndex("WatchFolderLocationId");

                    // Unique, so saving a duplicate watch name fails with the same 409 as preset
                    // names.
                    b.HasIndex("WatchInfoName")
                        .IsUnique();

                    b.ToTable("WatchInfos");
                });

            modelBuilder.Entity("XREService.Models.WatchSetting", b =>
                {
                    b.Property<int>("ConfigId");

                    b.Property<string>("DetectionRules");

                    b.Property<int>("ExistingFileRule");

                    b.Property<int>("NameRule");

                    b.Property<int>("PostConversionRule");

                    b.Property<int>("SameNameRule");

                    b.HasKey("ConfigId");

                    b.ToTable("WatchSetting");

                    // Shares ConfigId 1 with the Config seed. The key is also the foreign key of
                    // the one-to-one link to Config. DetectionRules is kept as text.
                    b.HasData(
                        new { ConfigId = 1, DetectionRules = "[0,2]", ExistingFileRule = 2, NameRule = 2, PostConversionRule = 0, SameNameRule = 1 }
                    );
                });

            modelBuilder.Entity("XREService.Models.ClosedCaptionFile", b =>
                {
                    b.HasBaseType("XREService.Models.Location");

                    b.ToTable("Locations");

                    b.HasDiscriminator().HasValue("ClosedCaptionFile");
                });

            modelBuilder.Entity("XREService.Models.Destination", b =>
                {
                    b.HasBaseType("XREService.Models.Location");

                    // JobId is a column of Locations but only Destination rows use it. It is null
                    // for the other kinds.
                    b.Property<Guid?>("JobId");

                    b.HasIndex("JobId");

                    b.ToTable("Locations");

                    b.HasDiscriminator().HasValue("Destination");
                });

            modelBuilder.Entity("XREService.Models.Source", b =>
                {
                    b.HasBaseType("XREService.Models.Location");

                    b.ToTable("Locations");

                    b.HasDiscriminator().HasValue("Source");
                });

            modelBuilder.Entity("XREService.Models.Credential", b =>
                {
                    b.HasOne("XREService.Models.Location")
                        .WithOne("Credential")
                        .HasForeignKey("XREService.Models.Credential", "LocationId")
                        .OnDelete(DeleteBehavior.Cascade);
                });

            modelBuilder.Entity("XREService.Models.Detail", b =>
                {
                    b.HasOne("XREService.Models.ClosedCaptionFile", "ClosedCaptionFile")
                        .WithMany()
                        .HasForeignKey("ClosedCaptionFileLocationId");

                    b.HasOne("XREService.Models.Job")
                        .WithOne("Detail")
                        .HasForeignKey("XREService.Models.Detail", "JobId")
                        .OnDelete(DeleteBehavior.Cascade);

                    // FrameRate has no table of its own. Numerator and Denominator are columns of
                    // Details, keyed by the detail's JobId.
                    b.OwnsOne("XREService.Models.Fraction", "FrameRate", b1 =>
                        {
                            b1.Property<Guid>("DetailJobId");

                            b1.Property<int>("Denominator");

                            b1.Property<int>("Numerator");

                            b1.ToTable("Details");

                            b1.HasOne("XREService.Models.Detail")
                                .WithOne("FrameRate")
                                .HasForeignKey("XREService.Models.Fraction", "DetailJobId")
                                .OnDelete(DeleteBehavior.Cascade);
                        });
                });

            modelBuilder.Entity("XREService.Models.ExportInfo", b =>
                {
                    // Deleting an ExportPreset deletes its ExportInfos as well, so a
                    // DeleteExportPreset request reaches this table.
                    b.HasOne("XREService.Models.ExportPreset")
                        .WithMany("ExportInfos")
                        .HasForeignKey("ExportPresetId")
                        .OnDelete(DeleteBehavior.Cascade);

                    // Matches the ON DELETE CASCADE that Up writes into the table, so deleting a
                    // ProjectTemplate deletes its ExportInfos.
                    b.HasOne("XREService.Models.ProjectTemplate")
                        .WithMany("ExportInfos")
                        .HasForeignKey("ProjectTemplateId")
                        .OnDelete(DeleteBehavior.Cascade);
                });

            modelBuilder.Entity("XREService.Models.Job", b =>
                {
                    // Restrict, not Cascade: jobs are not deleted with their ExportInfo. An
                    // ExportInfo that a Job points at cannot be removed, neither directly nor
                    // through its preset or template.
                    b.HasOne("XREService.Models.ExportInfo", "ExportInfo")
                        .WithMany()
                        .HasForeignKey("ExportInfoId")
                        .OnDelete(DeleteBehavior.Restrict);

                    // Deleting a Source location deletes the jobs that read from it, and with them
                    // their logs, details and destinations.
                    b.HasOne("XREService.Models.Source", "Source")
                        .WithMany()
                        .HasForeignKey("SourceLocationId")
                        .OnDelete(DeleteBehavior.Cascade);

                    // Progress is stored the same way, as columns of Jobs.
                    b.OwnsOne("XREService.Models.Fraction", "Progress", b1 =>
                        {
                            b1.Property<Guid>("JobId");

                            b1.Property<int>("Denominator");

                            b1.Property<int>("Numerator");

                            b1.ToTable("Jobs");

                            b1.HasOne("XREService.Models.Job")
                                .WithOne("Progress")
                                .HasForeignKey("XREService.Models.Fraction", "JobId")
                                .OnDelete(DeleteBehavior.Cascade);
                        });
                });

            modelBuilder.Entity("XREService.Models.Log", b =>
                {
                    b.HasOne("XREService.Models.Job")
                        .WithMany("Logs")
                        .HasForeignKey("JobId")
                        .OnDelete(DeleteBehavior.Cascade);
                });

            modelBuilder.Entity("XREService.Models.SubscriptionChange", b =>
                {
                    b.HasOne("XREService.Models.Change", "Change")
                        .WithMany("SubscriptionChanges")
                        .HasForeignKey("ChangeId")
                        .OnDelete(DeleteBehavior.Cascade);

                    b.HasOne("XREService.Models.Subscription", "Subscription")
                        .WithMany("SubscriptionChanges")
                        .HasForeignKey("SubscriptionId")
                        .OnDelete(DeleteBehavior.Cascade);
                });

            modelBuilder.Entity("XREService.Models.SubscriptionFilter", b =>
                {
                    // Filters are deleted with their subscription, as are its SubscriptionChanges.
                    b.HasOne("XREService.Models.Subscription")
                        .WithMany("Filters")
                        .HasForeignKey("SubscriptionId")
                        .OnDelete(DeleteBehavior.Cascade);
                });

            modelBuilder.Entity("XREService.Models.WatchInfo", b =>
                {
                    // Restrict as for Job: a WatchInfo is not deleted with its ExportInfo. With
                    // the unique index on ExportInfoId this is a one-to-one link.
                    b.HasOne("XREService.Models.ExportInfo", "ExportInfo")
                        .WithOne()
                        .HasForeignKey("XREService.Models.WatchInfo", "ExportInfoId")
                        .OnDelete(DeleteBehavior.Restrict);

                    b.HasOne("XREService.Models.Destination", "OutputFolder")
                        .WithMany()
                        .HasForeignKey("OutputFolderLocationId");

                    b.HasOne("XREService.Models.Source", "WatchFolder")
                        .WithMany()
                        .HasForeignKey("WatchFolderLocationId");
                });

            modelBuilder.Entity("XREService.Models.WatchSetting", b =>
                {
                    b.HasOne("XREService.Models.Config")
                        .WithOne("WatchSetting")
                        .HasForeignKey("XREService.Models.WatchSetting", "ConfigId")
                        .OnDelete(DeleteBehavior.Cascade);
                });

            modelBuilder.Entity("XREService.Models.Destination", b =>
                {
                    // Destinations are deleted with their job.
                    b.HasOne("XREService.Models.Job")
                        .WithMany("Destinations")
                        .HasForeignKey("JobId")
                        .OnDelete(DeleteBehavior.Cascade);
                });
#pragma warning restore 612, 618
        }
    }
}
