/*
 * Serves the single application configuration row, with its WatchSetting, as JSON under
 * xre/v1/config, where it can be read, replaced or patched. Each action queries the injected
 * XREServiceContext and saves through it. GET and PUT locate the row with Single, while PATCH and
 * the concurrency fallback look it up by CONFIG_ID. PUT copies chosen fields onto the tracked
 * entity, and PATCH applies a JSON Patch document to it in place.
 */
using Microsoft.AspNetCore.JsonPatch;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using System;
using System.Linq;
using System.Threading.Tasks;
using XREService.Models;

namespace XREService.Controllers
{
  [Area("config")]
  [Route("xre/v1/[area]")]
  [ApiController]
  [Produces("application/json")]
  [Consumes("application/json")]
  public class ConfigController : ControllerBase
  {
    private readonly XREServiceContext _context;
    private readonly ILogger _logger;
    /// <summary>
    /// Key of the one configuration row that PATCH and the concurrency check look up.
    /// </summary>
    private const int CONFIG_ID = 1;

    public ConfigController(XREServiceContext context, ILogger<ConfigController> logger)
    {
      _context = context;
      _logger = logger;
    }

    [HttpGet]
    [ProducesResponseType(200, Type = typeof(Config))]
    [ProducesResponseType(400)]
    public Config GetConfig()
    {
      // Single throws InvalidOperationException unless the table holds exactly one row. Include
      // loads WatchSetting in the same query so it appears in the response.
      var config = _context.Config
          .Include(x => x.WatchSetting)
          .Single();
      return config;
    }

    [HttpPut]
    [ProducesResponseType(204)]
    [ProducesResponseType(400)]
    [ProducesResponseType(404)]
    public async Task<IActionResult> PutConfig([FromBody] Config newConfig)
    {
      if (!ModelState.IsValid)
      {
        return BadRequest(ModelState);
      }

      // The row is loaded and tracked so that only the fields assigned below are written back. Any
      // ConfigId in the request body is ignored.
      var config = _context.Config
          .Include(x => x.WatchSetting)
          .Single();
      config.DaysKeepHistory = newConfig.DaysKeepHistory;
      config.ProjectFolderPath = newConfig.ProjectFolderPath;
      // When the body has no WatchSetting, the stored watch settings stay unchanged rather than
      // being cleared.
      if (newConfig.WatchSetting != null)
      {
        config.WatchSetting.PostConversionRule = newConfig.WatchSetting.PostConversionRule;
        config.WatchSetting.SameNameRule = newConfig.WatchSetting.SameNameRule;
        config.WatchSetting.DetectionRules = newConfig.WatchSetting.DetectionRules;
        config.WatchSetting.NameRule = newConfig.WatchSetting.NameRule;
        config.WatchSetting.ExistingFileRule = newConfig.WatchSetting.ExistingFileRule;
      }

      try
      {
        await _context.SaveChangesAsync();
      }
      catch (DbUpdateConcurrencyException)
      {
        // A concurrency failure becomes 404 only if the row no longer exists. Any other cause is
        // rethrown.
        if (!ConfigExists(CONFIG_ID))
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

    #region patch
    [HttpPatch]
    [ProducesResponseType(204)]
    [ProducesResponseType(400)]
    [ProducesResponseType(404)]
    [Consumes("application/json-patch+json", "application/json")]
    public async Task<IActionResult> PatchConfig([FromBody] JsonPatchDocument<Config> patch)
    {
      if (!ModelState.IsValid)
      {
        return BadRequest(ModelState);
      }

      // Include is needed so that patch paths under WatchSetting reach a loaded object.
      var config = await _context.Config
          .Include(x => x.WatchSetting)
          .SingleOrDefaultAsync(m => m.ConfigId == CONFIG_ID);
      if (config == null)
      {
        return NotFound();
      }

      try
      {
        // Passing ModelState makes invalid patch operations record errors there instead of
        // throwing. The check below then returns 400 before anything is saved.
        patch.ApplyTo(config, ModelState);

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

    private bool ConfigExists(int id)
    {
      return _context.Config.Any(e => e.ConfigId == id);
    }

    private bool WatchInfoExists(Guid id)
    {
      return _context.WatchInfos.Any(e => e.WatchInfoId == id);
    }

    private bool ExportPresetExists(Guid id)
    {
      return _context.ExportPresets.Any(e => e.ExportPresetId == id);
    }

    private bool ProjectTemplateExists(Guid id)
    {
      return _context.ProjectTemplates.Any(e => e.ProjectTemplateId == id);
    }
  }
}
