/*
 * Rebuilds the SQLite Details table so that each job detail can point to a closed-caption file.
 * The file also records the model snapshot that Entity Framework Core compares against when it
 * builds the next migration. Up creates a replacement table that adds a nullable
 * ClosedCaptionFileLocationId column, referencing Locations with ON DELETE SET NULL. It copies
 * every existing row into it, swaps the tables while foreign keys are off, and indexes the new
 * column. Down runs the same swap in reverse without that column. BuildTargetModel only describes
 * the schema and runs no SQL.
 */
using System;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using XREService.Models;

namespace XREService.Migrations
{
    /// <summary>
    /// The context attribute ties this migration to XREServiceContext. The migration id is stored
    /// in the migrations history table, and Entity Framework Core applies migrations in the order
    /// of their ids.
    /// </summary>
    [DbContext(typeof(XREServiceContext))]
    [Migration("20190513020457_AddClosedCaption")]
    public class AddClosedCaption : Migration
    {
        /// <summary>
        /// Builds a new table, copies the rows, then replaces the old table, instead of adding the
        /// column in place. The copy runs before the old table is dropped, so a failed insert
        /// leaves the original Details rows untouched. In the copy, the SELECT list is positional
        /// and must follow the column order of NEW_Details. Its trailing NULL fills
        /// ClosedCaptionFileLocationId, so a detail row with its 14 existing values becomes a
        /// 15-value row with no caption file.
        /// </summary>
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            #region Create ClosedCaptionFile and Detail with ClosedCaptionFileId
            // New detail table
            migrationBuilder.Sql(@"CREATE TABLE NEW_Details (
                                    JobId BLOB NOT NULL CONSTRAINT PK_Details PRIMARY KEY,
                                    ExporterName TEXT NULL,
                                    Duration INTEGER NULL,
                                    FrameRate_Numerator INTEGER NOT NULL,
                                    FrameRate_Denominator INTEGER NOT NULL,
                                    DropFrameFlag INTEGER NULL,
                                    ProjectName TEXT NULL,
                                    SequenceName TEXT NULL,
                                    UserProfileName TEXT NULL,
                                    WindowsUserName TEXT NULL,
                                    ComputerName TEXT NULL,
                                    IpAddress TEXT NULL,
                                    ApplicationVersion TEXT NULL,
                                    ProjectFileSerializeVersion TEXT NULL,
                                    ClosedCaptionFileLocationId INTEGER NULL,
                                    CONSTRAINT FK_Details_Jobs_JobId FOREIGN KEY(JobId) REFERENCES Jobs(JobId) ON DELETE CASCADE,
                                    CONSTRAINT FK_Details_Locations_ClosedCaptionFileLocationId FOREIGN KEY (ClosedCaptionFileLocationId) REFERENCES Locations (LocationId) ON DELETE SET NULL
                                );");

            // Move old details to new table
            migrationBuilder.Sql(@"INSERT INTO NEW_Details 
                                        SELECT JobId, ExporterName, Duration, FrameRate_Numerator, FrameRate_Denominator, DropFrameFlag, ProjectName, SequenceName, 
                                        UserProfileName, WindowsUserName, ComputerName, IpAddress, ApplicationVersion, ProjectFileSerializeVersion, NULL
                                        FROM Details;");

            // Drop old table and rename new one
            migrationBuilder.Sql("PRAGMA foreign_keys=OFF", true);
            migrationBuilder.Sql("DROP TABLE Details", true);
            // The primary and foreign key constraints were already given their final names,
            // PK_Details and FK_Details_..., in the CREATE statement, so after this rename the
            // table looks the way the model expects.
            migrationBuilder.Sql("ALTER TABLE NEW_Details RENAME TO Details", true);
            // Turns enforcement back on for the connection. Statements that run after this point
            // in the same session check foreign keys again.
            migrationBuilder.Sql("PRAGMA foreign_keys=ON", true);
            // Reports any Details row whose JobId or caption location no longer matches a parent
            // row. The check looks at the data as it stands after the swap.
            migrationBuilder.Sql("PRAGMA foreign_key_check", true);

            // Created after the rename so that it attaches to the final Details table. The indexes
            // of the dropped table went away with it, and this matches the HasIndex on
            // ClosedCaptionFileLocationId in the snapshot below.
            migrationBuilder.CreateIndex(
                name: "IX_Details_ClosedCaptionFileLocationId",
                table: "Details",
                column: "ClosedCaptionFileLocationId");
            #endregion
        }

        /// <summary>
        /// Reverses Up through the same create, copy, drop and rename sequence, leaving
        /// ClosedCaptionFileLocationId out of both the new table and the SELECT. Every caption link
        /// on a detail is therefore discarded. The ClosedCaptionFile rows in Locations are not
        /// touched. No index is recreated, because the only index Up added was on the removed
        /// column.
        /// </summary>
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            #region Drop ClosedCaptionFileId from Detail
            // New detail table
            migrationBuilder.Sql(@"CREATE TABLE NEW_Details (
                                    JobId BLOB NOT NULL CONSTRAINT PK_Details PRIMARY KEY,
                                    ExporterName TEXT NULL,
                                    Duration INTEGER NULL,
                                    FrameRate_Numerator INTEGER NOT NULL,
                                    FrameRate_Denominator INTEGER NOT NULL,
                                    DropFrameFlag INTEGER NULL,
                                    ProjectName TEXT NULL,
                                    SequenceName TEXT NULL,
                                    UserProfileName TEXT NULL,
                                    WindowsUserName TEXT NULL,
                                    ComputerName TEXT NULL,
                                    IpAddress TEXT NULL,
                                    ApplicationVersion TEXT NULL,
                                    ProjectFileSerializeVersion TEXT NULL,
                                    CONSTRAINT FK_Details_Jobs_JobId FOREIGN KEY(JobId) REFERENCES Jobs(JobId) ON DELETE CASCADE
                                );");

            // Move old details to new table
            migrationBuilder.Sql(@"INSERT INTO NEW_Details 
                                        SELECT JobId, ExporterName, Duration, FrameRate_Numerator, FrameRate_Denominator, DropFrameFlag, ProjectName, SequenceName, 
                                                UserProfileName, WindowsUserName, ComputerName, IpAddress, ApplicationVersion, ProjectFileSerializeVersion
                                        FROM Details;");

            // Drop old table and rename new one
            migrationBuilder.Sql("PRAGMA foreign_keys=OFF", true);
            // As in Up, foreign keys are off and the statement runs outside the migration
            // transaction, so the drop triggers no foreign key actions.
            migrationBuilder.Sql("DROP TABLE Details", true);
            migrationBuilder.Sql("ALTER TABLE NEW_Details RENAME TO Details", true);
            migrationBuilder.Sql("PRAGMA foreign_keys=ON", true);
            // Runs after enforcement is restored and reports any Details row left without a
            // matching Jobs parent.
            migrationBuilder.Sql("PRAGMA foreign_key_check", true);
            #endregion
        }

        /// <summary>
        /// Describes the whole model as it stands after this migration. Entity Framework Core uses
        /// it as the baseline when it computes the next migration, so it has to agree with the
        /// tables that Up produces. Entities are referred to by name strings rather than by CLR
        /// types.
        /// </summary>
        protected override void BuildTargetModel(ModelBuilder modelBuilder)
        {
#pragma warning disable 612, 618
            modelBuilder
                .HasAnnotation("ProductVersion", "2.1.8-servicing-32085");

            // Change rows get a database-generated long key. Changes are indexed by time, event
            // and resource, which lets queries filter on any of those three columns.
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

            // Config uses an int key generated on add. A seed row is also declared below.
            modelBuilder.Entity("XREService.Models.Config", b =>
                {
                    b.Property<int>("ConfigId")
                        .ValueGeneratedOnAdd();

                    b.Property<int>("DaysKeepHistory");

                    b.Property<string>("ProjectFolderPath");

                    b.HasKey("ConfigId");

                    b.ToTable("Config");

                    // Seeds a single Config row with id 1: history is kept for 30 days and the
                    // project folder path is empty. The WatchSetting seed further down reuses id 1
                    // as its own key.
                    b.HasData(
                        new
                        {
                            ConfigId = 1,
                            DaysKeepHistory = 30,
                            ProjectFolderPath = ""
                        }
                    );
                });

            // Credential has no key of its own. Its key is the LocationId of the location it
            // belongs to, so each location can have at most one credential.
            modelBuilder.Entity("XREService.Models.Credential", b =>
                {
                    b.Property<long>("LocationId");

                    b.Property<string>("Password");

                    b.Property<string>("UserName")
                        .IsRequired();

                    b.HasKey("LocationId");

                    b.ToTable("Credentials");
                });

            // Detail shares its key with its job: JobId is both the primary key and the foreign
            // key to Jobs, as in the SQL table.
            modelBuilder.Entity("XREService.Models.Detail", b =>
                {
                    b.Property<Guid>("JobId");

                    b.Property<string>("ApplicationVersion");

                    // Declared as nullable long to match the INTEGER NULL column that Up adds.
                    b.Property<long?>("ClosedCaptionFileLocationId");

                    b.Property<string>("ComputerName");

                    // Nullable bool here, stored in the INTEGER DropFrameFlag column of the SQL
                    // table.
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

            // ExportInfo must name an export preset, since ExportPresetId is a non-nullable Guid.
            // Its project template is optional.
            modelBuilder.Entity("XREService.Models.ExportInfo", b =>
                {
                    b.Property<Guid>("ExportInfoId")
                        .ValueGeneratedOnAdd();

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

                    b.Property<string>("ExportPresetName")
                        .IsRequired();

                    b.Property<string>("ExportPresetVisibleName")
                        .IsRequired();

                    b.Property<string>("FileExtentions");

                    b.Property<int>("StaticCapability");

                    b.HasKey("ExportPresetId");

                    // The unique index rejects a second preset with the same ExportPresetName at
                    // the database level.
                    b.HasIndex("ExportPresetName")
                        .IsUnique();

                    b.ToTable("ExportPresets");
                });

            // Job rows get a Guid key generated on add. The model marks several timestamps as
            // generated on add and indexes most of the columns that queries filter or sort by.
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

                    // With a default value, Entity Framework Core leaves Priority out of the
                    // insert when it still holds the CLR default. For example, a job saved with
                    // Priority 0 is stored with 500.
                    b.Property<int>("Priority")
                        .ValueGeneratedOnAdd()
            .HasDefaultValue(500);

                    b.Property<string>("ProcessBy");

                    b.Property<int?>("RenderedHresult");

                    b.Property<string>("RenderedResult");

                    b.Property<string>("SendBy");

                    // A non-nullable foreign key, so every job must have a source location.
                    b.Property<long>("SourceLocationId");

                    b.Property<DateTime?>("StartTimeUtc");

                    // Same mechanism as Priority: a job saved with State 0 is stored with 1.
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

            // Location is the root of a single-table hierarchy. Every location type is stored in
            // Locations, with the LocationType column as the discriminator and the value
            // "Location" for the base type.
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

                    b.HasDiscriminator<string>("LocationType").HasValue("Location");
                });

            modelBuilder.Entity("XREService.Models.Log", b =>
                {
                    b.Property<long>("LogId")
                        .ValueGeneratedOnAdd();

                    // A log saved with Category 0 is stored with the default 1.
                    b.Property<int>("Category")
                        .ValueGeneratedOnAdd()
                        .HasDefaultValue(1);

                    b.Property<string>("Content");

                    b.Property<DateTime?>("DateTime")
                        .ValueGeneratedOnAdd();

                    // A required Guid, so every log entry must belong to a job.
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

            // Join table between changes and subscriptions. The composite key stops the same
            // change from being linked twice to the same subscription.
            modelBuilder.Entity("XREService.Models.SubscriptionChange", b =>
                {
                    b.Property<long>("ChangeId");

                    b.Property<Guid>("SubscriptionId");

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

            // WatchInfo links an export setup to optional watch and output folders. Both folder
            // keys are nullable.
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

                    // The unique index on ExportInfoId turns the export link into one-to-one: no
                    // two watch infos can share one ExportInfo.
                    b.HasIndex("ExportInfoId")
                        .IsUnique();

                    b.HasIndex("OutputFolderLocationId");

                    b.HasIndex("WatchFolderLocationId");

                    // WatchInfoName must be present and unique.
                    b.HasIndex("WatchInfoName")
                        .IsUnique();

                    b.ToTable("WatchInfos");
                });

            // WatchSetting is keyed by ConfigId, so it holds at most one row per config.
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

                    // Seeds the settings for the seeded Config row 1. The rule numbers and the
                    // DetectionRules text are stored exactly as written here.
                    b.HasData(
                        new
                        {
                            ConfigId = 1,
                            DetectionRules = "[0,2]",
                            ExistingFileRule = 2,
                            NameRule = 2,
                            PostConversionRule = 0,
                            SameNameRule = 1
                        }
                    );
                });

            // ClosedCaptionFile adds no columns of its own. Its rows are Locations rows whose
            // LocationType holds "ClosedCaptionFile".
            modelBuilder.Entity("XREService.Models.ClosedCaptionFile", b =>
                {
                    b.HasBaseType("XREService.Models.Location");


                    b.ToTable("Locations");

                    b.HasDiscriminator().HasValue("ClosedCaptionFile");
                });

            // Destination adds a nullable JobId column to Locations. Rows of the other location
            // types leave it empty.
            modelBuilder.Entity("XREService.Models.Destination", b =>
                {
                    b.HasBaseType("XREService.Models.Location");

                    b.Property<Guid?>("JobId");

                    b.HasIndex("JobId");

                    b.ToTable("Locations");

                    b.HasDiscriminator().HasValue("Destination");
                });

            // Source rows are told apart from the other location types only by the "Source"
            // discriminator value.
            modelBuilder.Entity("XREService.Models.Source", b =>
                {
                    b.HasBaseType("XREService.Models.Location");


                    b.ToTable("Locations");

                    b.HasDiscriminator().HasValue("Source");
                });

            modelBuilder.Entity("XREService.Models.Credential", b =>
                {
                    // One-to-one with cascade: deleting a location also deletes its credential.
                    b.HasOne("XREService.Models.Location")
                        .WithOne("Credential")
                        .HasForeignKey("XREService.Models.Credential", "LocationId")
                        .OnDelete(DeleteBehavior.Cascade);
                });

            modelBuilder.Entity("XREService.Models.Detail", b =>
                {
                    // The model sets no delete behaviour here, so EF clears the link of a tracked
                    // detail; the table SQL in Up declares ON DELETE SET NULL, so the database
                    // clears it too when the caption location is deleted.
                    b.HasOne("XREService.Models.ClosedCaptionFile", "ClosedCaptionFile")
                        .WithMany()
                        .HasForeignKey("ClosedCaptionFileLocationId");

                    // Mirrors the FK_Details_Jobs_JobId ON DELETE CASCADE in the SQL, so removing
                    // a job removes its detail.
                    b.HasOne("XREService.Models.Job")
                        .WithOne("Detail")
                        .HasForeignKey("XREService.Models.Detail", "JobId")
                        .OnDelete(DeleteBehavior.Cascade);

                    // The owned Fraction has no table of its own. Its Numerator and Denominator
                    // become FrameRate_Numerator and FrameRate_Denominator in Details, the NOT
                    // NULL columns that Up recreates.
                    b.OwnsOne("XREService.Models.Fraction", "FrameRate", b1 =>
                        {
                            // The owner's key as seen from the owned type. It maps onto the same
                            // JobId column of Details.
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
                    // Deleting an export preset also deletes the export infos that use it.
                    b.HasOne("XREService.Models.ExportPreset")
                        .WithMany("ExportInfos")
                        .HasForeignKey("ExportPresetId")
                        .OnDelete(DeleteBehavior.Cascade);

                    // Deleting a project template keeps its export infos and clears their
                    // ProjectTemplateId.
                    b.HasOne("XREService.Models.ProjectTemplate")
                        .WithMany("ExportInfos")
                        .HasForeignKey("ProjectTemplateId")
                        .OnDelete(DeleteBehavior.SetNull);
                });

            modelBuilder.Entity("XREService.Models.Job", b =>
                {
                    // Restrict means an ExportInfo that is still referenced by a job cannot be
                    // deleted through this relationship.
                    b.HasOne("XREService.Models.ExportInfo", "ExportInfo")
                        .WithMany()
                        .HasForeignKey("ExportInfoId")
                        .OnDelete(DeleteBehavior.Restrict);

                    // Deleting a source location deletes its jobs in this model. Through the
                    // cascades on Detail, Log and Destination, it then removes their rows as well.
                    b.HasOne("XREService.Models.Source", "Source")
                        .WithMany()
                        .HasForeignKey("SourceLocationId")
                        .OnDelete(DeleteBehavior.Cascade);

                    // Progress is stored inline in Jobs as Progress_Numerator and
                    // Progress_Denominator, keyed by the job's own JobId.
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
                    // Logs are deleted together with their job.
                    b.HasOne("XREService.Models.Job")
                        .WithMany("Logs")
                        .HasForeignKey("JobId")
                        .OnDelete(DeleteBehavior.Cascade);
                });

            modelBuilder.Entity("XREService.Models.SubscriptionChange", b =>
                {
                    // Deleting either a change or a subscription removes the join rows that link
                    // it.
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
                    // A subscription's filters are deleted with it.
                    b.HasOne("XREService.Models.Subscription")
                        .WithMany("Filters")
                        .HasForeignKey("SubscriptionId")
                        .OnDelete(DeleteBehavior.Cascade);
                });

            modelBuilder.Entity("XREService.Models.WatchInfo", b =>
                {
                    // One-to-one from the watch side. Restrict blocks deleting an ExportInfo that
                    // is still attached to a watch info.
                    b.HasOne("XREService.Models.ExportInfo", "ExportInfo")
                        .WithOne()
                        .HasForeignKey("XREService.Models.WatchInfo", "ExportInfoId")
                        .OnDelete(DeleteBehavior.Restrict);

                    // No delete behaviour is given for either folder link, so both use the same
                    // default as the caption link on Detail.
                    b.HasOne("XREService.Models.Destination", "OutputFolder")
                        .WithMany()
                        .HasForeignKey("OutputFolderLocationId");

                    b.HasOne("XREService.Models.Source", "WatchFolder")
                        .WithMany()
                        .HasForeignKey("WatchFolderLocationId");
                });

            modelBuilder.Entity("XREService.Models.WatchSetting", b =>
                {
                    // One-to-one with cascade: deleting the Config row deletes its WatchSetting
                    // row.
                    b.HasOne("XREService.Models.Config")
                        .WithOne("WatchSetting")
                        .HasForeignKey("XREService.Models.WatchSetting", "ConfigId")
                        .OnDelete(DeleteBehavior.Cascade);
                });

            modelBuilder.Entity("XREService.Models.Destination", b =>
                {
                    // Destinations belong to a job through the shared JobId column in Locations
                    // and are deleted with that job.
                    b.HasOne("XREService.Models.Job")
                        .WithMany("Destinations")
                        .HasForeignKey("JobId")
                        .OnDelete(DeleteBehavior.Cascade);
                });
#pragma warning restore 612, 618
        }
    }
}
