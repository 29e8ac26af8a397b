using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using Microsoft.Data.Sqlite;
using Microsoft.EntityFrameworkCore;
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
                host.WaitForLog("LicenseException: cannot create IXREWatch");
                host.WaitForLog("XREWatchService is starting.");
                using (var context = host.NewContext())
                {
                    Assert.False(context.Context.Database.HasPendingModelChanges());
                    Assert.Equal(new[] { DetectionRule.AddedFile, DetectionRule.ModifiedFile }, context.Context.WatchSetting.Single().DetectionRules);
                }
            }
        }

        /// <summary>
        /// Column types and delete actions are set aside: the raw SQL of two migrations writes Guid
        /// columns as BLOB and one foreign key with ON DELETE CASCADE, and the old InitialCreate
        /// writes RESTRICT where this EF Core writes NO ACTION.
        /// </summary>
        [Fact]
        public void MigrationsGiveTheSchemaOfTheModel()
        {
            var migrated = Path.Combine(Path.GetTempPath(), $"xre-migrated-{Guid.NewGuid():N}.db");
            var created = Path.Combine(Path.GetTempPath(), $"xre-created-{Guid.NewGuid():N}.db");
            try
            {
                using (var context = NewContext(migrated))
                {
                    DbInitializer.Initialize(context);
                    DbInitializer.Initialize(context);
                }
                using (var context = NewContext(created))
                {
                    context.Database.EnsureCreated();
                }

                Assert.Equal(Schema(created), Schema(migrated));
            }
            finally
            {
                SqliteConnection.ClearAllPools();
                foreach (var file in new[] { migrated, created }.SelectMany(x => new[] { x, x + "-wal", x + "-shm" }))
                {
                    File.Delete(file);
                }
            }
        }

        private static XREServiceContext NewContext(string file)
        {
            var options = new DbContextOptionsBuilder<XREServiceContext>().UseSqlite($"Data Source={file}").Options;
            return new XREServiceContext(options, null, NullLogger<XREServiceContext>.Instance);
        }

        private static List<string> Schema(string file)
        {
            var schema = new List<string>();
            using (var connection = new SqliteConnection($"Data Source={file}"))
            {
                connection.Open();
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
            schema.Sort(StringComparer.Ordinal);
            return schema;
        }
    }
}
