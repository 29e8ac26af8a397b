using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Threading.Tasks;
using Atlas.Service.Utility.Expressions;
using Atlas.Service.Utility.Filters;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.JsonPatch;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using XREService.Filter;
using XREService.Models;
using XREService.Services;
using XREService.Watch;
using XRESErvice.Security;

namespace XREService.Controllers
{
    [Route("xre/v1/jobs")]
    [ApiController]
    [Produces("application/json")]
    [Consumes("application/json")]
    public class JobsController : ControllerBase
    {
        private readonly XREServiceContext _context;
        private readonly ILogger _logger;
        private readonly IXREWatchProvider _xreWatchProvider;
        private readonly ISystemIOOperation _sysioop;

        public JobsController(XREServiceContext context, ILogger<JobsController> logger, ISystemIOOperation sysioop = null, IXREWatchProvider xreWatchProvider = null)
        {
            _context = context;
            _logger = logger;
            _xreWatchProvider = xreWatchProvider;

            ISystemIOOperation baseop = sysioop ?? new SystemIOOperationBody();
            _sysioop = new SystemIOOperationLogger(baseop, _logger);
        }

        // GET: xre/v1/jobs
        /// <summary>
        /// Gets the list of jobs.
        /// </summary>
        /// <remarks>
        /// The data returned can be filtered, sorted and paged.
        /// </remarks>
        [HttpGet]
        [ProducesResponseType(200, Type = typeof(IEnumerable<Job>))]
        [ProducesResponseType(400)]
        public async Task<ActionResult<IEnumerable<Job>>> GetJobs([FromQuery] string filter, [FromQuery] string orderBy, [FromQuery] int? startAt, [FromQuery] int? maxResults)
        {
            int first = startAt ?? 0;
            int last = maxResults ?? 50;
            var predicate = FilterParser.ParseFilter<Job>(filter) ?? PredicateBuilder.True<Job>();
            bool isDesc = false;
            if (string.IsNullOrEmpty(orderBy))
            {
                orderBy = nameof(Job.CreationTimeUtc);
            }
            var keySelector = OrderByParser.Parse<Job>(orderBy, ref isDesc);
            var query =
                _context.Jobs
                .Include(x => x.Source).ThenInclude(x => x.Credential)
                .Include(x => x.Destinations).ThenInclude(x => x.Credential)
                .Include(x => x.Detail).ThenInclude(x => x.ClosedCaptionFile).ThenInclude(x => x.Credential)
                .Include(x => x.ExportInfo)
                .Include(x => x.Logs)
                .Where(predicate)
                .OrderByWithDirection(keySelector, isDesc)
                .Skip(first)
                .Take(last)
                ;
            _logger.LogDebug("{method}: query={expression}",
                nameof(GetJobs), query.Expression.ToString());
            var jobs = await query.ToListAsync();
            return jobs;
        }

        // GET: xre/v1/jobs/count
        /// <summary>
        /// Gets the count of jobs.
        /// </summary>
        /// <remarks>
        /// This API may be used in conjunction with the list API
        /// to get the total count of jobs for paging.
        /// </remarks>
        [HttpGet("count")]
        [ProducesResponseType(200, Type = typeof(int))]
        [ProducesResponseType(400)]
        public Task<int> GetJobsCount([FromQuery] string filter)
        {
            var predicate = FilterParser.ParseFilter<Job>(filter) ?? PredicateBuilder.True<Job>();
            var query =
                _context.Jobs
                .Select(x => x)
                .Where(predicate);
            _logger.LogDebug("{method}: query={expression}",
                nameof(GetJobsCount), query.Expression);
            return query.CountAsync();
        }

        #region GetJob
        // GET: xre/v1/jobs/{id}
        /// <summary>
        /// Gets a job for the specified Job ID.
        /// </summary>
        /// <param name="id">The Job ID</param>
        /// <remarks>
        /// This API can be used to get details of a job.
        /// </remarks>
        [HttpGet("{id}")]
        [ProducesResponseType(200, Type = typeof(Job))]
        [ProducesResponseType(400)]
        [ProducesResponseType(404)]
        public async Task<ActionResult<Job>> GetJob(Guid id)
        {
            if (!ModelState.IsValid)
            {
                return BadRequest(ModelState);
            }

            var job =  await _context.Jobs
                .Include(x => x.Source).ThenInclude(x => x.Credential)
                .Include(x => x.Destinations).ThenInclude(x => x.Credential)
                .Include(x => x.Detail).ThenInclude(x => x.ClosedCaptionFile).ThenInclude(x => x.Credential)
                .Include(x => x.ExportInfo)
                .Include(x => x.Logs)
                .Where(x => x.JobId == id)
                .SingleOrDefaultAsync()
                ;
            if (job == null)
            {
                return NotFound();
            }
            return Ok(job);
        }
        #endregion

        #region PUT (update)
        // PUT: xre/v1/jobs/{id}
        /// <summary>
        /// Modifies the job details for the specified Job ID.
        /// </summary>
        /// <param name="id">The Job ID</param>
        /// <param name="job">The encode job</param>
        [HttpPut("{id}")]
        [ProducesResponseType(204)]
        [ProducesResponseType(400)]
        [ProducesResponseType(404)]
        public async Task<IActionResult> PutJob(Guid id, [FromBody][Required]Job job)
        {
            if (!ModelState.IsValid)
            {
                return BadRequest(ModelState);
            }

            if (id != job.JobId)
            {
                return BadRequest();
            }

            _context.Entry(job).State = EntityState.Modified;
            try
            {
                await _context.SaveChangesAsync();
            }
            catch (DbUpdateException)
            {
                if (!await JobExistsAsync(id))
                {
                    return NotFound();
                }
                else
                {
                    throw;
                }
            }

            return NoContent();
        }
        #endregion

        #region POST (create)
        // POST: xre/v1/jobs
        /// <summary>
        /// Creates a new job.
        /// </summary>
        /// <param name="job">An object containing the job informaton.</param>
        /// <remarks>
        /// Users can use this API to create a job required for the strategy module.
        /// </remarks>
        [HttpPost]
        [ProducesResponseType(201, Type = typeof(Job))]
        [ProducesResponseType(400)]
        [ProducesResponseType(405)]
        public async Task<ActionResult<Job>> PostJob([FromBody][Required]Job job)
        {
            if (!ModelState.IsValid)
            {
                return BadRequest(ModelState);
            }

            if (job.ExportInfo != null)
            {
                if (_xreWatchProvider == null || !await _xreWatchProvider.PingAsync())
                {
                    return StatusCode(StatusCodes.Status405MethodNotAllowed);
                }
                var preset = await _context.ExportPresets.FindAsync(job.ExportInfo.ExportPresetId);
                if (preset != null)
                {
                    if (job.Detail == null)
                    {
                        job.Detail = new Detail();
                    }
                    job.Detail.ExporterName = preset.ExportPresetVisibleName;
                }
            }

            _context.Jobs.Add(job);
            await _context.SaveChangesAsync();
            return CreatedAtAction(nameof(GetJob), new { id = job.JobId }, job);
        }
        #endregion

        #region DELETE
        // DELETE: xre/v1/jobs/{id}
        /// <summary>
        /// Deletes a job.
        /// </summary>
        /// <param name="id">The Job ID</param>
        /// <remarks>
        /// Users can use this API to delete a job that is no longer required.
        /// </remarks>
        [HttpDelete("{id}")]
        [ProducesResponseType(200)]
        [ProducesResponseType(400)]
        [ProducesResponseType(404)]
        public async Task<IActionResult> DeleteJob(Guid id)
        {
            if (!ModelState.IsValid)
            {
                return BadRequest(ModelState);
            }

            var job = await _context.Jobs.Include(x => x.Source).SingleOrDefaultAsync(m => m.JobId == id);
            if (job == null)
            {
                return NotFound();
            }

            var config = await _context.Config.OrderBy(x => x.ConfigId).SingleOrDefaultAsync();
            if (config == null)
            {
                return NotFound();
            }

            using (var transaction = await _context.Database.BeginTransactionAsync())
            {
                try
                {
                    var file = job.Source.OriginalPath;
                    _context.Jobs.Remove(job);
                    await _context.SaveChangesAsync();

                    // The folder goes only once the job's removal is saved.
                    if (FileDeleter.CheckChildFolder(config.ProjectFolderPath, file))
                    {
                        FileDeleter.DeleteParentFolderOfFile(_sysioop, file);
                    }

                    transaction.Commit();
                }
                catch (Exception)
                {
                    throw;
                }
            }
            return Ok();
        }
        #endregion

        #region PATCH (update partially)
        // PATCH: xre/v1/jobs/{id}
        /// <summary>
        /// Modifies entire or partial content of the specified job.
        /// </summary>
        /// <param name="id">The Job ID</param>
        /// <param name="patch">The JSON patch document</param>
        /// <remarks>
        /// Example:
        /// PATCH /xre/v1/jobs/8d5ad4bc-d9e5-434d-93c9-b8d6f946b1b3
        /// Content-Type: application/json-patch+json
        ///
        /// [
        ///   {
        ///     "op": "replace",
        ///     "path": "/State",
        ///     "value": "Cancelling"
        ///   }
        /// ]
        /// </remarks>
        [HttpPatch("{id}")]
        [Consumes("application/json-patch+json", "application/json")]
        [ProducesResponseType(204)]
        [ProducesResponseType(400)]
        [ProducesResponseType(404)]
        public async Task<IActionResult> PatchJob(Guid id, [FromBody][Required]JsonPatchDocument<Job> patch)
        {
            if (!ModelState.IsValid)
            {
                return BadRequest(ModelState);
            }

            var job = await _context.Jobs
                .Include(x => x.Source).ThenInclude(x => x.Credential)
                .Include(x => x.Destinations).ThenInclude(x => x.Credential)
                .Include(x => x.Detail).ThenInclude(x => x.ClosedCaptionFile).ThenInclude(x => x.Credential)
                .Include(x => x.ExportInfo)
                .Include(x => x.Logs)
                .Where(m => m.JobId == id)
                .SingleOrDefaultAsync();

            if (job == null)
            {
                return NotFound();
            }

            try
            {
                patch.ApplyTo(job, ModelState);
                if (!ModelState.IsValid)
                {
                    return BadRequest(ModelState);
                }
                await _context.SaveChangesAsync();
            }
            catch
            {
                throw;
            }

            return NoContent();
        }
        #endregion

        #region submit/cancel job
        // POST: xre/v1/jobs/request
        /// <summary>
        /// (Internal) Requests the next set of jobs to be processed.
        /// </summary>
        /// <param name="engine">The host name of the XRE engine service</param>
        /// <param name="filter">
        /// The query filter in OData-like query language (except that the search
        /// can span over multiple properties of the same type). If not set, all
        /// jobs are searchable. Following shows example examples:
        /// * All attributes (context free search)
        /// filter=value
        /// * Single attribute (column-specific search)
        /// filter=attribute eq value
        /// * Multiple values with OR logic
        /// filter=attribute0 eq value0 or attribute1 eq value1
        /// * Multiple values with AND logic
        /// filter=attribute0 eq value0 and attribute1 eq value1
        /// * Sub-attribute search
        /// filter=attribute/subattribute eq 'value'
        /// Following is a list of attributes available for the queries:
        /// * Attributes: preset, description, project_name, flag, max_bitrate
        /// * Additional attributes: name, frame_rate, target_file, source_file
        /// </param>
        /// <param name="maxCount">
        /// The maximum number of jobs to request. If not provided, the maximum
        /// number is 1, if there is a job that has not been processed, otherwise
        /// no job is requested.
        /// </param>
        [HttpPost("request")]
        [ProducesResponseType(200, Type = typeof(List<Job>))]
        [ProducesResponseType(204)]
        [ProducesResponseType(400)]
        [ApiExplorerSettings(GroupName = "v1internal")]
        public async Task<ActionResult<List<Job>>> RequestJobs([FromBody][Required]string engine, [FromQuery]string filter, [FromQuery]int? maxCount)
        {
            if (!ModelState.IsValid)
            {
                return BadRequest(ModelState);
            }

            int limit = maxCount ?? 1;

            var predicate = FilterParser.ParseFilter<Job>(filter) ?? PredicateBuilder.True<Job>();

            var query =
                _context.Jobs
                .Include(x => x.Source).ThenInclude(s => s.Credential)
                .Include(x => x.Destinations).ThenInclude(d => d.Credential)
                .Include(x => x.Detail).ThenInclude(x => x.ClosedCaptionFile).ThenInclude(x => x.Credential)
                .Include(x => x.ExportInfo)
                .Include(x => x.Logs)
                .Select(x => x)
                .Where(predicate)
                .Where(x => x.State == State.Waiting)
                .OrderByDescending(x => x.Priority)
                .ThenBy(x => x.CreationTimeUtc)
                .Take(limit)
                ;

            _logger.LogDebug("{method}: query={expression}",
                nameof(RequestJobs), query.Expression);

            using (var transaction = await _context.Database.BeginTransactionAsync())
            {
                try
                {

                    var jobs = await query.ToListAsync();

                    if (jobs.Count == 0)
                    {
                        return NoContent();
                    }

                    foreach (var job in jobs)
                    {
                        job.State = State.Loading;
                        job.ProcessBy = engine;
                    }
                    await _context.SaveChangesAsync();

                    transaction.Commit();

                    return Ok(jobs);
                }
                catch
                {
                    throw;
                }
            }
        }

        // POST: xre/v1/jobs/{id}/cancel
        /// <summary>
        /// Requests to cancel a job.
        /// </summary>
        /// <param name="id">The Job ID</param>
        /// <remarks>
        /// Users can use this to request to cancel a job.
        /// </remarks>
        [HttpPost("{id}/cancel")]
        [ProducesResponseType(200)]
        [ProducesResponseType(400)]
        [ProducesResponseType(404)]
        public async Task<ActionResult> CancelJob(Guid id)
        {
            if (!ModelState.IsValid)
            {
                return BadRequest(ModelState);
            }

            var job = await _context.Jobs.SingleOrDefaultAsync(m => m.JobId == id);
            if (job == null)
            {
                return NotFound();
            }
            switch (job.State)
            {
                case State.Waiting:
                case State.Loading:
                case State.InProgress:
                case State.Cancelling:
                case State.Error:
                    break;
                default:
                    return BadRequest();
            }
            job.State = State.Cancelling;
            await _context.SaveChangesAsync();

            return Ok();
        }
        #endregion

        #region NotifyJob
        // POST: xre/v1/jobs/{id}/notify
        /// <summary>
        /// (Internal) Notifies that the processing of the job is still in progress.
        /// </summary>
        /// <param name="id">The Job ID</param>
        /// <remarks>
        /// Users must call this API periodically while the processing of the job is still in progress.
        /// Otherwise, the system considers the job abandoned and the job will become failed.
        /// </remarks>
        [HttpPost("{id}/notify")]
        [ProducesResponseType(200, Type = typeof(NotifyResponse))]
        [ProducesResponseType(400)]
        [ProducesResponseType(404)]
        [ApiExplorerSettings(GroupName = "v1internal")]
        public async Task<ActionResult<NotifyResponse>> NotifyJob(Guid id)
        {
            if (!ModelState.IsValid)
            {
                return BadRequest(ModelState);
            }

            var job = await _context.Jobs.SingleOrDefaultAsync(m => m.JobId == id);
            if (job == null)
            {
                return NotFound();
            }
            job.LastUpdateTimeUtc = DateTime.UtcNow;
            await _context.SaveChangesAsync();

            var retval = new NotifyResponse() { LastUpdateTimeUtc = job.LastUpdateTimeUtc.Value };
            return Ok(retval);
        }

        [ApiExplorerSettings(GroupName = "v1internal")]
        public class NotifyResponse
        {
            public DateTime LastUpdateTimeUtc { get; set; }
        }
        #endregion

        private Task<bool> JobExistsAsync(Guid id)
        {
            return _context.Jobs.AnyAsync(e => e.JobId == id);
        }

        static T DecryptLocation<T>(T loc) where T : Location
        {
            if (loc.Credential != null)
            {
                loc.Credential.UserName = SecurityUtil.Decrypt(loc.Credential.UserName);
                if (loc.Credential.Password != null)
                {
                    loc.Credential.Password = SecurityUtil.Decrypt(loc.Credential.Password);
                }
            }
            return loc;
        }
    }
}
