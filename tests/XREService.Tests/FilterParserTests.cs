/*
 * Runs filter strings through FilterParser.ParseFilter and applies the resulting predicate to a
 * Jobs query, so each filter is translated to SQL against a SQLite database held in memory. The
 * constructor opens the connection, builds the schema and stores three jobs; Names returns the
 * sorted names of the jobs that match. xUnit makes a new instance for each test, so every test
 * starts from the same three rows.
 */
using System;
using System.Linq;
using Atlas.Service.Utility.Filters;
using Microsoft.Data.Sqlite;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging.Abstractions;
using Xunit;
using XREService.Models;

namespace XREService.Tests
{
    /// <summary>The filters run in SQL through Entity Framework, on an in-memory SQLite database.</summary>
    public class FilterParserTests : IDisposable
    {
        /// <summary>
        /// An in-memory SQLite database lasts only while a connection to it stays open, so this
        /// connection is held for the whole test and disposed after the context.
        /// </summary>
        private readonly SqliteConnection _connection = new SqliteConnection("Data Source=:memory:");
        private readonly XREServiceContext _context;

        public FilterParserTests()
        {
            _connection.Open();
            _context = new XREServiceContext(new DbContextOptionsBuilder<XREServiceContext>().UseSqlite(_connection).Options, null, NullLogger<XREServiceContext>.Instance);
            _context.Database.EnsureCreated();
            _context.Jobs.AddRange(Jobs);
            _context.SaveChanges();
        }

        public void Dispose()
        {
            _context.Dispose();
            _connection.Dispose();
        }

        private static Job[] Jobs =>
        new[]
        {
            new Job { JobName = "a", State = State.Waiting, Priority = Priority.Low, Comment = "night batch", Source = new Source { OriginalPath = "/in/a.mxf", DisplayPath = "/in/a.mxf" }, CreationTimeUtc = new DateTime(2024, 1, 1, 0, 0, 0, DateTimeKind.Utc) },
            new Job { JobName = "b", State = State.Finished, Priority = Priority.High, RenderedHresult = -1, Source = new Source { OriginalPath = "/in/b.mxf", DisplayPath = "/in/b.mxf" }, Detail = new Detail { ProjectName = "it's" }, CreationTimeUtc = new DateTime(2024, 6, 1, 0, 0, 0, DateTimeKind.Utc) },
            new Job { JobName = "c d", State = State.Error, Priority = Priority.Normal, Source = new Source { OriginalPath = "/out/c.mxf", DisplayPath = "/out/c.mxf" }, CreationTimeUtc = new DateTime(2025, 1, 1, 0, 0, 0, DateTimeKind.Utc) },
        };

        private string[] Names(string filter)
        {
            // Sorting by JobName gives the assertions a fixed order to compare against, whatever
            // order the database returns matching rows in.
            return _context.Jobs.Where(FilterParser.ParseFilter<Job>(filter)).OrderBy(x => x.JobName).Select(x => x.JobName).ToArray();
        }

        [Fact]
        public void AndBindsTighterThanOr()
        {
            // Keywords and property names match regardless of case here (AND, state,
            // source/originalPath). Traced: a matches by name, b is Finished and under /in/, and c
            // d is Error and under /out/.
            Assert.Equal(new[] { "a", "b" }, Names("JobName eq a or state eq Finished AND source/originalPath startswith '/in/'"));
            Assert.Equal(new[] { "b" }, Names("JobName eq c or JobName eq b and State eq Finished"));
        }

        [Fact]
        public void ValuesTakeThePropertysType()
        {
            // A number is compared with the enum's value: the expected rows put Finished and Error
            // at or above 5 and Waiting below it.
            Assert.Equal(new[] { "b", "c d" }, Names("State ge 5"));
            Assert.Equal(new[] { "a", "c d" }, Names("Priority lt High"));
            Assert.Equal(new[] { "b" }, Names("RenderedHresult eq -1"));
            Assert.Equal(new[] { "c d" }, Names("CreationTimeUtc gt 2024-12-31T12:00:00Z"));
            Assert.Equal(new[] { "c d" }, Names("JobName eq 'c d'"));
            // Two single quotes inside a quoted value stand for one, so 'it''s' matches the
            // project name it's; the slash walks into the related Detail.
            Assert.Equal(new[] { "b" }, Names("Detail/ProjectName eq 'it''s'"));
            Assert.Equal(new[] { "c d" }, Names("JobName gt b"));
            Assert.Equal(new[] { "a" }, Names($"JobId eq {Guid.Empty} or Source/OriginalPath endswith a.mxf"));
        }

        [Fact]
        public void ABareValueSearchesTheStringProperties()
        {
            // A value with no property or operator is searched for in the string properties: only
            // a's comment, night batch, holds batch.
            Assert.Equal(new[] { "a" }, Names("batch"));
            Assert.Equal(new[] { "c d" }, Names("'c d' and Priority eq Normal"));
            Assert.Null(FilterParser.ParseFilter<Job>("  "));
        }

        [Theory]
        [InlineData("Unknown eq 1")]
        [InlineData("State is Waiting")]
        [InlineData("State eq")]
        [InlineData("State eq Nothing")]
        [InlineData("Priority eq 1x")]
        [InlineData("Priority contains 5")]
        [InlineData("JobName eq 'open")]
        [InlineData("JobName eq a or")]
        public void AFilterThatCannotBeParsedThrowsInvalidOperation(string filter)
        {
            // The cases are an unknown property, an unknown operator, a missing value, an
            // undefined enum name, a number with trailing text, contains on an enum, an unclosed
            // quote and a trailing or.
            Assert.Throws<InvalidOperationException>(() => FilterParser.ParseFilter<Job>(filter));
        }
    }
}
