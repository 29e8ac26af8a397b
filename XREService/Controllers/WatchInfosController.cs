/*
 * Serves the watch-info configuration REST endpoints under xre/v1/config/watchinfos. Get, post,
 * delete and patch go straight to a generic Repository built in the constructor. PUT is handled
 * here: it loads the stored watch info with its export info, folders and credentials, copies the
 * body's values onto that tracked graph and saves. The controller also implements IRepositoryBase,
 * supplying the key selector and the eager-loading query.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.JsonPatch;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using XREService.Models;

namespace XREService.Controllers
{
	[Area("config")]
	[Route("xre/v1/config/watchinfos")]
	[ApiController]
	[Produces("application/json")]
	[Consumes("application/json")]
	public class WatchInfosController : ControllerBase, IRepositoryBase<WatchInfo, Guid>
    {
		private readonly XREServiceContext _context;
		private readonly ILogger _logger;
		private readonly IRepository<WatchInfo, Guid> _repository;

        public WatchInfosController(XREServiceContext context, ILogger<WatchInfosController> logger)
		{
			_context = context;
			_logger = logger;
			// Passes the context and this controller, both as the IRepositoryBase type argument
			// and as the instance, so the repository is given the key selector and Load query
			// defined below.
			_repository = new Repository<XREServiceContext, WatchInfosController, WatchInfo, Guid>(context, this);
		}

        // GET: xre/v1/config/watchinfos
        [HttpGet]
        [ProducesResponseType(typeof(IEnumerable<WatchInfo>), 200)]
		[ProducesResponseType(400)]
		public Task<ActionResult<IEnumerable<WatchInfo>>> GetWatchInfos()
		{
            return _repository.GetAllAsync();
		}

		// GET: xre/v1/config/watchinfos/5
		[HttpGet("{id}")]
		[ProducesResponseType(typeof(WatchInfo), 200)]
		[ProducesResponseType(400)]
		[ProducesResponseType(404)]
		public Task<ActionResult<WatchInfo>> GetWatchInfo([FromRoute] Guid id)
		{
            return _repository.GetAsync(id);
		}

		// PUT: xre/v1/config/watchinfos/5
		[HttpPut("{id}")]
		[ProducesResponseType(204)]
		[ProducesResponseType(400)]
		[ProducesResponseType(404)]
		public async Task<IActionResult> PutWatchInfo([FromRoute] Guid id, [FromBody][Required] WatchInfo newWatchInfo)
		{
            // Returns 400 with the binding and validation errors when the body failed its data
            // annotations.
            if (!ModelState.IsValid)
                return BadRequest(ModelState);

			// The route id and the body's WatchInfoId must match; a mismatch gives 400 before any
			// database query runs.
			if (id != newWatchInfo.WatchInfoId)
                return BadRequest();

			// Loads the related rows so the null checks below see what is stored, and so the
			// context tracks them and the assignments become updates of those rows.
			var watchInfo = await _context.WatchInfos
				.Include(x => x.ExportInfo)
				.Include(x => x.WatchFolder).ThenInclude(x => x.Credential)
				.Include(x => x.OutputFolder).ThenInclude(x => x.Credential)
				.SingleOrDefaultAsync(m => m.WatchInfoId == id);

			if (watchInfo == null)
                return NotFound();

            // Only these scalar fields are copied; the id and any field not listed here keep their
            // stored values.
            watchInfo.WatchInfoName = newWatchInfo.WatchInfoName;
			watchInfo.Enabled = newWatchInfo.Enabled;
			watchInfo.WatchSubFolders = newWatchInfo.WatchSubFolders;
			watchInfo.DuplicateHierarchy = newWatchInfo.DuplicateHierarchy;
			watchInfo.OnlyGrowing = newWatchInfo.OnlyGrowing;

			// A body without ExportInfo leaves the stored export settings unchanged.
			if (newWatchInfo.ExportInfo != null)
			{
				watchInfo.ExportInfo.ExportPresetId = newWatchInfo.ExportInfo.ExportPresetId;
				watchInfo.ExportInfo.ProjectTemplateId = newWatchInfo.ExportInfo.ProjectTemplateId;
				watchInfo.ExportInfo.ExportTo16bit2ch = newWatchInfo.ExportInfo.ExportTo16bit2ch;
				watchInfo.ExportInfo.DisplayTimecode = newWatchInfo.ExportInfo.DisplayTimecode;
				watchInfo.ExportInfo.ExportBetweenInOut = newWatchInfo.ExportInfo.ExportBetweenInOut;
				watchInfo.ExportInfo.RestripeTimeCode = newWatchInfo.ExportInfo.RestripeTimeCode;
				watchInfo.ExportInfo.StartTimeCode = newWatchInfo.ExportInfo.StartTimeCode;
			}

			if (newWatchInfo.WatchFolder != null)
			{
				// When no watch folder is stored, a new Source is attached, which the context adds
				// on save; an existing one is updated in place.
				if (watchInfo.WatchFolder == null)
					watchInfo.WatchFolder = new Source();

				watchInfo.WatchFolder.OriginalPath = newWatchInfo.WatchFolder.OriginalPath;
				watchInfo.WatchFolder.DisplayPath = newWatchInfo.WatchFolder.DisplayPath;
				// A null credential in the body keeps the stored credential as it is.
				if (newWatchInfo.WatchFolder.Credential != null)
				{
					if (watchInfo.WatchFolder.Credential == null)
						watchInfo.WatchFolder.Credential = new Credential();

					watchInfo.WatchFolder.Credential.UserName = newWatchInfo.WatchFolder.Credential.UserName;
					watchInfo.WatchFolder.Credential.Password = newWatchInfo.WatchFolder.Credential.Password;
				}
			}

			// Follows the same pattern as the watch folder, with Destination as the folder type.
			if (newWatchInfo.OutputFolder != null)
			{
				if (watchInfo.OutputFolder == null)
					watchInfo.OutputFolder = new Destination();

				watchInfo.OutputFolder.OriginalPath = newWatchInfo.OutputFolder.OriginalPath;
				watchInfo.OutputFolder.DisplayPath = newWatchInfo.OutputFolder.DisplayPath;
				if (newWatchInfo.OutputFolder.Credential != null)
				{
					if (watchInfo.OutputFolder.Credential == null)
						watchInfo.OutputFolder.Credential = new Credential();

					watchInfo.OutputFolder.Credential.UserName = newWatchInfo.OutputFolder.Credential.UserName;
					watchInfo.OutputFolder.Credential.Password = newWatchInfo.OutputFolder.Credential.Password;
				}
			}

			try
			{
				await _context.SaveChangesAsync();
			}
			catch (DbUpdateException ex)
			{
				// After a failed save the row is looked up again: if it no longer exists the
				// result is 404, otherwise 400 carrying the error message.
				if (!await _repository.EntryExistsAsync(id))
					return NotFound();

				// The inner exception's message when there is one, else the exception's own.
				ModelState.AddModelError("PutWatchInfo", (ex.InnerException ?? ex).Message);
				return BadRequest(ModelState);
			}

			// Success returns 204 with no body.
			return NoContent();
        }

        // POST: xre/v1/config/watchinfos
        [HttpPost]
        [ProducesResponseType(typeof(WatchInfo), 201)]
		[ProducesResponseType(400)]
		public Task<ActionResult<WatchInfo>> PostWatchInfo([FromBody][Required] WatchInfo watchInfo)
		{
            return _repository.PostAsync(watchInfo);
		}

		// DELETE: xre/v1/config/watchinfos/5
		[HttpDelete("{id}")]
		[ProducesResponseType(200)]
		[ProducesResponseType(400)]
		[ProducesResponseType(404)]
		public Task<IActionResult> DeleteWatchInfo([FromRoute] Guid id)
		{
            return _repository.DeleteAsync(id);
		}

		// PATCH: xre/v1/config/watchinfos/5
		[HttpPatch("{id}")]
		[Consumes("application/json-patch+json", "application/json")]
		[ProducesResponseType(204)]
		[ProducesResponseType(400)]
		[ProducesResponseType(404)]
        public Task<IActionResult> PatchWatchInfo([FromRoute] Guid id, [FromBody][Required] JsonPatchDocument<WatchInfo> patch)
        {
            return _repository.PatchAsync(id, patch);
        }

        /// <summary>
        /// NonAction stops MVC from treating this public interface method as an endpoint.
        /// </summary>
        [NonAction]
        public Expression<Func<WatchInfo, Guid>> KeyExpression()
        {
            // Selects WatchInfoId, the Guid that the routes take as id.
            return (x) => x.WatchInfoId;
        }

        [NonAction]
        public IQueryable<WatchInfo> Load()
        {
			// Uses the same include graph as PutWatchInfo, so queries built on it carry the export
			// info, both folders and their credentials.
			return _context.WatchInfos
				.Include(x => x.ExportInfo)
				.Include(x => x.WatchFolder).ThenInclude(x => x.Credential)
				.Include(x => x.OutputFolder).ThenInclude(x => x.Credential);
        }
	}
}
