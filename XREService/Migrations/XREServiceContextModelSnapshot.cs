/*
 * Describes the context's whole database model (tables, columns, keys, indexes, seed rows,
 * inheritance and relationships) in the form EF Core migrations compare against when a new
 * migration is added. BuildModel makes two passes over entity names. The first declares each
 * entity's columns, keys, indexes and table, and the second, starting again at Credential, wires
 * foreign keys and delete behavior between them. Naming an entity a second time adds to its
 * existing configuration rather than creating another. Editing this description by hand changes
 * what the next migration assumes already exists in the database.
 */
using System;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;
using XREService.Models;

namespace XREService.Migrations
{
    [DbContext(typeof(XREServiceContext))]
    partial class XREServiceContextModelSnapshot : ModelSnapshot
    {
        protected override void BuildModel(ModelBuilder modelBuilder)
        {
#pragma warning disable 612, 618
            modelBuilder
                .HasAnnotation("ProductVersion", "2.2.4-servicing-10062");

            // Change rows get a generated long key, and DataTime, Event and Resource each get
            // their own single-column index; SubscriptionChange later links these rows to
            // subscriptions.
            modelBuilder.Entity("XREService.Models.Change", b =>
                {
                    b.Property<long>("ChangeId")
                        .ValueGeneratedOnAdd();

                    b.Property<DateTime>("DataTime");

                    b.Property<int>("Event");

                    // Id is a nullable Guid with no relationship configured for it anywhere in
                    // this model.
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

                    // HasData rows carry explicit keys, so migrations insert exactly this Config
                    // row with ConfigId 1 and DaysKeepHistory 30. The WatchSetting seed further
                    // down reuses ConfigId 1 to satisfy its one-to-one foreign key, so the two
                    // seeds must keep matching keys.
                    b.HasData(
                        new
                        {
                            ConfigId = 1,
                            DaysKeepHistory = 30,
                            ProjectFolderPath = ""
                        });
                });

            // LocationId is not generated because it is both the primary key and the foreign key
            // to Location set up in the second pass, so a location has at most one credential and
            // the credential takes that location's key.
            modelBuilder.Entity("XREService.Models.Credential", b =>
                {
                    b.Property<long>("LocationId");

                    b.Property<string>("Password");

                    b.Property<string>("UserName")
                        .IsRequired();

                    b.HasKey("LocationId");

                    b.ToTable("Credentials");
                });

            // Same shared-key pattern with Job: JobId is both primary and foreign key, giving at
            // most one Detail per Job.
            modelBuilder.Entity("XREService.Models.Detail", b =>
                {
                    b.Property<Guid>("JobId");

                    b.Property<string>("ApplicationVersion");

                    // Optional link to a ClosedCaptionFile location; null means none, and many
                    // details may point at the same file.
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

            // ExportPresetId is a non-nullable Guid, so every ExportInfo must reference a preset,
            // while ProjectTemplateId may be null.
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

                    // A second preset with an existing ExportPresetName is rejected by the
                    // database's unique index, not by EF's change tracking.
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

                    // Marked as generated on add with no default here, so a null left in the
                    // entity is not sent on insert and the value the database stores is read back.
                    b.Property<DateTime?>("CreationTimeUtc")
                        .ValueGeneratedOnAdd();

                    b.Property<DateTime?>("EndTimeUtc");

                    b.Property<Guid?>("ExportInfoId");

                    b.Property<string>("JobName")
                        .IsRequired();

                    b.Property<DateTime?>("LastUpdateTimeUtc")
                        .ValueGeneratedOnAdd();

                    // Because a database default of 500 is set, EF leaves Priority out of the
                    // insert whenever the entity still holds the int default 0. A new Job with
                    // Priority 0 is therefore stored as 500, and 0 itself cannot be written on
                    // insert.
                    b.Property<int>("Priority")
                        .ValueGeneratedOnAdd()
                        .HasDefaultValue(500);

                    b.Property<string>("ProcessBy");

                    b.Property<int?>("RenderedHresult");

                    b.Property<string>("RenderedResult");

                    b.Property<string>("SendBy");

                    // SourceLocationId is a required long, and its Source relationship cascades,
                    // so deleting that Source location deletes the job.
                    b.Property<long>("SourceLocationId");

                    b.Property<DateTime?>("StartTimeUtc");

                    // Same rule as Priority: a Job inserted with State 0 is stored as 1.
                    b.Property<int>("State")
                        .ValueGeneratedOnAdd()
                        .HasDefaultValue(1);

                    b.HasKey("JobId");

                    // Each of these columns gets its own single-column index; ExportInfoId and
                    // SourceLocationId also back foreign keys.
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

            // Root of a table-per-hierarchy mapping: Location and its subtypes ClosedCaptionFile,
            // Destination and Source all share the Locations table, told apart by the required
            // LocationType string.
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

                    // A plain Location row stores "Location" in LocationType and each subtype
                    // below stores its own name, so renaming any value leaves existing rows
                    // carrying a value EF no longer maps.
                    b.HasDiscriminator<string>("LocationType").HasValue("Location");
                });

            modelBuilder.Entity("XREService.Models.Log", b =>
                {
                    b.Property<long>("LogId")
                        .ValueGeneratedOnAdd();

                    // Same default rule as Job's Priority: a Log inserted with Category 0 is
                    // stored as 1.
                    b.Property<int>("Category")
                        .ValueGeneratedOnAdd()
                        .HasDefaultValue(1);

                    b.Property<string>("Content");

                    b.Property<DateTime?>("DateTime")
                        .ValueGeneratedOnAdd();

                    // JobId is a non-nullable Guid, so every log belongs to a job and is deleted
                    // with it through the cascade in the second pass.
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

                    // The unique index rejects a second template with the same
                    // ProjectTemplateName.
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

            // Join between Change and Subscription keyed by the pair, so a given change is
            // recorded at most once per subscription.
            modelBuilder.Entity("XREService.Models.SubscriptionChange", b =>
                {
                    b.Property<long>("ChangeId");

                    b.Property<Guid>("SubscriptionId");

                    b.HasKey("ChangeId", "SubscriptionId");

                    // Only SubscriptionId needs its own index, because lookups by ChangeId are
                    // served by the composite key, whose first column it is.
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

            modelBuilder.Entity("XREService.Models.UnhandledFile", b =>
                {
                    b.Property<long>("UnhandledFileId")
                        .ValueGeneratedOnAdd();

                    b.Property<string>("FileName")
                        .IsRequired();

                    b.Property<DateTime>("LastUpdateTime");

                    b.Property<ulong>("Size");

                    b.Property<string>("WatchFolder")
                        .IsRequired();

                    b.HasKey("UnhandledFileId");

                    // A file name may repeat across watch folders but appears once per folder; a
                    // second row with the same WatchFolder and FileName pair is rejected.
                    b.HasIndex("WatchFolder", "FileName")
                        .IsUnique();

                    b.ToTable("UnhandledFiles");
                });

            modelBuilder.Entity("XREService.Models.UnhandledJob", b =>
                {
                    b.Property<long>("UnhandledJobId")
                        .ValueGeneratedOnAdd();

                    b.Property<string>("CreateMessage");

                    b.Property<int?>("CreateResult");

                    b.Property<long>("UnhandledFileId");

                    b.Property<Guid>("WatchInfoId");

                    b.HasKey("UnhandledJobId");

                    // WatchInfoId needs its own index, while UnhandledFileId is covered as the
                    // first column of the unique pair below, which also limits each file to one
                    // UnhandledJob per watch entry.
                    b.HasIndex("WatchInfoId");

                    b.HasIndex("UnhandledFileId", "WatchInfoId")
                        .IsUnique();

                    b.ToTable("UnhandledJobs");
                });

            // Shares its key with UnhandledJob, giving at most one detail per unhandled job; JobId
            // here is a plain column with no relationship configured.
            modelBuilder.Entity("XREService.Models.UnhandledJobDetail", b =>
                {
                    b.Property<long>("UnhandledJobId");

                    b.Property<Guid>("JobId");

                    b.Property<int?>("Result");

                    b.Property<string>("ResultMessage");

                    b.HasKey("UnhandledJobId");

                    b.ToTable("UnhandledJobDetails");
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

                    // The unique ExportInfoId matches the one-to-one relationship in the second
                    // pass, so two watch entries cannot share one ExportInfo.
                    b.HasIndex("ExportInfoId")
                        .IsUnique();

                    b.HasIndex("OutputFolderLocationId");

                    b.HasIndex("WatchFolderLocationId");

                    // Watch entry names are unique, so a duplicate WatchInfoName fails on insert.
                    b.HasIndex("WatchInfoName")
                        .IsUnique();

                    b.ToTable("WatchInfos");
                });

            // WatchSetting takes its key from Config, so there is at most one setting per config
            // row.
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

                    // Seeded under ConfigId 1 to match the single Config seed row; DetectionRules
                    // is stored as plain text and the rule columns as ints.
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

            // ClosedCaptionFile adds no columns and differs from a plain Location only by its
            // discriminator value.
            modelBuilder.Entity("XREService.Models.ClosedCaptionFile", b =>
                {
                    b.HasBaseType("XREService.Models.Location");

                    b.HasDiscriminator().HasValue("ClosedCaptionFile");
                });

            // Destination is the only subtype with a column of its own: a nullable JobId in
            // Locations, which stays null on rows of every other type.
            modelBuilder.Entity("XREService.Models.Destination", b =>
                {
                    b.HasBaseType("XREService.Models.Location");

                    b.Property<Guid?>("JobId");

                    b.HasIndex("JobId");

                    b.HasDiscriminator().HasValue("Destination");
                });

            // Source, like ClosedCaptionFile, is distinguished only by its discriminator value.
            modelBuilder.Entity("XREService.Models.Source", b =>
                {
                    b.HasBaseType("XREService.Models.Location");

                    b.HasDiscriminator().HasValue("Source");
                });

            // Relationship pass begins here. Deleting a Location cascades to its Credential, which
            // reuses the location's key.
            modelBuilder.Entity("XREService.Models.Credential", b =>
                {
                    b.HasOne("XREService.Models.Location")
                        .WithOne("Credential")
                        .HasForeignKey("XREService.Models.Credential", "LocationId")
                        .OnDelete(DeleteBehavior.Cascade);
                });

            modelBuilder.Entity("XREService.Models.Detail", b =>
                {
                    // No delete behavior is given for this optional link, so EF's default for
                    // optional relationships applies and deleting a caption file does not cascade
                    // to details.
                    b.HasOne("XREService.Models.ClosedCaptionFile", "ClosedCaptionFile")
                        .WithMany()
                        .HasForeignKey("ClosedCaptionFileLocationId");

                    b.HasOne("XREService.Models.Job")
                        .WithOne("Detail")
                        .HasForeignKey("XREService.Models.Detail", "JobId")
                        .OnDelete(DeleteBehavior.Cascade);

                    // FrameRate is an owned Fraction stored as extra columns of the Details table,
                    // keyed by DetailJobId, the owning detail's JobId; it has no table or identity
                    // of its own.
                    b.OwnsOne("XREService.Models.Fraction", "FrameRate", b1 =>
                        {
                            b1.Property<Guid>("DetailJobId");

                            b1.Property<int>("Denominator");

                            b1.Property<int>("Numerator");

                            b1.HasKey("DetailJobId");

                            b1.ToTable("Details");

                            b1.HasOne("XREService.Models.Detail")
                                .WithOne("FrameRate")
                                .HasForeignKey("XREService.Models.Fraction", "DetailJobId")
                                .OnDelete(DeleteBehavior.Cascade);
                        });

                    // Required navigation: EF treats the FrameRate as always present with its
                    // Detail rather than optional.
                    b.Navigation("FrameRate").IsRequired();
                });

            modelBuilder.Entity("XREService.Models.ExportInfo", b =>
                {
                    // Deleting an ExportPreset or a ProjectTemplate deletes the export infos that
                    // use it; both principals expose an ExportInfos collection.
                    b.HasOne("XREService.Models.ExportPreset")
                        .WithMany("ExportInfos")
                        .HasForeignKey("ExportPresetId")
                        .OnDelete(DeleteBehavior.Cascade);

                    b.HasOne("XREService.Models.ProjectTemplate")
                        .WithMany("ExportInfos")
                        .HasForeignKey("ProjectTemplateId")
                        .OnDelete(DeleteBehavior.Cascade);
                });

            modelBuilder.Entity("XREService.Models.Job", b =>
                {
                    // Restrict: an ExportInfo still referenced by any job cannot be deleted until
                    // those references are gone.
                    b.HasOne("XREService.Models.ExportInfo", "ExportInfo")
                        .WithMany()
                        .HasForeignKey("ExportInfoId")
                        .OnDelete(DeleteBehavior.Restrict);

                    // Cascade chain: deleting a Source location deletes its jobs and, through the
                    // cascades below, each job's Detail, Logs and Destinations.
                    b.HasOne("XREService.Models.Source", "Source")
                        .WithMany()
                        .HasForeignKey("SourceLocationId")
                        .OnDelete(DeleteBehavior.Cascade);

                    // Progress is the same owned Fraction type as FrameRate, stored in the Jobs
                    // table and keyed by the job's JobId.
                    b.OwnsOne("XREService.Models.Fraction", "Progress", b1 =>
                        {
                            b1.Property<Guid>("JobId");

                            b1.Property<int>("Denominator");

                            b1.Property<int>("Numerator");

                            b1.HasKey("JobId");

                            b1.ToTable("Jobs");

                            b1.HasOne("XREService.Models.Job")
                                .WithOne("Progress")
                                .HasForeignKey("XREService.Models.Fraction", "JobId")
                                .OnDelete(DeleteBehavior.Cascade);
                        });

                    b.Navigation("Progress").IsRequired();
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
                    // Deleting either a Change or a Subscription deletes its join rows, so no
                    // SubscriptionChange outlives either side.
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

            modelBuilder.Entity("XREService.Models.UnhandledJob", b =>
                {
                    // An UnhandledJob is deleted when either its UnhandledFile or its WatchInfo is
                    // deleted.
                    b.HasOne("XREService.Models.UnhandledFile")
                        .WithMany("UnhandledFileJobs")
                        .HasForeignKey("UnhandledFileId")
                        .OnDelete(DeleteBehavior.Cascade);

                    b.HasOne("XREService.Models.WatchInfo")
                        .WithMany()
                        .HasForeignKey("WatchInfoId")
                        .OnDelete(DeleteBehavior.Cascade);
                });

            modelBuilder.Entity("XREService.Models.UnhandledJobDetail", b =>
                {
                    // One-to-one through the shared key; deleting the UnhandledJob deletes its
                    // detail.
                    b.HasOne("XREService.Models.UnhandledJob")
                        .WithOne("UnhandledJobDetail")
                        .HasForeignKey("XREService.Models.UnhandledJobDetail", "UnhandledJobId")
                        .OnDelete(DeleteBehavior.Cascade);
                });

            modelBuilder.Entity("XREService.Models.WatchInfo", b =>
                {
                    // One-to-one with Restrict, matching the unique ExportInfoId index, so an
                    // ExportInfo used by a watch entry cannot be deleted while it is referenced.
                    b.HasOne("XREService.Models.ExportInfo", "ExportInfo")
                        .WithOne()
                        .HasForeignKey("XREService.Models.WatchInfo", "ExportInfoId")
                        .OnDelete(DeleteBehavior.Restrict);

                    // OutputFolder must be a Destination and WatchFolder a Source. Both keys are
                    // optional with no delete behavior set, so deleting either location does not
                    // cascade to the watch entry.
                    b.HasOne("XREService.Models.Destination", "OutputFolder")
                        .WithMany()
                        .HasForeignKey("OutputFolderLocationId");

                    b.HasOne("XREService.Models.Source", "WatchFolder")
                        .WithMany()
                        .HasForeignKey("WatchFolderLocationId");
                });

            modelBuilder.Entity("XREService.Models.WatchSetting", b =>
                {
                    // Deleting a Config deletes its WatchSetting.
                    b.HasOne("XREService.Models.Config")
                        .WithOne("WatchSetting")
                        .HasForeignKey("XREService.Models.WatchSetting", "ConfigId")
                        .OnDelete(DeleteBehavior.Cascade);
                });

            modelBuilder.Entity("XREService.Models.Destination", b =>
                {
                    // Links a destination to its job's Destinations. Deleting the job deletes
                    // those destinations, while a destination whose JobId is null is untouched.
                    b.HasOne("XREService.Models.Job")
                        .WithMany("Destinations")
                        .HasForeignKey("JobId")
                        .OnDelete(DeleteBehavior.Cascade);
                });
#pragma warning restore 612, 618
        }
    }
}
