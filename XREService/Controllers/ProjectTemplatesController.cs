/*
 * Exposes REST endpoints for project templates: list, get by ID, replace, create, delete and JSON
 * Patch. Each endpoint forwards to a generic Repository built around this controller. The
 * controller supplies the repository's two callbacks: KeyExpression names the key property, and
 * Load gives the query that reads use. Because the repository gets the controller itself, it uses
 * this controller's ModelState and response helpers.
 */
namespace XREService.Controllers
{
    using System;
    using System.ComponentModel.DataAnnotations;
    using System.Threading.Tasks;
    using Microsoft.AspNetCore.Mvc;
    using Microsoft.EntityFrameworkCore;
    using Microsoft.Extensions.Logging;
    using XREService.Models;

    [Area("config")]
    [Route("xre/v1/config/projecttemplates")]
    [ApiController]
    [Produces("application/json")]
    [Consumes("application/json")]
    public class ProjectTemplatesController : ControllerBase, IRepositoryBase<ProjectTemplate, Guid>
    {
        private readonly XREServiceContext _context;
        private readonly ILogger _logger;
        private readonly IRepository<ProjectTemplate, Guid> _repository;

        public ProjectTemplatesController(XREServiceContext context, ILogger<ProjectTemplatesController> logger)
        {
            _context = context;
            _logger = logger;
            // Passing this lets the repository read ModelState and call KeyExpression and Load.
            // The repository also shares the same context, so every action works on one unit of
            // work.
            _repository = new Repository<XREServiceContext, ProjectTemplatesController, ProjectTemplate, Guid>(context, this);
        }

        [HttpGet]
        [ProducesResponseType(200, Type = typeof(System.Collections.Generic.IEnumerable<ProjectTemplate>))]
        [ProducesResponseType(400)]
        public Task<ActionResult<System.Collections.Generic.IEnumerable<ProjectTemplate>>> GetProjectTemplates()
        {
            return _repository.GetAllAsync();
        }

        [HttpGet("{id}")]
        [ProducesResponseType(200, Type = typeof(ProjectTemplate))]
        [ProducesResponseType(400)]
        [ProducesResponseType(404)]
        public Task<ActionResult<ProjectTemplate>> GetProjectTemplate([FromRoute] Guid id)
        {
            return _repository.GetAsync(id);
        }

        [HttpPut("{id}")]
        [ProducesResponseType(204)]
        [ProducesResponseType(400)]
        [ProducesResponseType(404)]
        public Task<IActionResult> PutProjectTemplate([FromRoute] Guid id, [FromBody, Required] ProjectTemplate newProjectTemplate)
        {
            return _repository.PutAsync(id, newProjectTemplate);
        }

        [HttpPost]
        [ProducesResponseType(201, Type = typeof(ProjectTemplate))]
        [ProducesResponseType(400)]
        public Task<ActionResult<ProjectTemplate>> PostProjectTemplate([FromBody, Required] ProjectTemplate projectTemplate)
        {
            // The repository builds the 201 Location from the action name "Get" plus the entity
            // type name, here "GetProjectTemplate". Renaming that action would break the link.
            return _repository.PostAsync(projectTemplate);
        }

        [HttpDelete("{id}")]
        [ProducesResponseType(200)]
        [ProducesResponseType(400)]
        [ProducesResponseType(404)]
        public Task<IActionResult> DeleteProjectTemplate([FromRoute] Guid id)
        {
            return _repository.DeleteAsync(id);
        }

        [HttpPatch("{id}")]
        [Consumes("application/json-patch+json", "application/json")]
        [ProducesResponseType(204)]
        [ProducesResponseType(400)]
        [ProducesResponseType(404)]
        public Task<IActionResult> PatchProjectTemplate([FromRoute] Guid id, [FromBody, Required] Microsoft.AspNetCore.JsonPatch.JsonPatchDocument<ProjectTemplate> patch)
        {
            // If any patch operation fails, the repository puts the errors in ModelState and
            // returns 400 before anything is saved.
            return _repository.PatchAsync(id, patch);
        }

        // IRepositoryBase<ProjectTemplate, Guid>

        [NonAction]
        public System.Linq.Expressions.Expression<Func<ProjectTemplate, Guid>> KeyExpression()
        {
            // GetKeyFilter uses the body of this lambda inside a database query, so it must stay a
            // plain property access that EF Core can translate.
            return x => x.ProjectTemplateId;
        }

        [NonAction]
        public System.Linq.IQueryable<ProjectTemplate> Load()
        {
            // Returns the tracked DbSet with no includes. PatchAsync depends on this tracking,
            // because changes it makes to the loaded entity are saved by SaveChangesAsync.
            return _context.ProjectTemplates;
        }
    }
}
