/*
 * Exposes CRUD and JSON Patch endpoints for ExportPreset records under
 * xre/v1/config/exportpresets. Each action delegates to a generic Repository built in the
 * constructor. The controller itself implements IRepositoryBase and is passed to that Repository
 * along with the context. KeyExpression supplies the Guid key selector, and Load supplies the
 * ExportPresets query. POST fills in default capability masks before handing the entity on.
 */
using Microsoft.AspNetCore.JsonPatch;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.ModelBinding;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using XREService.Models;

namespace XREService.Controllers
{
  [Area("config")]
  [Route("xre/v1/[area]/exportpresets")]
  [ApiController]
  [Produces("application/json")]
  [Consumes("application/json")]
  public class ExportPresetsController : ControllerBase, IRepositoryBase<ExportPreset, Guid>
  {
    private readonly XREServiceContext _context;
    private readonly ILogger _logger;

    public ExportPresetsController(XREServiceContext context, ILogger<ExportPresetsController> logger)
    {
      _context = context;
      _logger = logger;
      // The repository receives this controller, which implements IRepositoryBase, together with
      // the shared context.
      _repository = new Repository<XREServiceContext, ExportPresetsController, ExportPreset, Guid>(context, this);
    }

    #region repo
    private readonly IRepository<ExportPreset, Guid> _repository;
    #endregion repo

    #region list
    [HttpGet]
    [ProducesResponseType(200, Type = typeof(IEnumerable<ExportPreset>))]
    [ProducesResponseType(400)]
    public Task<ActionResult<IEnumerable<ExportPreset>>> GetExportPresets()
    {
      return _repository.GetAllAsync();
    }
    #endregion list

    #region get
    [HttpGet("{id}")]
    [ProducesResponseType(200, Type = typeof(ExportPreset))]
    [ProducesResponseType(400)]
    [ProducesResponseType(404)]
    public Task<ActionResult<ExportPreset>> GetExportPreset([FromRoute] Guid id)
    {
      return _repository.GetAsync(id);
    }
    #endregion get

    #region put
    [HttpPut("{id}")]
    [ProducesResponseType(204)]
    [ProducesResponseType(400)]
    [ProducesResponseType(404)]
    public Task<IActionResult> PutExportPreset([FromRoute] Guid id, [FromBody, Required] ExportPreset newExportPreset)
    {
      return _repository.PutAsync(id, newExportPreset);
    }
    #endregion put

    #region post
    [HttpPost]
    [ProducesResponseType(201, Type = typeof(ExportPreset))]
    [ProducesResponseType(400)]
    public Task<ActionResult<ExportPreset>> PostExportPreset([FromBody, Required] ExportPreset exportPreset)
    {
      // The null check only guards the default assignments below, and the value is passed on
      // unchanged either way.
      if (exportPreset != null)
      {
        // A missing static mask is set to the v1 exporter capability mask, cast to int.
        if (exportPreset.StaticCapabilityMask == null)
        {
          exportPreset.StaticCapabilityMask = (int)CtsPlugInStaticCaps.CtsPlugInStaticExporterCapsMask_v1;
        }

        // A missing dynamic mask is set in the same way from the dynamic capability enum.
        if (exportPreset.DynamicCapabilityMask == null)
        {
          exportPreset.DynamicCapabilityMask = (int)CtsPlugInDynamicCaps.CtsPlugInDynamicExporterCapsMask_v1;
        }
      }
      return _repository.PostAsync(exportPreset);
    }
    #endregion post

    #region delete
    [HttpDelete("{id}")]
    [ProducesResponseType(200)]
    [ProducesResponseType(400)]
    [ProducesResponseType(404)]
    public Task<IActionResult> DeleteExportPreset([FromRoute] Guid id)
    {
      return _repository.DeleteAsync(id);
    }
    #endregion delete

    #region patch
    [HttpPatch("{id}")]
    [ProducesResponseType(204)]
    [ProducesResponseType(400)]
    [ProducesResponseType(404)]
    [Consumes("application/json-patch+json", "application/json")]
    public Task<IActionResult> PatchExportPreset([FromRoute] Guid id, [FromBody, Required] JsonPatchDocument<ExportPreset> patch)
    {
      return _repository.PatchAsync(id, patch);
    }
    #endregion patch

    /// <summary>
    /// NonAction keeps MVC from exposing this public interface method as an endpoint.
    /// </summary>
    [NonAction]
    public Expression<Func<ExportPreset, Guid>> KeyExpression()
    {
      // Selects ExportPresetId as the entity key.
      return x => x.ExportPresetId;
    }

    [NonAction]
    public IQueryable<ExportPreset> Load()
    {
      // The base query is the unfiltered ExportPresets set from the context.
      return _context.ExportPresets;
    }
  }
}
