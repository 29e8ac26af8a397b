using System;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Migrations;
using XREService.Models;

namespace XREService.Migrations
{
    public partial class InitialCreate : Migration
    {
        /// <summary>
        /// Reverts the initial schema. Dependents are dropped before the tables they reference, so
        /// that SQLite foreign key checks do not reject a drop of a parent table that still has
        /// referencing rows.
        /// </summary>
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Jobs and Locations reference each other: Jobs points at a Source location, and
            // Destination rows point back at a Job. This key is removed first to break that cycle,
            // so that Locations can be dropped before Jobs.
            migrationBuilder.DropForeignKey(
                name: "FK_Jobs_Locations_SourceLocationId",
                table: "Jobs");

            // Credentials, Details, Logs and the subscription link tables hold foreign keys to
            // other tables, so they go before their parents.
            migrationBuilder.DropTable(
                name: "Credentials");

            migrationBuilder.DropTable(
                name: "Details");

            migrationBuilder.DropTable(
                name: "Logs");

            migrationBuilder.DropTable(
                name: "SubscriptionChanges");

            migrationBuilder.DropTable(
                name: "SubscriptionFilters");

            migrationBuilder.DropTable(
                name: "WatchInfos");

            migrationBuilder.DropTable(
                name: "WatchSetting");

            // Changes and Subscriptions are only dropped once SubscriptionChanges and
            // SubscriptionFilters, which reference them, are gone.
            migrationBuilder.DropTable(
                name: "Changes");

            migrationBuilder.DropTable(
                name: "Subscriptions");

            // Config is dropped after WatchSetting, whose ConfigId key cascades from it.
            migrationBuilder.DropTable(
                name: "Config");

            // Locations can only be dropped here because the Jobs-to-Locations key was removed at
            // the start and WatchInfos and Credentials are already gone.
            migrationBuilder.DropTable(
                name: "Locations");

            // Jobs is dropped before ExportInfos, since Jobs.ExportInfoId references ExportInfos
            // with Restrict.
            migrationBuilder.DropTable(
                name: "Jobs");

            // ExportInfos must go before ExportPresets and ProjectTemplates, which it references.
            migrationBuilder.DropTable(
                name: "ExportInfos");

            migrationBuilder.DropTable(
                name: "ExportPresets");

            migrationBuilder.DropTable(
                name: "ProjectTemplates");
        }

        /// <summary>
        /// Snapshot of the model at this migration, used by the migration tooling to compute later
        /// changes. Edits here do not change the database, they only change what later migrations
        /// are diffed against.
        /// </summary>
        protected override void BuildTargetModel(ModelBuilder modelBuilder)
        {
#pragma warning disable 612, 618
            modelBuilder
                .HasAnnotation("ProductVersion", "2.1.2-rtm-30932");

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

                    // Seeds exactly one Config row with ConfigId 1. The WatchSetting seed shares
                    // this key, so the two must stay in step.
                    b.HasData(
                        new
                        {
                            ConfigId = 1,
                            DaysKeepHistory = 30,
                            ProjectFolderPath = ""
                        });
                });

            // Credential shares its primary key with its Location, so a location holds at most one
            // credential.
            modelBuilder.Entity("XREService.Models.Credential", b =>
                {
                    b.Property<long>("LocationId");

                    b.Property<string>("Password");

                    b.Property<string>("UserName")
                        .IsRequired();

                    // The key is LocationId itself, giving a one-to-one row per location that is
                    // removed by cascade with it.
                    b.HasKey("LocationId");

                    b.ToTable("Credentials");
                });

            modelBuilder.Entity("XREService.Models.Detail", b =>
                {
                    // Detail is keyed by JobId, so each job has at most one Detail row.
                    b.Property<Guid>("JobId");

                    b.Property<string>("ApplicationVersion");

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

                    b.ToTable("Details");
                });

            modelBuilder.Entity("XREService.Models.ExportInfo", b =>
                {
                    b.Property<Guid>("ExportInfoId")
                        .ValueGeneratedOnAdd();

                    b.Property<bool>("DisplayTimecode");

                    b.Property<bool>("ExportBetweenInOut");

                    b.Property<bool>("ExportGrowing");

                    // ExportPresetId is required, so every export info needs a preset. Deleting
                    // the preset cascades to its export infos.
                    b.Property<Guid>("ExportPresetId");

                    b.Property<bool>("ExportTo16bit2ch");

                    // ProjectTemplateId is optional. Deleting a template sets this to null instead
                    // of removing the export info.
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

                    // Preset names must be unique, so inserting a duplicate name fails at the
                    // database.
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

                    // Marked as generated on add, so the value comes from the store when the row
                    // is inserted.
                    b.Property<DateTime?>("CreationTimeUtc")
                        .ValueGeneratedOnAdd();

                    b.Property<DateTime?>("EndTimeUtc");

                    b.Property<Guid?>("ExportInfoId");

                    b.Property<string>("JobName")
                        .IsRequired();

                    b.Property<DateTime?>("LastUpdateTimeUtc")
                        .ValueGeneratedOnAdd();

                    // When no priority is set, rows get 500. EF treats a CLR default of 0 as
                    // unset, so an explicit 0 would be replaced by 500.
                    b.Property<int>("Priority")
                        .ValueGeneratedOnAdd()
                        .HasDefaultValue(500);

                    b.Property<string>("ProcessBy");

                    b.Property<int?>("RenderedHresult");

                    b.Property<string>("RenderedResult");

                    b.Property<string>("SendBy");

                    b.Property<long>("SourceLocationId");

                    b.Property<DateTime?>("StartTimeUtc");

                    // State defaults to 1 on insert. An explicit 0 is likewise replaced by the
                    // default.
                    b.Property<int>("State")
                        .ValueGeneratedOnAdd()
                        .HasDefaultValue(1);

                    b.HasKey("JobId");

                    b.HasIndex("ExportInfoId");

                    b.HasIndex("SourceLocationId");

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

                    // Source and Destination share the Locations table through this string column.
                    // A base row carries the value "Location".
                    b.HasDiscriminator<string>("LocationType").HasValue("Location");
                });

            modelBuilder.Entity("XREService.Models.Log", b =>
                {
                    b.Property<long>("LogId")
                        .ValueGeneratedOnAdd();

                    // Category defaults to 1. An explicit 0 is replaced by the default on insert.
                    b.Property<int>("Category")
                        .ValueGeneratedOnAdd()
                        .HasDefaultValue(1);

                    b.Property<string>("Content");

                    b.Property<DateTime?>("DateTime")
                        .ValueGeneratedOnAdd();

                    // Every log belongs to a job, and the job's deletion removes its logs.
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

            modelBuilder.Entity("XREService.Models.SubscriptionChange", b =>
                {
                    b.Property<long>("ChangeId");

                    b.Property<Guid>("SubscriptionId");

                    // Composite key, so one change is linked to a given subscription at most once.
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

                    // Unique index, so a single ExportInfo can back only one WatchInfo. A null
                    // ExportInfoId is not counted as a duplicate in SQLite.
                    b.HasIndex("ExportInfoId")
                        .IsUnique();

                    b.HasIndex("OutputFolderLocationId");

                    b.HasIndex("WatchFolderLocationId");

                    // Watch names must be unique across all watch infos.
                    b.HasIndex("WatchInfoName")
                        .IsUnique();

                    b.ToTable("WatchInfos");
                });

            modelBuilder.Entity("XREService.Models.WatchSetting", b =>
                {
                    // WatchSetting shares Config's key, making it one-to-one with Config.
                    b.Property<int>("ConfigId");

                    b.Property<string>("DetectionRules");

                    b.Property<int>("ExistingFileRule");

                    b.Property<int>("NameRule");

                    b.Property<int>("PostConversionRule");

                    b.Property<int>("SameNameRule");

                    b.HasKey("ConfigId");

                    b.ToTable("WatchSetting");

                    // Seeded against ConfigId 1, which must match the seeded Config row for the
                    // foreign key to hold.
                    b.HasData(
                        new
                        {
                            ConfigId = 1,
                            DetectionRules = "[0,2]",
                            ExistingFileRule = 2,
                            NameRule = 2,
                            PostConversionRule = 0,
                            SameNameRule = 1
                        });
                });

            modelBuilder.Entity("XREService.Models.Destination", b =>
                {
                    // Destination is stored in Locations and tied to its job through the nullable
                    // JobId.
                    b.HasBaseType("XREService.Models.Location");

                    b.Property<Guid?>("JobId");

                    b.HasIndex("JobId");

                    // Under the discriminator mapping above, the rows live in Locations.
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
                    b.HasOne("XREService.Models.Job")
                        .WithOne("Detail")
                        .HasForeignKey("XREService.Models.Detail", "JobId")
                        .OnDelete(DeleteBehavior.Cascade);

                    // FrameRate is an owned value stored as Numerator and Denominator columns
                    // inside Details, keyed by the owner's JobId. For example, 30000/1001 is
                    // stored as those two integers.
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
                    b.HasOne("XREService.Models.ExportPreset")
                        .WithMany("ExportInfos")
                        .HasForeignKey("ExportPresetId")
                        .OnDelete(DeleteBehavior.Cascade);

                    b.HasOne("XREService.Models.ProjectTemplate")
                        .WithMany("ExportInfos")
                        .HasForeignKey("ProjectTemplateId")
                        .OnDelete(DeleteBehavior.SetNull);
                });

            modelBuilder.Entity("XREService.Models.Job", b =>
                {
                    // Restrict prevents deleting an ExportInfo that is still used by a job.
                    b.HasOne("XREService.Models.ExportInfo", "ExportInfo")
                        .WithMany()
                        .HasForeignKey("ExportInfoId")
                        .OnDelete(DeleteBehavior.Restrict);

                    // Deleting a Source location cascades to the jobs that read from it.
                    b.HasOne("XREService.Models.Source", "Source")
                        .WithMany()
                        .HasForeignKey("SourceLocationId")
                        .OnDelete(DeleteBehavior.Cascade);

                    // Progress is an owned fraction stored in Jobs' own columns. For example, 3 of
                    // 10 units done is stored as Numerator 3, Denominator 10.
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
                    b.HasOne("XREService.Models.Subscription")
                        .WithMany("Filters")
                        .HasForeignKey("SubscriptionId")
                        .OnDelete(DeleteBehavior.Cascade);
                });

            modelBuilder.Entity("XREService.Models.WatchInfo", b =>
                {
                    // Restrict keeps an ExportInfo from being deleted while a watch info points to
                    // it.
                    b.HasOne("XREService.Models.ExportInfo", "ExportInfo")
                        .WithOne()
                        .HasForeignKey("XREService.Models.WatchInfo", "ExportInfoId")
                        .OnDelete(DeleteBehavior.Restrict);

                    // No delete behavior is given for these optional keys, so EF's default for an
                    // optional relationship applies.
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
                    // Deleting a job cascades to its destination locations.
                    b.HasOne("XREService.Models.Job")
                        .WithMany("Destinations")
                        .HasForeignKey("JobId")
                        .OnDelete(DeleteBehavior.Cascade);
                });
#pragma warning restore 612, 618
        }
    }
}
