/*
 * Adds three non-unique, single-column indexes to the Changes table so rows can be found by
 * DataTime, Event or Resource, and removes them again on rollback. Up and Down mirror each other
 * by index name, so a rollback drops only the indexes that Up created. BuildTargetModel describes
 * the whole entity model once this step is applied: every table, key, index, seeded row,
 * inheritance mapping and relationship with its delete rule. Of that model, only the three
 * HasIndex calls on Change relate to the schema change made here.
 */
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using XREService.Models;
using System;

namespace XREService.Migrations {
    [DbContext(typeof(XREServiceContext))]
    [Migration("20190312041434_AddChangeIndex")]
    public partial class AddChangeIndex : Migration {
        /// <summary>
        /// Each CreateIndex covers one column and none is marked unique, so many changes may share
        /// the same DataTime, Event or Resource value.
        /// </summary>
        protected override void Up(MigrationBuilder migrationBuilder) {
            migrationBuilder.CreateIndex(
                name: "IX_Changes_DataTime",
                table: "Changes",
                column: "DataTime");

            migrationBuilder.CreateIndex(
                name: "IX_Changes_Event",
                table: "Changes",
                column: "Event");

            migrationBuilder.CreateIndex(
                name: "IX_Changes_Resource",
                table: "Changes",
                column: "Resource");
        }

        /// <summary>
        /// DropIndex locates each index by name and table, so these names must match the ones given
        /// in Up exactly; any difference would leave the index that Up created in place.
        /// </summary>
        protected override void Down(MigrationBuilder migrationBuilder) {
            migrationBuilder.DropIndex(
                name: "IX_Changes_DataTime",
                table: "Changes");

            migrationBuilder.DropIndex(
                name: "IX_Changes_Event",
                table: "Changes");

            migrationBuilder.DropIndex(
                name: "IX_Changes_Resource",
                table: "Changes");
        }

        /// <summary>
        /// Every entity is listed with its columns, key, indexes and table first, and the
        /// relationships come in a second pass further down, after all entity types have been
        /// declared.
        /// </summary>
        protected override void BuildTargetModel(ModelBuilder modelBuilder) {
            modelBuilder
                .HasAnnotation("ProductVersion", "2.1.2-rtm-30932");

            // ChangeId is a long key that the database fills in on insert; Id is a nullable Guid,
            // so a change may carry no Id at all.
            modelBuilder.Entity("XREService.Models.Change", b => {
                b.Property<long>("ChangeId")
                    .ValueGeneratedOnAdd();

                b.Property<DateTime>("DataTime");

                b.Property<int>("Event");

                b.Property<Guid?>("Id");

                b.Property<string>("KeyPath");

                b.Property<int>("Resource");

                b.Property<string>("Value");

                b.HasKey("ChangeId");

                // These three entries are the model side of the indexes Up creates; without them
                // the model would not match the schema after this migration.
                b.HasIndex("DataTime");

                b.HasIndex("Event");

                b.HasIndex("Resource");

                b.ToTable("Changes");
            });

            modelBuilder.Entity("XREService.Models.Config", b => {
                b.Property<int>("ConfigId")
                    .ValueGeneratedOnAdd();

                b.Property<int>("DaysKeepHistory");

                b.Property<string>("ProjectFolderPath");

                b.HasKey("ConfigId");

                b.ToTable("Config");

                // Config is seeded with one row whose ConfigId is 1; the WatchSetting seed row
                // further down uses the same ConfigId, as its one-to-one foreign key to Config
                // requires.
                b.HasData(
                    new { ConfigId = 1, DaysKeepHistory = 30, ProjectFolderPath = "" }
                );
            });

            // Credential has no generated key: LocationId is both its primary key and its foreign
            // key to a Location, so each location has at most one credential. UserName is required
            // and Password may be null.
            modelBuilder.Entity("XREService.Models.Credential", b => {
                b.Property<long>("LocationId");

                b.Property<string>("Password");

                b.Property<string>("UserName")
                    .IsRequired();

                b.HasKey("LocationId");

                b.ToTable("Credentials");
            });

            // Detail shares its key with a Job in the same way, giving at most one Detail per job.
            // Its FrameRate is an owned fraction whose Numerator and Denominator are stored in
            // this same table.
            modelBuilder.Entity("XREService.Models.Detail", b => {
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

            // Each ExportInfo refers to exactly one ExportPreset through a non-nullable
            // ExportPresetId and to at most one ProjectTemplate through a nullable
            // ProjectTemplateId; both foreign keys are indexed.
            modelBuilder.Entity("XREService.Models.ExportInfo", b => {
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

            modelBuilder.Entity("XREService.Models.ExportPreset", b => {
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

                // The database rejects a second preset whose ExportPresetName is already in use.
                b.HasIndex("ExportPresetName")
                    .IsUnique();

                b.ToTable("ExportPresets");
            });

            // JobName is required, and SourceLocationId is non-nullable, so every job must point
            // at a Source location, while ExportInfoId may be null.
            modelBuilder.Entity("XREService.Models.Job", b => {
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

                // Because the property has a database default and ValueGeneratedOnAdd, EF leaves
                // Priority out of the INSERT while it holds the CLR default. A job saved with
                // Priority 0 is therefore stored with 500, and any nonzero value is written as
                // given. State below behaves the same way with 1.
                b.Property<int>("Priority")
                    .ValueGeneratedOnAdd()
                    .HasDefaultValue(500);

                b.Property<string>("ProcessBy");

                b.Property<int?>("RenderedHresult");

                b.Property<string>("RenderedResult");

                b.Property<string>("SendBy");

                b.Property<long>("SourceLocationId");

                b.Property<DateTime?>("StartTimeUtc");

                b.Property<int>("State")
                    .ValueGeneratedOnAdd()
                    .HasDefaultValue(1);

                b.HasKey("JobId");

                b.HasIndex("ExportInfoId");

                b.HasIndex("SourceLocationId");

                b.ToTable("Jobs");
            });

            // LocationId is a long key generated on insert. DisplayPath, OriginalPath and
            // LocationType must all be non-null.
            modelBuilder.Entity("XREService.Models.Location", b => {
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

                // Location, Destination and Source all live in the Locations table. The
                // LocationType value ("Location", "Destination" or "Source") decides which class a
                // row is read back as, which is why the column is required.
                b.HasDiscriminator<string>("LocationType").HasValue("Location");
            });

            modelBuilder.Entity("XREService.Models.Log", b => {
                b.Property<long>("LogId")
                    .ValueGeneratedOnAdd();

                // Category gets its database default of 1 in the same way Job.Priority gets 500
                // when it is left at 0.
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

            modelBuilder.Entity("XREService.Models.ProjectTemplate", b => {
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

            // A Subscription holds only an optional Expiry; its links to changes and its filters
            // are kept in the SubscriptionChanges and SubscriptionFilters tables.
            modelBuilder.Entity("XREService.Models.Subscription", b => {
                b.Property<Guid>("SubscriptionId")
                    .ValueGeneratedOnAdd();

                b.Property<DateTime?>("Expiry");

                b.HasKey("SubscriptionId");

                b.ToTable("Subscriptions");
            });

            modelBuilder.Entity("XREService.Models.SubscriptionChange", b => {
                b.Property<long>("ChangeId");

                b.Property<Guid>("SubscriptionId");

                // The composite key turns this table into a join table: a pair such as change 42
                // with subscription S can appear only once, while change 42 can still be linked to
                // many subscriptions. ChangeId is the leading column of the key, so only
                // SubscriptionId gets a separate index.
                b.HasKey("ChangeId", "SubscriptionId");

                b.HasIndex("SubscriptionId");

                b.ToTable("SubscriptionChanges");
            });

            // Each filter belongs to one Subscription and holds int Event and Resource values of
            // the same types as those on Change, plus a free-text KeyPathPatterns string.
            modelBuilder.Entity("XREService.Models.SubscriptionFilter", b => {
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

            // WatchFolder and OutputFolder references are nullable, so a watch info can exist
            // before either folder is set. WatchInfoName is required.
            modelBuilder.Entity("XREService.Models.WatchInfo", b => {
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

                // This unique index on a nullable column backs the one-to-one link to ExportInfo,
                // so two watch infos cannot point to the same ExportInfo.
                b.HasIndex("ExportInfoId")
                    .IsUnique();

                b.HasIndex("OutputFolderLocationId");

                b.HasIndex("WatchFolderLocationId");

                // No two watch infos may share a WatchInfoName.
                b.HasIndex("WatchInfoName")
                    .IsUnique();

                b.ToTable("WatchInfos");
            });

            modelBuilder.Entity("XREService.Models.WatchSetting", b => {
                b.Property<int>("ConfigId");

                b.Property<string>("DetectionRules");

                b.Property<int>("ExistingFileRule");

                b.Property<int>("NameRule");

                b.Property<int>("PostConversionRule");

                b.Property<int>("SameNameRule");

                b.HasKey("ConfigId");

                b.ToTable("WatchSetting");

                // This seed row attaches to the Config seeded with ConfigId 1. DetectionRules is a
                // plain string column, so its seeded value is stored as literal text.
                b.HasData(
                    new { ConfigId = 1, DetectionRules = @"[0,2]", ExistingFileRule = 2, NameRule = 2, PostConversionRule = 0, SameNameRule = 1 }
                );
            });

            modelBuilder.Entity("XREService.Models.Destination", b => {
                b.HasBaseType("XREService.Models.Location");

                // Destination adds a nullable JobId column to the shared Locations table; rows of
                // the other two location types leave it null.
                b.Property<Guid?>("JobId");

                b.HasIndex("JobId");

                b.ToTable("Locations");

                b.HasDiscriminator().HasValue("Destination");
            });

            // Source adds no columns, and only its discriminator value sets it apart from a plain
            // Location.
            modelBuilder.Entity("XREService.Models.Source", b => {
                b.HasBaseType("XREService.Models.Location");

                b.ToTable("Locations");

                b.HasDiscriminator().HasValue("Source");
            });

            // Deleting a Location also deletes its Credential row.
            modelBuilder.Entity("XREService.Models.Credential", b => {
                b.HasOne("XREService.Models.Location", null)
                    .WithOne("Credential")
                    .HasForeignKey("XREService.Models.Credential", "LocationId")
                    .OnDelete(DeleteBehavior.Cascade);
            });

            modelBuilder.Entity("XREService.Models.Detail", b => {
                b.HasOne("XREService.Models.Job", null)
                    .WithOne("Detail")
                    .HasForeignKey("XREService.Models.Detail", "JobId")
                    .OnDelete(DeleteBehavior.Cascade);

                // The owned FrameRate is keyed by DetailJobId, which equals the owning Detail's
                // JobId. Because its table is Details, Numerator and Denominator are columns on
                // the Detail row rather than rows in a separate table.
                b.OwnsOne("XREService.Models.Fraction", "FrameRate", b1 => {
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

            // Deleting an ExportPreset deletes every ExportInfo that uses it.
            modelBuilder.Entity("XREService.Models.ExportInfo", b => {
                b.HasOne("XREService.Models.ExportPreset", null)
                    .WithMany("ExportInfos")
                    .HasForeignKey("ExportPresetId")
                    .OnDelete(DeleteBehavior.Cascade);

                // Deleting a ProjectTemplate keeps its ExportInfos and sets their
                // ProjectTemplateId to null, which is why that column is nullable.
                b.HasOne("XREService.Models.ProjectTemplate", null)
                    .WithMany("ExportInfos")
                    .HasForeignKey("ProjectTemplateId")
                    .OnDelete(DeleteBehavior.SetNull);
            });

            modelBuilder.Entity("XREService.Models.Job", b => {
                // With Restrict, deleting an ExportInfo that a job still references fails until
                // the job is removed or its ExportInfoId is cleared.
                b.HasOne("XREService.Models.ExportInfo", "ExportInfo")
                    .WithMany()
                    .HasForeignKey("ExportInfoId")
                    .OnDelete(DeleteBehavior.Restrict);

                // Deleting a Source location deletes every job whose SourceLocationId points to
                // it. Those deletes in turn cascade to each job's Detail, Logs and Destination
                // rows through the relationships declared in this method.
                b.HasOne("XREService.Models.Source", "Source")
                    .WithMany()
                    .HasForeignKey("SourceLocationId")
                    .OnDelete(DeleteBehavior.Cascade);

                // Job progress is another owned fraction, keyed by the job's own JobId and stored
                // as columns of the Jobs row.
                b.OwnsOne("XREService.Models.Fraction", "Progress", b1 => {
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

            // A job's log rows are deleted together with the job.
            modelBuilder.Entity("XREService.Models.Log", b => {
                b.HasOne("XREService.Models.Job", null)
                    .WithMany("Logs")
                    .HasForeignKey("JobId")
                    .OnDelete(DeleteBehavior.Cascade);
            });

            // Deleting either the Change or the Subscription removes the link rows that point at
            // it, so the join table cannot reference a missing row.
            modelBuilder.Entity("XREService.Models.SubscriptionChange", b => {
                b.HasOne("XREService.Models.Change", "Change")
                    .WithMany("SubscriptionChanges")
                    .HasForeignKey("ChangeId")
                    .OnDelete(DeleteBehavior.Cascade);

                b.HasOne("XREService.Models.Subscription", "Subscription")
                    .WithMany("SubscriptionChanges")
                    .HasForeignKey("SubscriptionId")
                    .OnDelete(DeleteBehavior.Cascade);
            });

            // A subscription's filters are deleted together with the subscription.
            modelBuilder.Entity("XREService.Models.SubscriptionFilter", b => {
                b.HasOne("XREService.Models.Subscription", null)
                    .WithMany("Filters")
                    .HasForeignKey("SubscriptionId")
                    .OnDelete(DeleteBehavior.Cascade);
            });

            modelBuilder.Entity("XREService.Models.WatchInfo", b => {
                // The ExportInfo side of this one-to-one is Restrict, so an ExportInfo linked to a
                // watch info cannot be deleted while that link exists.
                b.HasOne("XREService.Models.ExportInfo", "ExportInfo")
                    .WithOne()
                    .HasForeignKey("XREService.Models.WatchInfo", "ExportInfoId")
                    .OnDelete(DeleteBehavior.Restrict);

                // No delete behaviour is given for the two folder links, so EF's default for an
                // optional relationship applies: the database does not cascade, and nulling the
                // key is left to the client.
                b.HasOne("XREService.Models.Destination", "OutputFolder")
                    .WithMany()
                    .HasForeignKey("OutputFolderLocationId");

                b.HasOne("XREService.Models.Source", "WatchFolder")
                    .WithMany()
                    .HasForeignKey("WatchFolderLocationId");
            });

            // Deleting a Config deletes its WatchSetting row.
            modelBuilder.Entity("XREService.Models.WatchSetting", b => {
                b.HasOne("XREService.Models.Config", null)
                    .WithOne("WatchSetting")
                    .HasForeignKey("XREService.Models.WatchSetting", "ConfigId")
                    .OnDelete(DeleteBehavior.Cascade);
            });

            // Deleting a job deletes its Destination rows from the shared Locations table.
            modelBuilder.Entity("XREService.Models.Destination", b => {
                b.HasOne("XREService.Models.Job", null)
                    .WithMany("Destinations")
                    .HasForeignKey("JobId")
                    .OnDelete(DeleteBehavior.Cascade);
            });
#pragma warning restore 612, 618
        }
    }
}
