/*
 * Entity Framework context that, on each save, turns pending entity edits into Change rows and
 * links each one to the subscriptions whose filters match it. Before the base save runs, every
 * added, modified or deleted entry is mapped to a resource type. The mapping uses the entity's own
 * name or a static key-path map built once from the root model types, and the entry then yields an
 * add, a remove or one update per changed property. A log row is reported as an update of its
 * job's whole log list, and those jobs get a fresh LastUpdateTimeUtc in the same save.
 * OnModelCreating sets keys, delete rules, seed rows and JSON-stored collections.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Linq;
using System.Linq.Expressions;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.ChangeTracking;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Serialization;
using XREService.Watch;
using PropertyInfo = System.Reflection.PropertyInfo;
using Timer = System.Timers.Timer;

namespace XREService.Models
{
	public class XREServiceContext : DbContext
	{
		private readonly IXREWatchManager _watchManager;
		public ILogger Logger { get; private set; }

		/// <summary>
		/// Also compares (subscription id, change) pairs, so one instance removes duplicates from
		/// both the changes and the subscription links.
		/// </summary>
		private readonly IEqualityComparer<Change> _subscriptionChangeEqualityComparer = new SubscriptionChangeEqualityComparer();

		public XREServiceContext(DbContextOptions<XREServiceContext> options, IXREWatchManager watchManager, ILogger<XREServiceContext> logger)
			: base(options)
		{
			_watchManager = watchManager;
			Logger = logger;
			XREService.Models.ChangeTracker.InstallUpdateState(this);
			if (watchManager != null)
			{
				// Lets the watch manager react to each state transition of the entities this
				// context tracks; without a watch manager nothing is attached.
				ChangeTracker.StateChanged += watchManager.StateChangedHandler;
			}

			// Only the first context fills the shared key-path map; later contexts find it
			// non-empty and return at once.
			MakeDictChangeType();
		}

		public override async Task<int> SaveChangesAsync(bool acceptAllChangesOnSuccess, CancellationToken cancellationToken = new CancellationToken())
		{
			// Runs first so the Change and SubscriptionChange rows it adds, and the refreshed job
			// times, are written by this same base save.
			await BeforeSaveChangesAsync().ConfigureAwait(false);

			return await base.SaveChangesAsync(acceptAllChangesOnSuccess, cancellationToken);
		}

		public override int SaveChanges(bool acceptAllChangesOnSuccess)
		{
			// Blocks on the same pre-save step that the async overload awaits.
			Task.WaitAll(BeforeSaveChangesAsync());

			return base.SaveChanges(acceptAllChangesOnSuccess);
		}

		/// <summary>
		/// Lowercases only the character right after each slash, so "/Detail/FrameRate" becomes
		/// "/detail/frameRate"; a slash at the very end is left as it is.
		/// </summary>
		private string ToCamelCase(string x)
		{
			int len = x.Length;
			char[] chars = x.ToCharArray();
			for (int i = 0; i + 1 < len; ++i)
			{
				if (chars[i] == '/')
				{
					chars[i + 1] = char.ToLower(chars[i + 1]);
				}
			}

			return new string(chars);
		}
		
		/// <summary>
		/// Matches a type name exactly and case-sensitively against the ResourceType member names,
		/// returning null when none matches.
		/// </summary>
		private static ResourceType? EnumParse(string entityName)
		{
			foreach (ResourceType entry in Enum.GetValues(typeof(ResourceType)))
			{
				if (Enum.GetName(typeof(ResourceType), entry) == entityName)
				{
					return entry;
				}
			}

			return null;
		}

		/// <summary>
		/// Builds the Change list for every pending entry, all stamped with one utcNow. updatedJobs
		/// gathers the job ids whose LastUpdateTimeUtc must move.
		/// </summary>
		private async Task BeforeSaveChangesAsync()
		{
			var utcNow = DateTime.UtcNow;
			var changes = new List<Change>();
			var updatedJobs = new List<Guid>();
			
			foreach (var entry in ChangeTracker.Entries().ToList())
			{
				if (entry.State == EntityState.Added || entry.State == EntityState.Modified ||
				    entry.State == EntityState.Deleted)
				{
					var entityName = entry.Metadata.ClrType.Name;
					string propName = "";
					var parsed = EnumParse(entityName);
					List<ResourceType> changeTypes = null;
					// An owned type is reported under its owner, and its key path starts at the
					// owner's navigation to it.
					if (entry.Metadata.FindOwnership() != null)
					{
						// The principal's entity name is the full type name, so the namespace
						// prefix is cut off: an owned Progress on Job gives "Job" and then
						// propName "/Progress".
						entityName = entry.Metadata.FindOwnership().PrincipalEntityType.Name.Substring("XREService.Models."
							.Length);
						parsed = EnumParse(entityName);
						if (parsed.HasValue)
						{
							changeTypes = new List<ResourceType>
							{
								parsed.Value
							};
							propName = $"/{entry.Metadata.FindOwnership().PrincipalToDependent.Name}";
						}
						else
						{
							// If the owner is not itself a resource, the path keeps the owner's
							// segment, as in "/Detail/FrameRate". A miss in the map leaves
							// changeTypes null and falls through below.
							propName = $"/{entityName}/{entry.Metadata.FindOwnership().PrincipalToDependent.Name}";
							_dictChangeType.TryGetValue(propName, out changeTypes);
						}
					}

					// A resource entity maps to itself with an empty propName. Any other entity
					// needs a "/Name" entry in the map, and one without an entry produces no
					// change.
					if (changeTypes == null)
					{
						changeTypes = new List<ResourceType>();
						parsed = EnumParse(entityName);
						if (parsed.HasValue)
						{
							changeTypes.Add(parsed.Value);
						}
						else
						{
							propName = $"/{entityName}";
							if (!_dictChangeType.TryGetValue(propName, out changeTypes))
							{
								continue;
							}
						}
					}

					// Takes the first key property's value when it is a Guid, and Guid.Empty
					// otherwise; an owned entity shares its owner's key, so this is the owner's
					// id.
					var id = entry.Properties.Where(x => x.Metadata.IsKey()).Select(x =>
						x.Metadata.ClrType == typeof(Guid)
							? (Guid) x.CurrentValue
							: Guid.Empty).FirstOrDefault();
					// Rows without a Guid key, other than Config, are skipped, except a "/Log"
					// row, which is reported under its job's id.
					if (id == Guid.Empty && changeTypes[0] != ResourceType.Config)
					{
						if (propName != "/Log")
						{
							continue;
						}

						if (!(entry.Entity is Log log))
						{
							continue;
						}

						id = log.JobId;
					}

					// A path reached from several roots, such as "/ExportInfo", lists its roots in
					// the order of the types list in MakeDictChangeType. This branch reads index 0
					// as Job and index 1 as WatchInfo. The owner is found by database queries, so
					// an export info whose owner is added in the same save finds neither and
					// produces no change.
					ResourceType changeType = changeTypes[0];
					if (changeTypes.Count > 1)
					{
						var watchInfo = await WatchInfos.Where(x => x.ExportInfo.ExportInfoId == id)
							.AsNoTracking().FirstOrDefaultAsync();
						if (watchInfo != null)
						{
							id = watchInfo.WatchInfoId;
							changeType = changeTypes[1];
						}
						else
						{
							var job = await Jobs.Where(x => x.ExportInfo.ExportInfoId == id).AsNoTracking()
								.FirstOrDefaultAsync();
							if (job == null)
							{
								continue;
							}

							id = job.JobId;
							changeType = changeTypes[0];
						}
					}

					// A log edit is sent as the job's whole log list under "/logs": the saved logs
					// in LogId order with this entry's pending add, edit or removal applied.
					if (propName == "/Log")
					{
						if (entry.Entity is Log log)
						{
							var jobLogs = await Logs.Where(x => x.JobId == id)
								.OrderBy(x => x.LogId)
								.AsNoTracking()
								.ToListAsync();

							if (jobLogs != null)
							{
								updatedJobs.Add(id);

								switch (entry.State)
								{
									case EntityState.Modified:
										int modifiedIndex = jobLogs.FindIndex(x => x.LogId == log.LogId);
										jobLogs[modifiedIndex] = log;
										break;
									case EntityState.Added:
										jobLogs.Add(log);
										break;
									case EntityState.Deleted:
										int deletedIndex = jobLogs.FindIndex(x => x.LogId == log.LogId);
										jobLogs.RemoveAt(deletedIndex);
										break;
								}

								var change = new Change
								{
									DataTime = utcNow,
									Id = id,
									Event = ChangeEvent.Update,
									Resource = changeType,
									KeyPath = "/logs",
									Value = JsonConvert.SerializeObject(jobLogs, Formatting.None, _jsonSettings)
								};
								
								changes.Add(change);
								// Skips the general switch, so the log row itself produces no
								// separate add, update or remove change.
								continue;
							}
						}
					}

					switch (entry.State)
					{
						case EntityState.Modified:
							// Keeps only real, non-shadow properties whose value became null or
							// differs under the property's value comparer. The root
							// LastUpdateTimeUtc is dropped because it is moved for each touched
							// job below.
							var properties = entry.Properties
								.Where(x => !x.IsTemporary && !x.Metadata.IsShadowProperty() &&
								            ((x.CurrentValue == null && x.OriginalValue != null) ||
								             (x.CurrentValue != null &&
								              !x.Metadata.GetValueComparer()
									              .Equals(x.CurrentValue, x.OriginalValue))))
								.Select(x => new
								{
									KeyPath = $"{propName}/{x.Metadata.Name}",
									Value = JsonConvert.SerializeObject(x.CurrentValue, Formatting.None, _jsonSettings)
								})
								.Where(x => x.KeyPath != "/LastUpdateTimeUtc");
							
							if (changeType == ResourceType.Job)
							{
								updatedJobs.Add(id);
							}

							// For a job whose Priority changes to Normal, propName is empty,
							// "/Priority" becomes "/priority", and Value is "\"Normal\"" through
							// the string enum converter.
							var items = properties.Select(i => new Change
								{
									DataTime = utcNow,
									Id = id == Guid.Empty ? (Guid?)null : id,
									Event = ChangeEvent.Update,
									Resource = changeType,
									KeyPath = ToCamelCase(i.KeyPath),
									Value = i.Value
								}
							);
							
							changes.AddRange(items);
							break;
						case EntityState.Added:
							// Adds and removes carry only the resource and its id, with no key
							// path or value.
							var addChange = new Change
							{
								DataTime = utcNow,
								Id = id,
								Event = ChangeEvent.Add,
								Resource = changeType
							};
							
							changes.Add(addChange);
							break;
						case EntityState.Deleted:
							var removeChange = new Change
							{
								DataTime = utcNow,
								Id = id,
								Event = ChangeEvent.Remove,
								Resource = changeType
							};
							
							changes.Add(removeChange);
							break;
					}
				}
			}

			if (updatedJobs.Count != 0)
			{
				// Loads the touched jobs with tracking so the new time is written by the base
				// save; these edits produce no Change rows because the entry loop has already
				// ended.
				await Jobs.Where(j => updatedJobs.Any(x => x == j.JobId))
					.ForEachAsync(j => { j.LastUpdateTimeUtc = utcNow; });
			}
			
			if (changes.Count != 0)
			{
				// Changes equal in every field are stored once.
				var newChanges = changes.Distinct(_subscriptionChangeEqualityComparer).ToArray();
				await Changes.AddRangeAsync(newChanges).ConfigureAwait(false);

				// Links each new change to every subscription with a filter that matches it, in
				// the same save.
				var subscriptions = await Subscriptions.Include(x => x.Filters).AsNoTracking().ToListAsync();
				var links = newChanges
					.SelectMany(change => subscriptions
						.Where(subscription => subscription.Filters.Any(filter => IsMatch(filter, change)))
						.Select(subscription => (subscriptionId: subscription.SubscriptionId, change)))
					.Distinct((IEqualityComparer<(Guid subscriptionId, Change change)>)_subscriptionChangeEqualityComparer)
					.Select(x => new SubscriptionChange { SubscriptionId = x.subscriptionId, Change = x.change });
				await SubscriptionChanges.AddRangeAsync(links).ConfigureAwait(false);
			}
		}

		/// <summary>
		/// A filter matches a change when its resource and event are Any or the change's, and it
		/// has no key path patterns or one of them globs the change's key path (none for an add or
		/// a remove).
		/// </summary>
		private static bool IsMatch(SubscriptionFilter filter, Change change)
		{
			// A null key path is globbed as "", so a pattern "*" still matches adds and removes
			// while "/state*" does not.
			return (filter.Resource == ResourceType.Any || filter.Resource == change.Resource)
				&& (filter.Event == ChangeEvent.Any || filter.Event == change.Event)
				&& (filter.KeyPathPatterns == null || filter.KeyPathPatterns.Count == 0
					|| filter.KeyPathPatterns.Any(pattern => (change.KeyPath ?? "").Globbing(pattern)));
		}

		private void MakeDictChangeType()
		{
			// Filled under a lock, so a context made at the same time waits for the whole map
			// instead of filling it twice or reading it half filled.
			lock (_dictChangeType)
			{
				if (!_dictChangeType.IsEmpty)
				{
					return;
				}

				// The order of this list sets the order of each map entry, which the multi-root
				// lookup depends on: Job comes before WatchInfo.
				var types = new List<(ResourceType type, Type t)>
				{
					(ResourceType.Config, typeof(Config)),
					(ResourceType.Job, typeof(Job)),
					(ResourceType.WatchInfo, typeof(WatchInfo)),
					(ResourceType.ExportPreset, typeof(ExportPreset)),
					(ResourceType.ProjectTemplate, typeof(ProjectTemplate)),
				};

				foreach (var tuple in types)
				{
					var list = ListUpKeyPath("", tuple.t).ToList();
					foreach (var p in list)
					{
						_dictChangeType.TryAdd(p, new List<ResourceType>());
						_dictChangeType[p].Add(tuple.type);
					}
				}
			
				// Log rows are reported as part of their job.
				_dictChangeType.TryAdd("/Log", new List<ResourceType>());
				_dictChangeType["/Log"].Add(ResourceType.Job);
			}
		}

		/// <summary>
		/// Walks depth-first, yielding each property whose type is a class in the XREService.Models
		/// namespace and then the paths below it; for Config this gives "/WatchSetting". Strings
		/// pass IsClass and are removed by the namespace check, while collections typed as
		/// interfaces fail IsClass.
		/// </summary>
		private IEnumerable<string> ListUpKeyPath(string path, Type t)
		{
			var type = "XREService.Models.";
			foreach (var p in t.GetProperties())
			{
				if (!p.PropertyType.IsClass || string.Compare(p.PropertyType.FullName, 0, type, 0, type.Length) != 0)
				{
					continue;
				}

				var newPath = $"{path}/{p.Name}";
				yield return newPath;

				foreach (var s in ListUpKeyPath(newPath, p.PropertyType))
				{
					yield return s;
				}
			}
		}

		/// <summary>
		/// Maps a key path to the resource types it belongs to. It is shared by all contexts,
		/// filled by MakeDictChangeType and only read by BeforeSaveChangesAsync.
		/// </summary>
		private static readonly ConcurrentDictionary<string, List<ResourceType>> _dictChangeType =
			new ConcurrentDictionary<string, List<ResourceType>>();

		/// <summary>
		/// The model that Migrations/XREServiceContextModelSnapshot.cs describes.
		/// </summary>
		protected override void OnModelCreating(ModelBuilder modelBuilder)
		{
			modelBuilder.Entity<Change>(b =>
			{
				b.HasKey(x => x.ChangeId);
				b.HasIndex(x => x.DataTime);
				b.HasIndex(x => x.Event);
				b.HasIndex(x => x.Resource);
			});

			modelBuilder.Entity<Config>(b =>
			{
				// WatchSetting uses Config's key as its foreign key, one to one; seed row 1 pairs
				// with the WatchSetting seed below.
				b.HasOne(x => x.WatchSetting).WithOne().HasForeignKey<WatchSetting>(x => x.ConfigId);
				b.HasData(new Config { ConfigId = 1, DaysKeepHistory = 30, ProjectFolderPath = "" });
			});

			modelBuilder.Entity<WatchSetting>(b =>
			{
				b.HasKey(x => x.ConfigId);
				// Stored as one JSON string, and the comparer notices rules added to or removed
				// from the set in place.
				b.Property(x => x.DetectionRules).HasConversion(
					x => JsonConvert.SerializeObject(x), x => JsonConvert.DeserializeObject<HashSet<DetectionRule>>(x),
					JsonArrayComparer<ISet<DetectionRule>, DetectionRule>(x => new HashSet<DetectionRule>(x)));
				b.HasData(new WatchSetting
				{
					ConfigId = 1,
					DetectionRules = new HashSet<DetectionRule> { DetectionRule.AddedFile, DetectionRule.ModifiedFile },
					ExistingFileRule = ExistingFileRule.DoNothing,
					NameRule = NameRule.SourceFileNameAndDateTime,
					PostConversionRule = PostConversionRule.MoveSourceFile,
					SameNameRule = SameNameRule.AddIncrementedNumber
				});
			});

			modelBuilder.Entity<Location>(b =>
			{
				// All location kinds share one table and are told apart by the LocationType
				// column.
				b.HasDiscriminator<string>("LocationType")
					.HasValue<Location>("Location")
					.HasValue<Source>("Source")
					.HasValue<Destination>("Destination")
					.HasValue<ClosedCaptionFile>("ClosedCaptionFile");
				// Each location has at most one credential, keyed by the location's id.
				b.HasOne(x => x.Credential).WithOne().HasForeignKey<Credential>(x => x.LocationId);
			});

			modelBuilder.Entity<Credential>().HasKey(x => x.LocationId);

			modelBuilder.Entity<Detail>(b =>
			{
				b.HasKey(x => x.JobId);
				// FrameRate is stored inside Detail's row and must be present.
				b.OwnsOne(x => x.FrameRate);
				b.Navigation(x => x.FrameRate).IsRequired();
			});

			modelBuilder.Entity<Job>(b =>
			{
				b.Property(x => x.Priority).HasDefaultValue(Priority.Normal);
				b.Property(x => x.State).HasDefaultValue(State.Waiting);
				// Both times start as the add time; BeforeSaveChangesAsync later moves
				// LastUpdateTimeUtc whenever the job or its logs change.
				b.Property(x => x.CreationTimeUtc).ValueGeneratedOnAdd().HasValueGenerator<UtcDateTimeValueGenerator>();
				b.Property(x => x.LastUpdateTimeUtc).ValueGeneratedOnAdd().HasValueGenerator<UtcDateTimeValueGenerator>();
				// Maps the member named _attributes to the AttributesJson column.
				b.Property<string>("_attributes").HasColumnName("AttributesJson");
				b.OwnsOne(x => x.Progress);
				b.Navigation(x => x.Progress).IsRequired();
				b.HasOne(x => x.Detail).WithOne().HasForeignKey<Detail>(x => x.JobId);
				// An export info used by a job can't be deleted while that job exists, while a
				// job's destinations are deleted with it through a JobId column.
				b.HasOne(x => x.ExportInfo).WithMany().OnDelete(DeleteBehavior.Restrict);
				b.HasMany(x => x.Destinations).WithOne().HasForeignKey("JobId").OnDelete(DeleteBehavior.Cascade);
				b.HasIndex(x => x.CreationTimeUtc);
				b.HasIndex(x => x.EndTimeUtc);
				b.HasIndex(x => x.LastUpdateTimeUtc);
				b.HasIndex(x => x.Priority);
				b.HasIndex(x => x.StartTimeUtc);
				b.HasIndex(x => x.State);
			});

			modelBuilder.Entity<Log>(b =>
			{
				b.Property(x => x.Category).HasDefaultValue(LogCategory.Success);
				b.Property(x => x.DateTime).ValueGeneratedOnAdd().HasValueGenerator<UtcDateTimeValueGenerator>();
			});

			modelBuilder.Entity<ExportPreset>(b =>
			{
				// The preset name is unique, and the extension list is stored as JSON with an
				// element-wise comparer.
				b.HasIndex(x => x.ExportPresetName).IsUnique();
				b.Property(x => x.FileExtentions).HasConversion(
					x => JsonConvert.SerializeObject(x), x => JsonConvert.DeserializeObject<List<string>>(x),
					JsonArrayComparer<ICollection<string>, string>(x => x.ToList()));
			});

			modelBuilder.Entity<ProjectTemplate>(b =>
			{
				b.HasIndex(x => x.ProjectTemplateName).IsUnique();
				b.HasMany(x => x.ExportInfos).WithOne().HasForeignKey(x => x.ProjectTemplateId).OnDelete(DeleteBehavior.Cascade);
			});

			modelBuilder.Entity<WatchInfo>(b =>
			{
				b.HasIndex(x => x.WatchInfoName).IsUnique();
				// ExportInfoId is a shadow column on WatchInfo, since the class has no such
				// property, and it blocks deleting an export info still in use.
				b.HasOne(x => x.ExportInfo).WithOne().HasForeignKey<WatchInfo>("ExportInfoId").OnDelete(DeleteBehavior.Restrict);
			});

			// Key path patterns are kept as a JSON array.
			modelBuilder.Entity<SubscriptionFilter>().Property(x => x.KeyPathPatterns).HasConversion(
				x => JsonConvert.SerializeObject(x), x => JsonConvert.DeserializeObject<List<string>>(x),
				JsonArrayComparer<ICollection<string>, string>(x => x.ToList()));

			// One row for each (change, subscription) pair.
			modelBuilder.Entity<SubscriptionChange>().HasKey(x => new { x.ChangeId, x.SubscriptionId });

			modelBuilder.Entity<UnhandledFile>(b =>
			{
				b.Property(x => x.WatchFolder).IsRequired();
				b.Property(x => x.FileName).IsRequired();
				// A file name is recorded once per watch folder.
				b.HasIndex(x => new { x.WatchFolder, x.FileName }).IsUnique();
			});

			modelBuilder.Entity<UnhandledJob>(b =>
			{
				// Links to WatchInfo by WatchInfoId without a navigation, and each unhandled file
				// has at most one unhandled job per watch info.
				b.HasOne<WatchInfo>().WithMany().HasForeignKey(x => x.WatchInfoId);
				b.HasOne(x => x.UnhandledJobDetail).WithOne().HasForeignKey<UnhandledJobDetail>(x => x.UnhandledJobId);
				b.HasIndex(x => new { x.UnhandledFileId, x.WatchInfoId }).IsUnique();
			});

			modelBuilder.Entity<UnhandledJobDetail>().HasKey(x => x.UnhandledJobId);
		}

		/// <summary>
		/// Compares the collections stored as JSON arrays by their elements, so that changes made
		/// in place are saved too.
		/// </summary>
		private static ValueComparer<TCollection> JsonArrayComparer<TCollection, TElement>(Func<IEnumerable<TElement>, TCollection> copy)
			where TCollection : class, IEnumerable<TElement>
		{
			// The hash combines the elements in order, and the snapshot is a fresh copy made
			// through copy, so in-place edits differ from it.
			return new ValueComparer<TCollection>(
				(x, y) => x == null ? y == null : y != null && x.SequenceEqual(y),
				x => x == null ? 0 : x.Aggregate(0, (hash, element) => HashCode.Combine(hash, element)),
				x => x == null ? null : copy(x));
		}

		public DbSet<Job> Jobs { get; set; }
		public DbSet<Detail> Details { get; set; }
		public DbSet<Location> Locations { get; set; }
		public DbSet<Log> Logs { get; set; }
		public DbSet<Config> Config { get; set; }
		public DbSet<WatchSetting> WatchSetting { get; set; }
		public DbSet<WatchInfo> WatchInfos { get; set; }
		public DbSet<ExportInfo> ExportInfos { get; set; }
		public DbSet<ExportPreset> ExportPresets { get; set; }
		public DbSet<ProjectTemplate> ProjectTemplates { get; set; }
		public DbSet<Credential> Credentials { get; set; }
		public DbSet<Subscription> Subscriptions { get; set; }
		public DbSet<SubscriptionFilter> SubscriptionFilters { get; set; }
		public DbSet<Change> Changes { get; set; }
		public DbSet<SubscriptionChange> SubscriptionChanges { get; set; }
		public DbSet<UnhandledFile> UnhandledFiles { get; set; }
		public DbSet<UnhandledJob> UnhandledJobs { get; set; }
		public DbSet<UnhandledJobDetail> UnhandledJobDetails { get; set; }

		/// <summary>
		/// Change values are written with camelCase property names and enums as their names.
		/// </summary>
		private static readonly JsonSerializerSettings
			_jsonSettings = new JsonSerializerSettings
			{
				ContractResolver = new CamelCasePropertyNamesContractResolver(),
				Converters = new List<JsonConverter>
				{
					new StringEnumConverter(),
				}
			};
	}
	
	/// <summary>
	/// Compares changes field by field, ChangeId included; the tuple form also compares the
	/// subscription id, so one instance serves both Distinct calls in BeforeSaveChangesAsync.
	/// </summary>
	internal class SubscriptionChangeEqualityComparer : IEqualityComparer<Change>, IEqualityComparer<(Guid subscriptionId, Change change)>
	{
		public bool Equals(Change x, Change y)
		{
			return x.ChangeId == y.ChangeId && x.DataTime == y.DataTime && x.Event == y.Event && x.Id == y.Id && x.KeyPath == y.KeyPath && x.Resource == y.Resource && x.Value == y.Value;
		}

		public int GetHashCode(Change x)
		{
			return (x.ChangeId, x.DataTime, x.Event, x.Id, x.KeyPath, x.Resource, x.Value).GetHashCode();
		}

		public bool Equals((Guid subscriptionId, Change change) x, (Guid subscriptionId, Change change) y)
		{
			return x.subscriptionId == y.subscriptionId && Equals(x.change, y.change);
		}

		public int GetHashCode((Guid subscriptionId, Change change) obj)
		{
			// Combines the subscription id with the change's own hash, so pairs that are equal
			// under Equals always hash alike.
			return (obj.subscriptionId, GetHashCode(obj.change)).GetHashCode();
		}
	}
}
