namespace XREService.Controllers
{
    using System;
    using System.Linq;
    using System.Threading.Tasks;
    using Microsoft.AspNetCore.Mvc;
    using Microsoft.EntityFrameworkCore;
    using Microsoft.Extensions.Logging;
    using XREService.Models;

    [Route("xre/v1/subscriptions")]
    [ApiController]
    public partial class SubscriptionsController : ControllerBase, IRepositoryBase<Subscription, Guid>
    {
        private readonly XREServiceContext _context;
        private readonly ILogger _logger;
        private readonly IRepository<Subscription, Guid> _repository;

        public SubscriptionsController(XREServiceContext context, ILogger<SubscriptionsController> logger)
        {
            _context = context;
            _logger = logger;
            _repository = new Repository<XREServiceContext, SubscriptionsController, Subscription, Guid>(context, this);
        }

        /// <summary>
        /// Get information about all subscriptions including push URL and filter. Internal only for debugging.
        /// </summary>
        /// <returns>The response with an array of subscription information.</returns>
        [ApiExplorerSettings(GroupName = "v1internal")]
        [HttpGet]
        public Task<ActionResult<System.Collections.Generic.IEnumerable<Subscription>>> GetSubscriptions()
        {
            return _repository.GetAllAsync();
        }

        /// <summary>
        /// Get information about a subscription including push URL and filter.
        /// </summary>
        /// <param name="id">An existing subscription ID.</param>
        /// <returns>The response with the subscription information.</returns>
        [HttpGet("{id}")]
        [ProducesResponseType(200, Type = typeof(Subscription))]
        [ProducesResponseType(400)]
        [ProducesResponseType(404)]
        public Task<ActionResult<Subscription>> GetSubscription([FromRoute] Guid id)
        {
            return _repository.GetAsync(id);
        }

        /// <summary>Adds a subscription for change notifications.</summary>
        /// <param name="subscription">The subscription to add.</param>
        /// <returns>The added subscription.</returns>
        [HttpPost]
        [ProducesResponseType(201, Type = typeof(Subscription))]
        public Task<ActionResult<Subscription>> PostSubscription([FromBody] Subscription subscription)
        {
            subscription.Expiry = DateTime.UtcNow + TimeSpan.FromMinutes(5);
            return _repository.PostAsync(subscription);
        }

        /// <summary>Deletes a subscription from the database.</summary>
        /// <param name="id">An existing subscription ID.</param>
        /// <returns>The response.</returns>
        [HttpDelete("{id}")]
        public async Task<IActionResult> DeleteSubscription([FromRoute] Guid id)
        {
            IActionResult result = await _repository.DeleteAsync(id);
            return result;
        }

        /// <summary>Extends an existing subscription giving it 5 more minutes.</summary>
        /// <param name="id">An existing subscription ID.</param>
        /// <returns>The response.</returns>
        [HttpPost("{id}/extend")]
        public async Task<IActionResult> ExtendSubscription([FromRoute] Guid id)
        {
            if (!ModelState.IsValid)
            {
                return BadRequest(ModelState);
            }

            try
            {
                var subscription = await _context.Subscriptions.Include(x => x.Filters).Where(x => x.SubscriptionId == id).SingleOrDefaultAsync();
                if (subscription == null)
                {
                    return NotFound();
                }
                subscription.Expiry = DateTime.UtcNow + TimeSpan.FromMinutes(5);
                await _context.SaveChangesAsync();
                return NoContent();
            }
            catch (DbUpdateException ex)
            {
                if (!await _repository.EntryExistsAsync(id))
                {
                    return NotFound();
                }
                else
                {
                    ModelState.AddModelError("ExtendSubscription", (ex.InnerException ?? ex).Message);
                    return BadRequest(ModelState);
                }
            }
        }

        /// <summary>Gets the number of pending changing for a  subscription.</summary>
        /// <param name="id">An existing subscription ID.</param>
        /// <param name="sinceChangeId">Changes that were created since this change ID.</param>
        /// <returns>The response with the number of pending changes.</returns>
        [HttpGet("{id}/changes/count")]
        [ProducesResponseType(200, Type = typeof(int))]
        [ProducesResponseType(400)]
        [ProducesResponseType(404)]
        public async Task<ActionResult<int>> GetChangesCount([FromRoute] Guid id, [FromQuery] long? sinceChangeId)
        {
            if (!ModelState.IsValid)
            {
                return BadRequest(ModelState);
            }

            if (!await _repository.EntryExistsAsync(id))
            {
                return NotFound();
            }

            var sinceChange = sinceChangeId ?? 0;
            var result = await _GetChangesQuery(id, sinceChange).CountAsync();
            return Ok(result);
        }

        /// <summary>Gets pending changes for a  subscription.</summary>
        /// <param name="id">An existing subscription ID.</param>
        /// <param name="sinceChangeId">Changes that were created since this change ID.</param>
        /// <param name="startAt">The zero based offset to start getting results from.</param>
        /// <param name="maxResults">The maximum number of results to return.</param>
        /// <returns>The response with changes.</returns>
        [HttpGet("{id}/changes")]
        [ProducesResponseType(200, Type = typeof(System.Collections.Generic.IEnumerable<Change>))]
        [ProducesResponseType(400)]
        [ProducesResponseType(404)]
        public async Task<ActionResult<System.Collections.Generic.IEnumerable<Change>>> GetChanges([FromRoute] Guid id, [FromQuery] long? sinceChangeId, [FromQuery] int? startAt, [FromQuery] int? maxResults)
        {
            if (!ModelState.IsValid)
            {
                return BadRequest(ModelState);
            }

            if (!await _repository.EntryExistsAsync(id))
            {
                return NotFound();
            }

            var sinceChange = sinceChangeId ?? 0;
            var start = startAt ?? 0;
            var max = maxResults ?? 50;
            var result = await _GetChangesQuery(id, sinceChange).OrderBy(x => x.ChangeId).Skip(start).Take(max).ToListAsync();
            return Ok(result);
        }

        /// <summary>The changes linked to a subscription with a ChangeId above sinceChangeId, run in SQL.</summary>
        private IQueryable<Change> _GetChangesQuery(Guid id, long sinceChangeId)
        {
            return _context.SubscriptionChanges
                .Where(x => x.SubscriptionId == id && x.ChangeId > sinceChangeId)
                .Select(x => x.Change);
        }

        // IRepositoryBase<Subscription, Guid>

        [NonAction]
        public System.Linq.Expressions.Expression<Func<Subscription, Guid>> KeyExpression()
        {
            return x => x.SubscriptionId;
        }

        [NonAction]
        public System.Linq.IQueryable<Subscription> Load()
        {
            return _context.Subscriptions.Include(x => x.Filters);
        }
    }
}
