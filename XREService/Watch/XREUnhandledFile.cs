/*
 * Keeps database records of files in watched folders, and of the jobs made for each file, using an
 * EF Core `XREServiceContext`. Each async `_Internal` method opens its own DI scope, so it gets a
 * fresh context. It finds rows by watch folder path and file name, changes them, saves, and logs
 * and rethrows any failure with the call's arguments. File times cross the interop boundary as a
 * two-part `_FILETIME` and are stored as `DateTime`. The synchronous interface methods at the end
 * block on those tasks, so callers see failures wrapped in `AggregateException`.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using XREService.Models;
using Microsoft.Extensions.DependencyInjection;
using System.Runtime.InteropServices;
using XREWatchLib;
using System.Transactions;

namespace XREService.Watch

{

	public partial class XREUnhandledFile : IWatchFolderUnhandledFiles
	{
		/// <summary>
		/// Root provider; every operation creates a scope from it, so each context lives for one
		/// call only and is never shared between calls.
		/// </summary>
		private readonly IServiceProvider _serviceProvider;
		private readonly ILogger<XREUnhandledFile> _logger;
		private readonly IXREWatchProvider _xreWatchProvider;
		/// <summary>
		/// Created lazily by the two Find methods and then reused for the object's lifetime; only
		/// those methods build info objects with it.
		/// </summary>
		private IXREWatch _xreWatch;

		public XREUnhandledFile(IServiceProvider serviceProvider, ILogger<XREUnhandledFile> logger, IXREWatchProvider xreWatchProvider)
		{
			_serviceProvider = serviceProvider;
			_logger = logger;
			_xreWatchProvider = xreWatchProvider;
		}

		/// <summary>
		/// Splits the 64-bit UTC file time into 32-bit halves; the low cast keeps only the bottom
		/// 32 bits. Example: 0x0000000500000007 gives high 5 and low 7. Times before the file time
		/// epoch make ToFileTimeUtc throw.
		/// </summary>
		private _FILETIME DateTime2FILETIME(DateTime time)
		{
			return new _FILETIME
			{
				dwLowDateTime = (uint)time.ToFileTimeUtc(),
				dwHighDateTime = (uint)(time.ToFileTimeUtc() >> 32)
			};
		}

		/// <summary>
		/// Rebuilds the 64-bit count by shifting the high half up 32 bits and adding the low half;
		/// since the low half is unsigned it adds without sign extension. Example: high 1, low 5
		/// gives 4294967301. The result has DateTimeKind.Utc.
		/// </summary>
		private DateTime FILETIME2DateTime(_FILETIME ftime)
		{
			long raw = ftime.dwHighDateTime;
			raw <<= 32;
			raw += ftime.dwLowDateTime;
			return DateTime.FromFileTimeUtc(raw);
		}
		/// <summary>
		/// Adds a row for a file, but only when a watch setting exists whose folder's OriginalPath
		/// equals watchFolder. Otherwise nothing is stored and no error is raised.
		/// </summary>
		public async Task AddFileInfo_Internal(string watchFolder, CXREUnhandledFileInfo pFileInfo)
		{
			using (_logger.BeginScope("AddFileInfo"))
			using (var scope = _serviceProvider.CreateScope())
			{
				try
				{
					var context = scope.ServiceProvider.GetRequiredService<XREServiceContext>();
					// An existing row with the same folder and name makes the add fail with
					// ArgumentException, so each (folder, name) pair has at most one row through
					// this path.
					var query_result = await context.UnhandledFiles.Where(x => x.WatchFolder == watchFolder).Where(x => x.FileName == pFileInfo.Name).ToListAsync();
					if (query_result.Count() > 0)
						throw new ArgumentException();

					var watchInfos = await context.WatchInfos
						.Include(x => x.WatchFolder)
						.Where(x => x.WatchFolder.OriginalPath == watchFolder)
						.ToListAsync();
					// With no matching watch setting the method falls through to a save with no
					// changes and returns normally.
					if (watchInfos.Count() >= 1)
					{
						var file = new UnhandledFile
						{
							WatchFolder = watchFolder,
							FileName = pFileInfo.Name,
							Size = pFileInfo.size,
							LastUpdateTime = FILETIME2DateTime(pFileInfo.DateTimeModified),
						};
						context.UnhandledFiles.Add(file);
					}
					await context.SaveChangesAsync();
				}
				catch (Exception ex)
				{
					_logger.LogError(ex, $"Failed: AddFileInfo({watchFolder}, {pFileInfo.Name})");
					throw ex;
				}
			}
		}


		/// <summary>
		/// Returns the stored size and time of a file. If no row matches, it throws
		/// ArgumentException, which callers of FindFileInfo receive inside AggregateException.
		/// </summary>
		public async Task<CXREUnhandledFileInfo> FindFileInfo_Internal(string watchedFolder, string file_name)
		{
			using (_logger.BeginScope("FindFileInfo"))
			using (var scope = _serviceProvider.CreateScope())
			{
				try
				{
					// Lazy creation of the watch object; the info instance must come from it
					// rather than be constructed here.
					if (_xreWatch == null)
					{
						_xreWatch = _xreWatchProvider.CreateXREWatch();
					}

					var context = scope.ServiceProvider.GetRequiredService<XREServiceContext>();
					var query_result = await context.UnhandledFiles.Where(x => x.WatchFolder == watchedFolder).Where(x => x.FileName == file_name).ToListAsync();
					if (query_result.Count() <= 0) throw new ArgumentException();
					var file = query_result.First<UnhandledFile>();

					var info = _xreWatch.CreateUnhandledFileInfo();

					info.Name = file.FileName;
					info.size = file.Size;
					info.DateTimeModified = DateTime2FILETIME(file.LastUpdateTime);
					return info;
				}
				catch (Exception ex)
				{
					_logger.LogError(ex, $"Failed: FindFileInfo({watchedFolder}, {file_name})");
					throw ex;
				}

			}

		}

		/// <summary>
		/// Loads the file with its jobs and their details, then picks the job whose WatchInfoId
		/// equals the given setting id. It throws ArgumentException if either the file or that job
		/// is missing.
		/// </summary>
		public async Task<CXREUnhandledFileJobInfo> FindJobInfo_Internal(string watchedFolder, string file_name, Guid WatchFolderSettingId)
		{
			using (_logger.BeginScope("FindJobInfo"))
			using (var scope = _serviceProvider.CreateScope())
			{
				try
				{
					if (_xreWatch == null)
					{
						_xreWatch = _xreWatchProvider.CreateXREWatch();
					}

					var context = scope.ServiceProvider.GetRequiredService<XREServiceContext>();
					var query_result = await context.UnhandledFiles
						.Include(x => x.UnhandledFileJobs)
						.ThenInclude(x => x.UnhandledJobDetail)
						.Where(x => x.WatchFolder == watchedFolder)
						.Where(x => x.FileName == file_name)
						.ToListAsync();
					if (query_result.Count() <= 0) throw new ArgumentException();
					var job = query_result.First<UnhandledFile>().UnhandledFileJobs.FirstOrDefault(x => x.WatchInfoId == WatchFolderSettingId);
					if (job == null) throw new ArgumentException();

					var info = _xreWatch.CreateUnhandledFileJobInfo();
					var watchInfoId = job.WatchInfoId;
					// The setter takes its argument by ref, so the value is first copied into a
					// local.
					info.set_WatchInfoId(ref watchInfoId);
					// Nulls become defaults: a missing CreateResult becomes 0; a missing detail
					// gives Guid.Empty as job id, result 0 and a null message.
					info.CreationResult = job.CreateResult ?? 0;
					info.CreationMessage = job.CreateMessage;
					var jobId = job.UnhandledJobDetail?.JobId ?? Guid.Empty;
					info.set_JobId(ref jobId);
					info.JobResult = job.UnhandledJobDetail?.Result ?? 0;
					info.JobMessage = job.UnhandledJobDetail?.ResultMessage;
					return info;
				}
				catch (Exception ex)
				{
					_logger.LogError(ex, $"Failed: FindJobInfo({watchedFolder}, {file_name}, {WatchFolderSettingId})");
					throw ex;
				}
			}
		}

		/// <summary>
		/// Overwrites size and modified time of an existing row, or adds the file when none exists.
		/// </summary>
		public async Task UpdateFileInfo_Internal(string watchedFolder, CXREUnhandledFileInfo pFileInfo)
		{
			using (_logger.BeginScope("UpdateFileInfo"))
			using (var scope = _serviceProvider.CreateScope())
			{
				try
				{
					var context = scope.ServiceProvider.GetRequiredService<XREServiceContext>();
					var query_result = await context.UnhandledFiles
												.Where(x => x.WatchFolder == watchedFolder)
												.Where(x => x.FileName == pFileInfo.Name)
												.ToListAsync();
					if (query_result.Count() < 1)
					{
						// The add runs through the blocking wrapper in its own scope and context.
						// It is still subject to the watch-setting check, so a file in an unknown
						// folder stays unrecorded without error.
						AddFileInfo(watchedFolder, pFileInfo);
						return;
					}

					var file = query_result.First<UnhandledFile>();
					file.Size = pFileInfo.size;
					file.LastUpdateTime = FILETIME2DateTime(pFileInfo.DateTimeModified);
					await context.SaveChangesAsync();

				}
				catch (Exception ex)
				{
					_logger.LogError(ex, $"Failed: UpdateFileInfo({watchedFolder}, {pFileInfo.Name})");
					throw ex;
				}
			}
		}

		/// <summary>
		/// Deletes the first row matching folder and name. A missing row is logged here and again
		/// by the catch below, then rethrown as ArgumentException.
		/// </summary>
		public async Task RemoveFileInfo_Internal(string watchedFolder, string file_name)
		{
			using (_logger.BeginScope("RemoveFileInfo"))
			using (var scope = _serviceProvider.CreateScope())
			{
				try
				{
					var context = scope.ServiceProvider.GetRequiredService<XREServiceContext>();
					var query_result = await context.UnhandledFiles
												.Where(x => x.WatchFolder == watchedFolder)
												.Where(x => x.FileName == file_name)
												.ToListAsync();
					if (query_result.Count() < 1)
					{
						_logger.LogError($"Not found file {file_name} in {watchedFolder} : RemoveFileInfo");
						throw new ArgumentException();
					}
					context.UnhandledFiles.Remove(query_result.First<UnhandledFile>());
					await context.SaveChangesAsync();
				}
				catch (Exception ex)
				{
					_logger.LogError(ex, $"Failed: RemoveFileInfo({watchedFolder}, {file_name})");
					throw ex;
				}
			}
		}

		/// <summary>
		/// Attaches a new job record to an existing file. A job detail is only created when
		/// CreateResult is 0. If reading JobResult or JobMessage throws, the detail keeps its JobId
		/// and whatever was set before the failure.
		/// </summary>
		public async Task AddJobInfo_Internal(string watchedFolder, string file_name, CXREUnhandledFileJobInfo pJobInfo)
		{
			using (_logger.BeginScope("AddJobInfo"))
			using (var scope = _serviceProvider.CreateScope())
			{
				try
				{
					var context = scope.ServiceProvider.GetRequiredService<XREServiceContext>();
					var query_result = await context.UnhandledFiles
						.Include(x => x.UnhandledFileJobs)
						.ThenInclude(x => x.UnhandledJobDetail)
						.Where(x => x.FileName == file_name)
						.Where(x => x.WatchFolder == watchedFolder)
						.ToListAsync();
					if (query_result.Count() < 1)
					{
						_logger.LogError($"Not found file {file_name} in {watchedFolder} : AddJobInfo");
						throw new ArgumentException();
					}
					var file = query_result.First<UnhandledFile>();

					// No check is made for an existing job with the same WatchInfoId. A second one
					// would make UpdateJobInfo and RemoveJobInfo fail, since both expect a single
					// match.
					var job = new UnhandledJob()
					{
						WatchInfoId = pJobInfo.get_WatchInfoId(),
						CreateResult = pJobInfo.CreationResult,
						CreateMessage = pJobInfo.CreationMessage,
						UnhandledFileId = file.UnhandledFileId,
					};

					if (job.CreateResult == 0)
					{
						job.UnhandledJobDetail = new UnhandledJobDetail();
						job.UnhandledJobDetail.JobId = pJobInfo.get_JobId();
						try
						{
							job.UnhandledJobDetail.Result = pJobInfo.JobResult;
							job.UnhandledJobDetail.ResultMessage = pJobInfo.JobMessage;
						}
						catch (Exception ex)
						{
						}
					}
					file.UnhandledFileJobs.Add(job);
					context.UnhandledFiles.Update(file);
					await context.SaveChangesAsync();
				}
				catch (Exception ex)
				{
					_logger.LogError(ex, $"Failed: AddJobInfo({watchedFolder}, {file_name})");
					throw ex;
				}
			}
		}

		/// <summary>
		/// Replaces the creation result and message of the job for the given WatchInfoId. Single
		/// throws InvalidOperationException on zero or several matches, and the first catch logs
		/// that as not found. Any other InvalidOperationException, for example from saving, gets
		/// the same message.
		/// </summary>
		public async Task UpdateJobInfo_Internal(string watchedFolder, string file_name, CXREUnhandledFileJobInfo pJobInfo)
		{
			using (_logger.BeginScope("UpdateJobInfo"))
			using (var scope = _serviceProvider.CreateScope())
			{
				try
				{
					var context = scope.ServiceProvider.GetRequiredService<XREServiceContext>();
					var query_result = await context.UnhandledFiles
						.Include(x => x.UnhandledFileJobs)
						.ThenInclude(x => x.UnhandledJobDetail)
						.Where(x => x.WatchFolder == watchedFolder)
						.Where(x => x.FileName == file_name)
						.ToListAsync();
					if (query_result.Count() < 1)
					{
						_logger.LogError($"Not found file {file_name} in {watchedFolder} : FindJobInfo");
						throw new ArgumentException();
					}
					var file = query_result.First<UnhandledFile>();
					var job = file.UnhandledFileJobs.Where(x => x.WatchInfoId == pJobInfo.get_WatchInfoId()).Single();


					job.CreateResult = pJobInfo.CreationResult;
					job.CreateMessage = pJobInfo.CreationMessage;
					// The detail is only written when creation succeeded and a job id is given. In
					// any other case an existing detail keeps its old values.
					if (job.CreateResult == 0 && pJobInfo.get_JobId() != Guid.Empty)
					{
						try
						{
							// A job first added with a failed creation has no detail yet.
							var jobDetail = job.UnhandledJobDetail ?? (job.UnhandledJobDetail = new UnhandledJobDetail());
							jobDetail.JobId = pJobInfo.get_JobId();
							jobDetail.Result = pJobInfo.JobResult;
							jobDetail.ResultMessage = pJobInfo.JobMessage;
						}
						catch (Exception ex)
						{
						}
					}
					await context.SaveChangesAsync();

				}
				catch (InvalidOperationException ex)
				{
					_logger.LogError($"Not found job of {file_name} in {watchedFolder} : UpdateJobInfo");
					throw ex;
				}
				catch (Exception ex)
				{
					_logger.LogError(ex, $"Failed: UpdateJobInfo({watchedFolder}, {file_name})");
					throw ex;
				}
			}
		}

		public async Task RemoveJobInfo_Internal(string watchedFolder, string file_name, Guid WatchFolderSettingId)
		{
			using (_logger.BeginScope("UpdateJobInfo"))
			using (var scope = _serviceProvider.CreateScope())
			{
				Guid watchinfoid = WatchFolderSettingId;
				var context = scope.ServiceProvider.GetRequiredService<XREServiceContext>();
				try
				{
					// The job is selected by WatchInfoId among the jobs of this file. SingleAsync
					// throws InvalidOperationException on zero or several matches, and that
					// exception is logged as "not found".
					var job = await context.UnhandledJobs
						.Include(x => x.UnhandledJobDetail)
						 .Where(x => x.WatchInfoId == watchinfoid)
						 .Where(x => context.UnhandledFiles.Any(f => f.UnhandledFileId == x.UnhandledFileId && f.WatchFolder == watchedFolder && f.FileName == file_name))
						 .SingleAsync();
					// Only the job row is marked for deletion; the file row is used in the filter
					// but never loaded.
					context.UnhandledJobs.Remove(job);
					await context.SaveChangesAsync();
				}
				catch (InvalidOperationException ex)
				{
					_logger.LogError($"Not found job of {file_name} in {watchedFolder} : RemoveJobInfo");
					throw ex;
				}
				catch (Exception ex)
				{
					_logger.LogError(ex, $"Failed: FindJobInfo({watchedFolder}, {file_name},{WatchFolderSettingId.ToString()})");
					throw ex;
				}
			}
		}

		/// <summary>
		/// Loads every file row and deletes them all in one save; with an empty table the save has
		/// nothing to do.
		/// </summary>
		public async Task RemoveAllFile_Internal()
		{
			using (_logger.BeginScope("UpdateJobInfo"))
			using (var scope = _serviceProvider.CreateScope())
			{
				var context = scope.ServiceProvider.GetRequiredService<XREServiceContext>();
				try
				{
					context.UnhandledFiles.RemoveRange(await context.UnhandledFiles.ToArrayAsync());
					await context.SaveChangesAsync();
				}
				catch (Exception ex)
				{
					_logger.LogError(ex, $"Failed: RemoveAllFile()");
					throw ex;
				}
			}
		}

		/// <summary>
		/// Blocking wrapper; Wait surfaces any failure as AggregateException.
		/// </summary>
		public void AddFileInfo(string watchFolder, CXREUnhandledFileInfo pFileInfo)
		{
			var task = AddFileInfo_Internal(watchFolder, pFileInfo);
			task.Wait();
		}
		public CXREUnhandledFileInfo FindFileInfo(string watchedFolder, string file_name)
		{
			var task = FindFileInfo_Internal(watchedFolder, file_name);
			return task.Result;
		}
		public void UpdateFileInfo(string watchedFolder, CXREUnhandledFileInfo pFileInfo)
		{
			var task = UpdateFileInfo_Internal(watchedFolder, pFileInfo);
			task.Wait();
		}
		public void RemoveFileInfo(string watchedFolder, string fileName)
		{
			var task = RemoveFileInfo_Internal(watchedFolder, fileName);
			task.Wait();
		}
		public void AddJobInfo(string watchedFolder, string file_name, CXREUnhandledFileJobInfo pJobInfo)
		{
			var task = AddJobInfo_Internal(watchedFolder, file_name, pJobInfo);
			task.Wait();
		}

		/// <summary>
		/// The ref parameter is only read and passed on by value; nothing is written back to the
		/// caller.
		/// </summary>
		public CXREUnhandledFileJobInfo FindJobInfo(string watchedFolder, string file_name, ref Guid WatchFolderSettingId)
		{
			var task = FindJobInfo_Internal(watchedFolder, file_name, WatchFolderSettingId);
			return task.Result;
		}

		public void UpdateJobInfo(string watchedFolder, string file_name, CXREUnhandledFileJobInfo pJobInfo)
		{
			var task = UpdateJobInfo_Internal(watchedFolder, file_name, pJobInfo);
			task.Wait();
		}

		/// <summary>
		/// As in FindJobInfo, the ref id is only read.
		/// </summary>
		public void RemoveJobInfo(string watchedFolder, string file_name, ref Guid WatchFolderSettingId)
		{
			var task = RemoveJobInfo_Internal(watchedFolder, file_name, WatchFolderSettingId);
			task.Wait();
		}

		public void RemoveAllFile()
		{
			var task = RemoveAllFile_Internal();
			task.Wait();
		}

	}
}
