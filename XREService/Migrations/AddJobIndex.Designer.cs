using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore;
using XREService.Models;

namespace XREService.Migrations
{
    partial class AddJobIndex
    {
        /// <summary>
        /// Describes the full model as it stands after this step, so the next migration can be
        /// diffed against it; it must match the model classes or a later migration will try to undo
        /// these indexes.
        /// </summary>
        protected override void BuildTargetModel(ModelBuilder modelBuilder)
        {
#pragma warning disable 612, 618
            // Records the tool version that generated the model, not the runtime version.
            modelBuilder
                .HasAnnotation("ProductVersion", "2.1.8-servicing-32085");

            modelBuilder.Entity("XREService.Models.Change", b =>
                {
                    b.Property<long>("ChangeId")
                        .ValueGeneratedOnAdd();

                    b.Property<System.DateTime>("DataTime");

                    b.Property<int>("Event");

                    b.Property<System.Guid?>("Id");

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

                    // Seeds a single Config row with key 1; WatchSetting's seed row uses the same
                    // key because WatchSetting shares its key with Config.
                    b.HasData(
                        new { ConfigId = 1, DaysKeepHistory = 30, ProjectFolderPath = "" }
                    );
                });

            modelBuilder.Entity("XREService.Models.Credential", b =>
                {
                    b.Property<long>("LocationId");

                    b.Property<string>("Password");

                    b.Property<string>("UserName")
                        .IsRequired();

                    b.HasKey("LocationId");

                    b.ToTable("Credentials");
                });

            modelBuilder.Entity("XREService.Models.Detail", b =>
                {
                    b.Property<System.Guid>("JobId");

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
                    b.Property<System.Guid>("ExportInfoId")
                        .ValueGeneratedOnAdd();

                    b.Property<bool>("DisplayTimecode");

                    b.Property<bool>("ExportBetweenInOut");

                    b.Property<bool>("ExportGrowing");

                    b.Property<System.Guid>("ExportPresetId");

                    b.Property<bool>("ExportTo16bit2ch");

                    b.Property<System.Guid?>("ProjectTemplateId");

                    b.Property<bool>("RestripeTimeCode");

                    b.Property<string>("StartTimeCode");

                    b.HasKey("ExportInfoId");

                    b.HasIndex("ExportPresetId");

                    b.HasIndex("ProjectTemplateId");

                    b.ToTable("ExportInfos");
                });

            modelBuilder.Entity("XREService.Models.ExportPreset", b =>
                {
                    b.Property<System.Guid>("ExportPresetId")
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

                    b.HasIndex("ExportPresetName")
                        .IsUnique();

                    b.ToTable("ExportPresets");
                });

            modelBuilder.Entity("XREService.Models.Job", b =>
                {
                    b.Property<System.Guid>("JobId")
                        .ValueGeneratedOnAdd();

                    b.Property<string>("AttributesJson");

                    b.Property<string>("Comment");

                    // Value generated on add means the database, not the caller, fills these times
                    // when the insert leaves them unset.
                    b.Property<System.DateTime?>("CreationTimeUtc")
                        .ValueGeneratedOnAdd();

                    b.Property<System.DateTime?>("EndTimeUtc");

                    b.Property<System.Guid?>("ExportInfoId");

                    b.Property<string>("JobName")
                        .IsRequired();

                    b.Property<System.DateTime?>("LastUpdateTimeUtc")
                        .ValueGeneratedOnAdd();

                    // A job inserted without a priority gets 500, so lists sorted by priority
                    // place it among the defaults.
                    b.Property<int>("Priority")
                        .ValueGeneratedOnAdd()
                        .HasDefaultValue(500);

                    b.Property<string>("ProcessBy");

                    b.Property<int?>("RenderedHresult");

                    b.Property<string>("RenderedResult");

                    b.Property<string>("SendBy");

                    b.Property<long>("SourceLocationId");

                    b.Property<System.DateTime?>("StartTimeUtc");

                    // A new job starts in state 1 unless the insert says otherwise.
                    b.Property<int>("State")
                        .ValueGeneratedOnAdd()
                        .HasDefaultValue(1);

                    b.HasKey("JobId");

                    // These Jobs indexes mirror the ones created in Up; ExportInfoId and
                    // SourceLocationId were already indexed as foreign keys.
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

                    // Source and Destination rows share the Locations table and are told apart by
                    // the text in LocationType, so that column is required and its values
                    // "Location", "Source" and "Destination" must stay stable.
                    b.HasDiscriminator<string>("LocationType").HasValue("Location");
                });

            modelBuilder.Entity("XREService.Models.Log", b =>
                {
                    b.Property<long>("LogId")
                        .ValueGeneratedOnAdd();

                    b.Property<int>("Category")
                        .ValueGeneratedOnAdd()
                        .HasDefaultValue(1);

                    b.Property<string>("Content");

                    b.Property<System.DateTime?>("DateTime")
                        .ValueGeneratedOnAdd();

                    b.Property<System.Guid>("JobId");

                    b.HasKey("LogId");

                    b.HasIndex("JobId");

                    b.ToTable("Logs");
                });

            modelBuilder.Entity("XREService.Models.ProjectTemplate", b =>
                {
                    b.Property<System.Guid>("ProjectTemplateId")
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
                    b.Property<System.Guid>("SubscriptionId")
                        .ValueGeneratedOnAdd();

                    b.Property<System.DateTime?>("Expiry");

                    b.HasKey("SubscriptionId");

                    b.ToTable("Subscriptions");
                });

            modelBuilder.Entity("XREService.Models.SubscriptionChange", b =>
                {
                    b.Property<long>("ChangeId");

                    b.Property<System.Guid>("SubscriptionId");

                    b.HasKey("ChangeId", "SubscriptionId");

                    b.HasIndex("SubscriptionId");

                    b.ToTable("SubscriptionChanges");
                });

            modelBuilder.Entity("XREService.Models.SubscriptionFilter", b =>
                {
                    b.Property<System.Guid>("SubscriptionFilterId")
                        .ValueGeneratedOnAdd();

                    b.Property<int>("Event");

                    b.Property<string>("KeyPathPatterns");

                    b.Property<int>("Resource");

                    b.Property<System.Guid>("SubscriptionId");

                    b.HasKey("SubscriptionFilterId");

                    b.HasIndex("SubscriptionId");

                    b.ToTable("SubscriptionFilters");
                });

            modelBuilder.Entity("XREService.Models.WatchInfo", b =>
                {
                    b.Property<System.Guid>("WatchInfoId")
                        .ValueGeneratedOnAdd();

                    b.Property<bool>("DuplicateHierarchy");

                    b.Property<bool>("Enabled");

                    b.Property<System.Guid?>("ExportInfoId");

                    b.Property<bool>("OnlyGrowing");

                    b.Property<long?>("OutputFolderLocationId");

                    b.Property<long?>("WatchFolderLocationId");

                    b.Property<string>("WatchInfoName")
                        .IsRequired();

                    b.Property<bool>("WatchSubFolders");

                    b.HasKey("WatchInfoId");

                    // Unique on ExportInfoId means no two watch entries can point at the same
                    // export settings; a null key is not blocked by this.
                    b.HasIndex("ExportInfoId")
                        .IsUnique();

                    b.HasIndex("OutputFolderLocationId");

                    b.HasIndex("WatchFolderLocationId");

                    // Watch entries must have distinct names; inserting a duplicate name fails at
                    // the database.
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

                    // DetectionRules is stored as text holding a JSON-style array; the rule
                    // numbers are enum values defined in the model classes.
                    b.HasData(
                        new { ConfigId = 1, DetectionRules = "[0,2]", ExistingFileRule = 2, NameRule = 2, PostConversionRule = 0, SameNameRule = 1 }
                    );
                });

            modelBuilder.Entity("XREService.Models.Destination", b =>
                {
                    b.HasBaseType("XREService.Models.Location");

                    b.Property<System.Guid?>("JobId");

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
                    // Credential uses the location's key as its own key, so a location has at most
                    // one credential, and deleting the location deletes it.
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

                    // FrameRate has no table of its own; its Numerator and Denominator are stored
                    // as columns of the Details row, keyed by the same job id.
                    b.OwnsOne("XREService.Models.Fraction", "FrameRate", b1 =>
                        {
                            b1.Property<System.Guid>("DetailJobId");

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

                    // Deleting a project template keeps its export settings and just clears the
                    // template reference.
                    b.HasOne("XREService.Models.ProjectTemplate")
                        .WithMany("ExportInfos")
                        .HasForeignKey("ProjectTemplateId")
                        .OnDelete(DeleteBehavior.SetNull);
                });

            modelBuilder.Entity("XREService.Models.Job", b =>
                {
                    // Restrict blocks deleting export settings that a job still uses; the job must
                    // go first.
                    b.HasOne("XREService.Models.ExportInfo", "ExportInfo")
                        .WithMany()
                        .HasForeignKey("ExportInfoId")
                        .OnDelete(DeleteBehavior.Restrict);

                    // Deleting a source location deletes every job that reads from it, along with
                    // those jobs' details, logs and destinations through their own cascades.
                    b.HasOne("XREService.Models.Source", "Source")
                        .WithMany()
                        .HasForeignKey("SourceLocationId")
                        .OnDelete(DeleteBehavior.Cascade);

                    // Progress is stored as Numerator and Denominator columns in the Jobs row
                    // itself.
                    b.OwnsOne("XREService.Models.Fraction", "Progress", b1 =>
                        {
                            b1.Property<System.Guid>("JobId");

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
                    // One-to-one with Restrict, so export settings tied to a watch entry cannot be
                    // deleted while that entry exists.
                    b.HasOne("XREService.Models.ExportInfo", "ExportInfo")
                        .WithOne()
                        .HasForeignKey("XREService.Models.WatchInfo", "ExportInfoId")
                        .OnDelete(DeleteBehavior.Restrict);

                    // No delete behavior is given for these optional folders, so the default for a
                    // nullable key applies.
                    b.HasOne("XREService.Models.Destination", "OutputFolder")
                        .WithMany()
                        .HasForeignKey("OutputFolderLocationId");

                    b.HasOne("XREService.Models.Source", "WatchFolder")
                        .WithMany()
                        .HasForeignKey("WatchFolderLocationId");
                });

            modelBuilder.Entity("XREService.Models.WatchSetting", b =>
                {
                    // Deleting the Config row deletes its watch settings too.
                    b.HasOne("XREService.Models.Config")
                        .WithOne("WatchSetting")
                        .HasForeignKey("XREService.Models.WatchSetting", "ConfigId")
                        .OnDelete(DeleteBehavior.Cascade);
                });

            modelBuilder.Entity("XREService.Models.Destination", b =>
                {
                    // A destination belongs to at most one job, and deleting the job deletes its
                    // destinations.
                    b.HasOne("XREService.Models.Job")
                        .WithMany("Destinations")
                        .HasForeignKey("JobId")
                        .OnDelete(DeleteBehavior.Cascade);
                });
#pragma warning restore 612, 618
        }
    }
}
