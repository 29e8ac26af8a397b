using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using Microsoft.Data.Sqlite;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.Extensions.Logging.Abstractions;
using Xunit;
using XREService.Models;

namespace XREService.Tests
{
    public class StartTests
    {
        [Fact]
        public async Task StartMigratesSeedsAndRunsWithTheDummyWatcher()
        {
            using (var host = new TestHost())
            {
                var (status, config) = await host.SendAsync(HttpMethod.Get, "/xre/v1/config");

                Assert.Equal(HttpStatusCode.OK, status);
                Assert.Equal(30, (int)config["daysKeepHistory"]);
                Assert.Equal((int)NameRule.SourceFileNameAndDateTime, (int)config["watchSetting"]["nameRule"]);
                // Creating the watcher fails its licence check, and the watch service is still
                // expected to start.
                host.WaitForLog("LicenseException: cannot create IXREWatch");
                host.WaitForLog("XREWatchService is starting.");
                using (var context = host.NewContext())
                {
                    // No pending model changes means the latest migration's snapshot matches the
                    // current model.
                    Assert.False(context.Context.Database.HasPendingModelChanges());
                    Assert.Equal(new[] { DetectionRule.AddedFile, DetectionRule.ModifiedFile }, context.Context.WatchSetting.Single().DetectionRules);
                }
            }
        }

        /// <summary>
        /// Column types and delete actions are set aside: the raw SQL of two migrations writes Guid
        /// columns as BLOB and the caption file's foreign key with ON DELETE SET NULL, and the old
        /// InitialCreate writes RESTRICT where this EF Core writes NO ACTION. Deleting a caption
        /// file's location keeps the job detail that named it.
        /// </summary>
        [Fact]
        public void MigrationsGiveTheSchemaOfTheModel()
        {
            // Files rather than :memory:, because each step opens a new context, and every new
            // connection to :memory: gets an empty database.
            var migrated = Path.Combine(Path.GetTempPath(), $"xre-migrated-{Guid.NewGuid():N}.db");
            var created = Path.Combine(Path.GetTempPath(), $"xre-created-{Guid.NewGuid():N}.db");
            try
            {
                using (var context = NewContext(migrated))
                {
                    // Running Initialize twice shows that a second run on an already migrated file
                    // goes through.
                    DbInitializer.Initialize(context);
                    DbInitializer.Initialize(context);
                }
                using (var context = NewContext(created))
                {
                    context.Database.EnsureCreated();
                }

                // Both lists are sorted, so only their contents are compared.
                Assert.Equal(Schema(created), Schema(migrated));

                // Each step uses its own context, so the final read comes from the file and not
                // from tracked entities.
                using (var context = NewContext(migrated))
                {
                    context.Jobs.Add(new Job { JobName = "j", Source = new Source { OriginalPath = "/in/a.mxf", DisplayPath = "a.mxf" }, Detail = new Detail { ClosedCaptionFile = new ClosedCaptionFile { OriginalPath = "/in/a.scc", DisplayPath = "a.scc" } } });
                    context.SaveChanges();
                }
                using (var context = NewContext(migrated))
                {
                    context.Locations.Remove(context.Locations.OfType<ClosedCaptionFile>().Single());
                    context.SaveChanges();
                }
                using (var context = NewContext(migrated))
                {
                    Assert.Null(context.Details.Include(x => x.ClosedCaptionFile).Single().ClosedCaptionFile);
                }
            }
            finally
            {
                // Pooled connections keep the files open, so clearing the pools lets them be
                // deleted. SQLite may leave -wal and -shm files beside each database, and
                // File.Delete ignores a file that does not exist.
                SqliteConnection.ClearAllPools();
                foreach (var file in new[] { migrated, created }.SelectMany(x => new[] { x, x + "-wal", x + "-shm" }))
                {
                    File.Delete(file);
                }
            }
        }

        /// <summary>The model of every migration keeps all kinds of location in the one table, as its SQL does.</summary>
        [Fact]
        public void EveryMigrationsModelKeepsTheLocationKindsInLocations()
        {
            // Only the context's services are needed, so a :memory: database is enough.
            using (var context = NewContext(":memory:"))
            {
                var migrations = context.GetService<IMigrationsAssembly>();
                // Each migration's TargetModel is the model as it stood after that migration. The
                // query collects, across all of them, the tables of every entity type whose base
                // type is Location.
                var tables = migrations.Migrations.Values
                    .Select(type => migrations.CreateMigration(type, context.Database.ProviderName).TargetModel)
                    .SelectMany(model => model.GetEntityTypes().Where(x => x.BaseType?.Name == "XREService.Models.Location"))
                    .Select(x => x.GetTableName())
                    .Distinct();

                Assert.Equal(new[] { "Locations" }, tables);
            }
        }

        private static XREServiceContext NewContext(string file)
        {
            var options = new DbContextOptionsBuilder<XREServiceContext>().UseSqlite($"Data Source={file}").Options;
            return new XREServiceContext(options, null, NullLogger<XREServiceContext>.Instance);
        }

        /// <summary>
        /// Lists each user table's columns with their not-null and key flags, its indexes made by
        /// CREATE INDEX (origin c) and its foreign keys as from -&gt; table.to. Types and delete
        /// actions are left out.
        /// </summary>
        private static List<string> Schema(string file)
        {
            var schema = new List<string>();
            using (var connection = new SqliteConnection($"Data Source={file}"))
            {
                connection.Open();
                // Leaves out EF's own tables such as __EFMigrationsHistory; the underscores are
                // escaped because _ matches any single character in LIKE.
                const string tables = "t.type = 'table' AND t.name NOT LIKE '\\_\\_EF%' ESCAPE '\\'";
                var queries = new[]
                {
                    "SELECT t.name || '.' || c.name || ' notnull=' || c.\"notnull\" || ' pk=' || c.pk FROM sqlite_master t, pragma_table_info(t.name) c WHERE " + tables,
                    "SELECT t.name || ' index(' || (SELECT group_concat(name) FROM pragma_index_info(i.name)) || ') unique=' || i.\"unique\" FROM sqlite_master t, pragma_index_list(t.name) i WHERE i.origin = 'c' AND " + tables,
                    "SELECT t.name || '.' || f.\"from\" || ' -> ' || f.\"table\" || '.' || f.\"to\" FROM sqlite_master t, pragma_foreign_key_list(t.name) f WHERE " + tables,
                };
                foreach (var query in queries)
                {
                    using (var command = new SqliteCommand(query, connection))
                    using (var reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            schema.Add(reader.GetString(0));
                        }
                    }
                }
            }
            // Ordinal sort makes the result independent of the order in which SQLite returns rows.
            schema.Sort(StringComparer.Ordinal);
            return schema;
        }
    }
}
