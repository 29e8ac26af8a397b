/*
 * Adds three linked tables to the schema: UnhandledFiles, UnhandledJobs and UnhandledJobDetails.
 * Each file row keyed by folder and name can own one job row per WatchInfos row, and each job row
 * can own one detail row. Up creates the tables parent first so every foreign key has a target,
 * and Down drops them child first for the same reason. BuildTargetModel describes the whole entity
 * model as it stands after this step, and EF Core compares it with the next model to produce later
 * migrations. Deleting a file row or a WatchInfos row cascades down through the jobs to their
 * details.
 */
using System;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Migrations;
using XREService.Models;

namespace XREService.Migrations
{
    [DbContext(typeof(XREServiceContext))]
    [Migration("20190801111327_AddUnhandledFile")]
    public partial class AddUnhandledFile : Migration
    {
        /// <summary>
        /// Applies the schema change: three CreateTable calls and then three CreateIndex calls. The
        /// order matters, because each foreign key names a table that must already exist when its
        /// table is created.
        /// </summary>
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // UnhandledFiles is the root of the new chain, so it is created first. UnhandledFileId
            // is a SQLite autoincrement integer, which means the database assigns it on insert.
            // The other four columns are all non-null, so an insert without a folder, a name, a
            // size or a time fails.
            migrationBuilder.CreateTable(
                name: "UnhandledFiles",
                columns: table => new
                {
                    UnhandledFileId = table.Column<long>(nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    WatchFolder = table.Column<string>(nullable: false),
                    FileName = table.Column<string>(nullable: false),
                    Size = table.Column<ulong>(nullable: false),
                    LastUpdateTime = table.Column<DateTime>(nullable: false)
                },
                constraints: table =>
                {
                    // UnhandledJobs and UnhandledJobDetails both point back to this key.
                    table.PrimaryKey("PK_UnhandledFiles", x => x.UnhandledFileId);
                });

            // Each row links one UnhandledFiles row to one WatchInfos row. CreateResult and
            // CreateMessage are nullable, so a row can exist before any outcome is recorded for
            // it.
            migrationBuilder.CreateTable(
                name: "UnhandledJobs",
                columns: table => new
                {
                    UnhandledJobId = table.Column<long>(nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    WatchInfoId = table.Column<Guid>(nullable: false),
                    CreateResult = table.Column<int>(nullable: true),
                    CreateMessage = table.Column<string>(nullable: true),
                    UnhandledFileId = table.Column<long>(nullable: false)
                },
                constraints: table =>
                {
                    // UnhandledJobId is autoincremented here and then reused as the primary key of
                    // UnhandledJobDetails, so a detail row's key comes from its job row and is not
                    // generated on its own.
                    table.PrimaryKey("PK_UnhandledJobs", x => x.UnhandledJobId);
                    // Cascade delete: removing an UnhandledFiles row removes all of its job rows
                    // in the database, and through the next table's cascade also removes their
                    // detail rows.
                    table.ForeignKey(
                        name: "FK_UnhandledJobs_UnhandledFiles_UnhandledFileId",
                        column: x => x.UnhandledFileId,
                        principalTable: "UnhandledFiles",
                        principalColumn: "UnhandledFileId",
                        onDelete: ReferentialAction.Cascade);
                    // WatchInfos is not created in this migration, so that table must already
                    // exist before Up runs or creating this constraint fails. Deleting a watch
                    // entry also removes every unhandled job tied to it.
                    table.ForeignKey(
                        name: "FK_UnhandledJobs_WatchInfos_WatchInfoId",
                        column: x => x.WatchInfoId,
                        principalTable: "WatchInfos",
                        principalColumn: "WatchInfoId",
                        onDelete: ReferentialAction.Cascade);
                });

            // UnhandledJobId is both the primary key and the foreign key, which makes this a
            // one-to-one extension of UnhandledJobs. Because the key has no autoincrement
            // annotation, the inserting code must supply an existing job's id. JobId is stored as
            // a plain Guid, and no constraint in this schema ties it to Jobs.
            migrationBuilder.CreateTable(
                name: "UnhandledJobDetails",
                columns: table => new
                {
                    UnhandledJobId = table.Column<long>(nullable: false),
                    JobId = table.Column<Guid>(nullable: false),
                    Result = table.Column<int>(nullable: true),
                    ResultMessage = table.Column<string>(nullable: true)
                },
                constraints: table =>
                {
                    // Because the key is shared with the parent, a second detail row for the same
                    // job is rejected as a duplicate primary key.
                    table.PrimaryKey("PK_UnhandledJobDetails", x => x.UnhandledJobId);
                    // Cascade delete: the detail row goes away together with its UnhandledJobs
                    // row.
                    table.ForeignKey(
                        name: "FK_UnhandledJobDetails_UnhandledJobs_UnhandledJobId",
                        column: x => x.UnhandledJobId,
                        principalTable: "UnhandledJobs",
                        principalColumn: "UnhandledJobId",
                        onDelete: ReferentialAction.Cascade);
                });

            // Unique pair: a given FileName can appear only once per WatchFolder. For example, a
            // second insert of folder "A" with name "x.mxf" fails, while "x.mxf" under folder "B"
            // is accepted. Callers have to look up and update an existing row rather than insert a
            // new one.
            migrationBuilder.CreateIndex(
                name: "IX_UnhandledFiles_WatchFolder_FileName",
                table: "UnhandledFiles",
                columns: new[] { "WatchFolder", "FileName" },
                unique: true);

            // A separate index is needed for WatchInfoId because the composite unique index below
            // begins with UnhandledFileId, and a B-tree index can serve lookups only on its
            // leading column prefix. This index covers queries and cascade deletes that filter on
            // the watch entry alone.
            migrationBuilder.CreateIndex(
                name: "IX_UnhandledJobs_WatchInfoId",
                table: "UnhandledJobs",
                column: "WatchInfoId");

            // Unique pair: each file can have at most one job row per watch entry. If two watch
            // entries cover the same file, that gives two job rows with different WatchInfoId
            // values. Inserting the same pair twice fails.
            migrationBuilder.CreateIndex(
                name: "IX_UnhandledJobs_UnhandledFileId_WatchInfoId",
                table: "UnhandledJobs",
                columns: new[] { "UnhandledFileId", "WatchInfoId" },
                unique: true);
        }

        /// <summary>
        /// Reverses Up. Child tables are dropped before their parents, so no foreign key is left
        /// pointing at a table that is already gone. Dropping a table also removes its indexes,
        /// which is why there are no DropIndex calls.
        /// </summary>
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // UnhandledJobDetails references UnhandledJobs, so it is dropped first.
            migrationBuilder.DropTable(
                name: "UnhandledJobDetails");

            // UnhandledJobs references both UnhandledFiles and WatchInfos. Only the UnhandledFiles
            // reference has to be cleared before the next drop, and WatchInfos is left untouched.
            migrationBuilder.DropTable(
                name: "UnhandledJobs");

            // This table is dropped last because it has no remaining dependents by this point.
            migrationBuilder.DropTable(
                name: "UnhandledFiles");
        }

        /// <summary>
        /// Describes every entity, key, index, seed row and relationship as EF Core sees them after
        /// this migration. It is metadata only and issues no SQL. Entities are named by string, not
        /// by CLR type, so this description stays valid even if the model classes change later.
        /// </summary>
        protected override void BuildTargetModel(ModelBuilder modelBuilder)
        {
#pragma warning disable 612, 618
            modelBuilder
                .HasAnnotation("ProductVersion", "2.2.4-servicing-10062");

            // Change rows get a store-generated long key. The three separate single-column indexes
            // let queries filter on time, on event or on resource independently.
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

            // Config is keyed by a store-generated int, and WatchSetting shares that key
            // one-to-one.
            modelBuilder.Entity("XREService.Models.Config", b =>
                {
                    b.Property<int>("ConfigId")
                        .ValueGeneratedOnAdd();

                    b.Property<int>("DaysKeepHistory");

                    b.Property<string>("ProjectFolderPath");

                    b.HasKey("ConfigId");

                    b.ToTable("Config");

                    // Seed data: EF Core inserts or updates this exact row by its key, so ConfigId
                    // 1 is expected to exist. The WatchSetting seed below depends on it having
                    // that id.
                    b.HasData(
                        new { ConfigId = 1, DaysKeepHistory = 30, ProjectFolderPath = "" }
                    );
                });

            // Credential has no key of its own. LocationId is both its key and its link to a
            // Location, so each location has at most one credential. UserName is required, while
            // Password may be null.
            modelBuilder.Entity("XREService.Models.Credential", b =>
                {
                    b.Property<long>("LocationId");

                    b.Property<string>("Password");

                    b.Property<string>("UserName")
                        .IsRequired();

                    b.HasKey("LocationId");

                    b.ToTable("Credentials");
                });

            // Detail is keyed by JobId, which the relationship section ties one-to-one to a Job.
            // ClosedCaptionFileLocationId is nullable, so a detail may have no caption file.
            modelBuilder.Entity("XREService.Models.Detail", b =>
                {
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

            // ExportPresetId is a required Guid, so every ExportInfo must reference a preset.
            // ProjectTemplateId is nullable and therefore optional.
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

            // ExportPresetName has a unique index, so two presets cannot share an internal name.
            // The visible name carries no such rule.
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

                    b.HasIndex("ExportPresetName")
                        .IsUnique();

                    b.ToTable("ExportPresets");
                });

            // Priority and State each pair ValueGeneratedOnAdd with a database default. Because of
            // that, EF Core omits them from the insert when they hold the CLR default of 0. For
            // example, setting Priority to 0 in code stores 500, and leaving State at 0 stores 1.
            // The timestamp properties marked ValueGeneratedOnAdd are read back from the database
            // after the insert.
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

            // All Location subtypes share this one table. LocationType is the discriminator
            // column: each row's value ("Location", "ClosedCaptionFile", "Destination" or
            // "Source") decides which CLR type EF Core builds from it. The column is required so
            // that every row resolves to a type.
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

            // Category defaults to 1 in the database, and because of ValueGeneratedOnAdd a
            // Category of 0 in code is stored as 1. JobId is a required foreign key with an index,
            // which serves per-job log queries and the cascade from Jobs.
            modelBuilder.Entity("XREService.Models.Log", b =>
                {
                    b.Property<long>("LogId")
                        .ValueGeneratedOnAdd();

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

            // ProjectTemplateName is unique, so inserting a second template with the same name
            // fails.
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

            // This is a join table whose key is the pair (ChangeId, SubscriptionId), so the same
            // change can be linked to a subscription only once. The extra SubscriptionId index
            // exists because the composite key begins with ChangeId.
            modelBuilder.Entity("XREService.Models.SubscriptionChange", b =>
                {
                    b.Property<long>("ChangeId");

                    b.Property<Guid>("SubscriptionId");

                    b.HasKey("ChangeId", "SubscriptionId");

                    b.HasIndex("SubscriptionId");

                    b.ToTable("SubscriptionChanges");
                });

            // A subscription can have many filters, linked through the required SubscriptionId.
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

            // This entry mirrors the UnhandledFiles table created in Up, including the unique
            // (WatchFolder, FileName) index. It must stay consistent with that table for later
            // model comparisons to be correct.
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

                    b.HasIndex("WatchFolder", "FileName")
                        .IsUnique();

                    b.ToTable("UnhandledFiles");
                });

            // This entry mirrors UnhandledJobs. Its key is store-generated, while UnhandledFileId
            // and WatchInfoId are required foreign keys.
            modelBuilder.Entity("XREService.Models.UnhandledJob", b =>
                {
                    b.Property<long>("UnhandledJobId")
                        .ValueGeneratedOnAdd();

                    b.Property<string>("CreateMessage");

                    b.Property<int?>("CreateResult");

                    b.Property<long>("UnhandledFileId");

                    b.Property<Guid>("WatchInfoId");

                    b.HasKey("UnhandledJobId");

                    b.HasIndex("WatchInfoId");

                    b.HasIndex("UnhandledFileId", "WatchInfoId")
                        .IsUnique();

                    b.ToTable("UnhandledJobs");
                });

            // No ValueGeneratedOnAdd is set on UnhandledJobId here, which matches Up: the key is
            // copied from the owning UnhandledJobs row and not generated.
            modelBuilder.Entity("XREService.Models.UnhandledJobDetail", b =>
                {
                    b.Property<long>("UnhandledJobId");

                    b.Property<Guid>("JobId");

                    b.Property<int?>("Result");

                    b.Property<string>("ResultMessage");

                    b.HasKey("UnhandledJobId");

                    b.ToTable("UnhandledJobDetails");
                });

            // ExportInfoId has a unique index, so any given ExportInfo can belong to at most one
            // WatchInfo. WatchInfoName is also unique. Both folder location ids are nullable.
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

                    b.HasIndex("ExportInfoId")
                        .IsUnique();

                    b.HasIndex("OutputFolderLocationId");

                    b.HasIndex("WatchFolderLocationId");

                    b.HasIndex("WatchInfoName")
                        .IsUnique();

                    b.ToTable("WatchInfos");
                });

            // WatchSetting uses ConfigId as both its key and its link to Config, so there is at
            // most one WatchSetting per Config. The seed row uses ConfigId 1 to match the seeded
            // Config row, and the seed would fail the foreign key without it.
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

                    b.HasData(
                        new { ConfigId = 1, DetectionRules = "[0,2]", ExistingFileRule = 2, NameRule = 2, PostConversionRule = 0, SameNameRule = 1 }
                    );
                });

            // This subtype adds no columns of its own. Its rows are told apart in Locations only
            // by the discriminator value.
            modelBuilder.Entity("XREService.Models.ClosedCaptionFile", b =>
                {
                    b.HasBaseType("XREService.Models.Location");

                    b.HasDiscriminator().HasValue("ClosedCaptionFile");
                });

            // Destination adds a nullable JobId column to the shared Locations table, so the other
            // subtypes simply leave it null.
            modelBuilder.Entity("XREService.Models.Destination", b =>
                {
                    b.HasBaseType("XREService.Models.Location");

                    b.Property<Guid?>("JobId");

                    b.HasIndex("JobId");

                    b.HasDiscriminator().HasValue("Destination");
                });

            modelBuilder.Entity("XREService.Models.Source", b =>
                {
                    b.HasBaseType("XREService.Models.Location");

                    b.HasDiscriminator().HasValue("Source");
                });

            // The relationship section starts here. Each entity is revisited to declare its
            // foreign keys and delete behaviour. The Location-to-Credential link cascades, so
            // deleting a location removes its credential.
            modelBuilder.Entity("XREService.Models.Credential", b =>
                {
                    b.HasOne("XREService.Models.Location")
                        .WithOne("Credential")
                        .HasForeignKey("XREService.Models.Credential", "LocationId")
                        .OnDelete(DeleteBehavior.Cascade);
                });

            // Detail to ClosedCaptionFile is many-to-one with a nullable key and no explicit
            // delete behaviour. Detail to Job is one-to-one on JobId, so deleting a job removes
            // its detail.
            modelBuilder.Entity("XREService.Models.Detail", b =>
                {
                    b.HasOne("XREService.Models.ClosedCaptionFile", "ClosedCaptionFile")
                        .WithMany()
                        .HasForeignKey("ClosedCaptionFileLocationId");

                    b.HasOne("XREService.Models.Job")
                        .WithOne("Detail")
                        .HasForeignKey("XREService.Models.Detail", "JobId")
                        .OnDelete(DeleteBehavior.Cascade);

                    // FrameRate is an owned Fraction, and its Numerator and Denominator are stored
                    // as columns in the Details table. DetailJobId is the owner's key, so the
                    // owned value exists only together with its Detail row.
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
                });

            // Both links cascade. Deleting an ExportPreset or a ProjectTemplate deletes the
            // ExportInfos that use it, which in turn is blocked by the Restrict rules on Jobs and
            // WatchInfos if any of them still reference those ExportInfos.
            modelBuilder.Entity("XREService.Models.ExportInfo", b =>
                {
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
                    // Restrict: an ExportInfo cannot be deleted while any Job still references it.
                    // Many jobs may share one ExportInfo.
                    b.HasOne("XREService.Models.ExportInfo", "ExportInfo")
                        .WithMany()
                        .HasForeignKey("ExportInfoId")
                        .OnDelete(DeleteBehavior.Restrict);

                    // Cascade from Source: deleting a source location deletes its jobs. That in
                    // turn removes each job's Detail, Logs and Destinations through their own
                    // cascades.
                    b.HasOne("XREService.Models.Source", "Source")
                        .WithMany()
                        .HasForeignKey("SourceLocationId")
                        .OnDelete(DeleteBehavior.Cascade);

                    // Progress is another owned Fraction, stored as columns in the Jobs table and
                    // keyed by JobId.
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
                });

            // A job has many logs, and each log is deleted together with its job.
            modelBuilder.Entity("XREService.Models.Log", b =>
                {
                    b.HasOne("XREService.Models.Job")
                        .WithMany("Logs")
                        .HasForeignKey("JobId")
                        .OnDelete(DeleteBehavior.Cascade);
                });

            // Deleting either a Change or a Subscription removes the join rows that reference it.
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

            // These are the relationships behind the cascades in Up. The WithMany on UnhandledFile
            // names its collection UnhandledFileJobs, while the WatchInfo side has no collection
            // navigation.
            modelBuilder.Entity("XREService.Models.UnhandledJob", b =>
                {
                    b.HasOne("XREService.Models.UnhandledFile")
                        .WithMany("UnhandledFileJobs")
                        .HasForeignKey("UnhandledFileId")
                        .OnDelete(DeleteBehavior.Cascade);

                    b.HasOne("XREService.Models.WatchInfo")
                        .WithMany()
                        .HasForeignKey("WatchInfoId")
                        .OnDelete(DeleteBehavior.Cascade);
                });

            // This is the one-to-one link behind the shared UnhandledJobId key. The job side
            // exposes a single UnhandledJobDetail navigation.
            modelBuilder.Entity("XREService.Models.UnhandledJobDetail", b =>
                {
                    b.HasOne("XREService.Models.UnhandledJob")
                        .WithOne("UnhandledJobDetail")
                        .HasForeignKey("XREService.Models.UnhandledJobDetail", "UnhandledJobId")
                        .OnDelete(DeleteBehavior.Cascade);
                });

            // The ExportInfo link is one-to-one with Restrict, so the ExportInfo cannot be deleted
            // while a WatchInfo holds it. That matches the unique index on ExportInfoId.
            modelBuilder.Entity("XREService.Models.WatchInfo", b =>
                {
                    b.HasOne("XREService.Models.ExportInfo", "ExportInfo")
                        .WithOne()
                        .HasForeignKey("XREService.Models.WatchInfo", "ExportInfoId")
                        .OnDelete(DeleteBehavior.Restrict);

                    // The OutputFolder and WatchFolder links are optional many-to-one references
                    // to Location subtypes, declared without an explicit delete behaviour.
                    b.HasOne("XREService.Models.Destination", "OutputFolder")
                        .WithMany()
                        .HasForeignKey("OutputFolderLocationId");

                    b.HasOne("XREService.Models.Source", "WatchFolder")
                        .WithMany()
                        .HasForeignKey("WatchFolderLocationId");
                });

            // WatchSetting is deleted along with its Config.
            modelBuilder.Entity("XREService.Models.WatchSetting", b =>
                {
                    b.HasOne("XREService.Models.Config")
                        .WithOne("WatchSetting")
                        .HasForeignKey("XREService.Models.WatchSetting", "ConfigId")
                        .OnDelete(DeleteBehavior.Cascade);
                });

            // A job has many destination locations, and deleting the job deletes them from
            // Locations.
            modelBuilder.Entity("XREService.Models.Destination", b =>
                {
                    b.HasOne("XREService.Models.Job")
                        .WithMany("Destinations")
                        .HasForeignKey("JobId")
                        .OnDelete(DeleteBehavior.Cascade);
                });
#pragma warning restore 612, 618
        }
    }
}
