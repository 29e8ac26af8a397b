/*
 * Carries out create, read, update, delete and patch for any EF Core entity on behalf of a
 * controller. Reads go through the controller's Load query. A single entity is found by turning
 * the controller's KeyExpression into an equality filter. Writes go through the shared DbContext.
 * Each operation first returns 400 when the controller's ModelState is invalid, and every response
 * is built with that controller's helper methods.
 */
namespace XREService.Controllers
{
    using System;
    using System.Linq;
    using System.Linq.Expressions;
    using System.Threading.Tasks;
    using Microsoft.AspNetCore.JsonPatch;
    using Microsoft.AspNetCore.Mvc;
    using Microsoft.EntityFrameworkCore;

    public class Repository<Ctx, Ctrl, T, Id> : IRepository<T, Id>
        where Ctx : DbContext
        where Ctrl : ControllerBase, IRepositoryBase<T, Id>
        where T : class
        where Id : IEquatable<Id>
    {
        private Ctx _context;
        private Ctrl _controller;

        // Just an alias for the controller with the specialized type.
        private IRepositoryBase<T, Id> _repository;

        public Repository(Ctx context, Ctrl controller)
        {
            _context = context;
            _controller = controller;
            // This is the same object as _controller, typed as the interface so KeyExpression and
            // Load can be called.
            _repository = controller;
        }

        public async Task<IActionResult> DeleteAsync(Id id)
        {
            if (!_controller.ModelState.IsValid)
            {
                return _controller.BadRequest(_controller.ModelState);
            }
            // SingleOrDefaultAsync throws if more than one row matches, so the key must be unique.
            var entry = await _repository.Load().SingleOrDefaultAsync(GetKeyFilter(id));
            if (entry == null)
            {
                return _controller.NotFound();
            }
            // Remove only marks the entity as deleted. The row is removed when SaveChangesAsync
            // runs.
            _context.Remove(entry);
            await _context.SaveChangesAsync();
            return _controller.Ok();
        }

        public async Task<ActionResult<T>> GetAsync(Id id)
        {
            if (!_controller.ModelState.IsValid)
            {
                return _controller.BadRequest(_controller.ModelState);
            }
            var entry = await _repository.Load().SingleOrDefaultAsync(GetKeyFilter(id));
            if (entry == null)
            {
                return _controller.NotFound();
            }
            return _controller.Ok(entry);
        }

        public async Task<ActionResult<System.Collections.Generic.IEnumerable<T>>> GetAllAsync()
        {
            if (!_controller.ModelState.IsValid)
            {
                return _controller.BadRequest(_controller.ModelState);
            }
            // An empty table returns 200 with an empty array.
            return await _repository.Load().ToArrayAsync();
        }

        public async Task<IActionResult> PatchAsync(Id id, JsonPatchDocument<T> patch)
        {
            if (!_controller.ModelState.IsValid)
            {
                return _controller.BadRequest(_controller.ModelState);
            }
            var entry = await _repository.Load().SingleOrDefaultAsync(GetKeyFilter(id));
            if (entry == null)
            {
                return _controller.NotFound();
            }
            // ApplyTo changes the tracked entity in place and records failed operations in
            // ModelState, which is checked next.
            patch.ApplyTo(entry, _controller.ModelState);
            if (!_controller.ModelState.IsValid)
            {
                return _controller.BadRequest(_controller.ModelState);
            }
            await _context.SaveChangesAsync();
            return _controller.NoContent();
        }

        public async Task<ActionResult<T>> PostAsync(T entry)
        {
            if (!_controller.ModelState.IsValid)
            {
                return _controller.BadRequest(_controller.ModelState);
            }
            _context.Add(entry);
            await _context.SaveChangesAsync();
            // The action name comes from the type, so ProjectTemplate gives "GetProjectTemplate".
            // The id is read by compiling KeyExpression and running it on the entry after saving,
            // so a key generated by the database is included.
            return _controller.CreatedAtAction(
                $"Get{typeof(T).Name}",
                new { id = _repository.KeyExpression().Compile().Invoke(entry) },
                entry);
        }

        public async Task<IActionResult> PutAsync(Id id, T entry)
        {
            if (!_controller.ModelState.IsValid)
            {
                return _controller.BadRequest(_controller.ModelState);
            }
            // The filter is compiled and run in memory. A PUT to /A whose body carries key B
            // returns 400.
            if (!GetKeyFilter(id).Compile()(entry))
            {
                return _controller.BadRequest();
            }
            try
            {
                // Setting Modified attaches the detached entity and updates all of its columns. If
                // the row does not exist, EF Core throws a concurrency exception, which is a kind
                // of DbUpdateException, and the catch turns it into 404.
                _context.Entry(entry).State = EntityState.Modified;
                await _context.SaveChangesAsync();
            }
            catch (DbUpdateException ex)
            {
                if (!await EntryExistsAsync(id))
                {
                    return _controller.NotFound();
                }
                // Failures on rows that still exist are passed to the caller.
                throw ex;
            }
            return _controller.NoContent();
        }

        public Task<bool> EntryExistsAsync(Id id)
        {
            // Checks the set directly instead of Load, since only existence matters here.
            return _context.Set<T>().AnyAsync(GetKeyFilter(id));
        }

        /// <summary>
        /// Builds x =&gt; x.Key == id, for example x =&gt; x.ProjectTemplateId == G for ID G.
        /// </summary>
        private Expression<Func<T, bool>> GetKeyFilter(Id id)
        {
            var keyBody = _repository.KeyExpression();
            var idConstant = Expression.Constant(id, typeof(Id));
            var equal = Expression.Equal(keyBody.Body, idConstant);
            // Reusing the key lambda's own parameters keeps the body bound to them; a new
            // parameter would leave it unbound. The name is only a label.
            var keyFilter = Expression.Lambda<Func<T, bool>>(equal, $"{typeof(T).Name}.GetKeyFilter", keyBody.Parameters);
            return keyFilter;
        }
    }
}
