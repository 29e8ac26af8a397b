/*
 * Declares two generic data-access contracts keyed by an equatable id. One supplies the key
 * selector and the base query, and the other the asynchronous create, read, update, delete and
 * JSON Patch operations that return MVC results.
 */
using Microsoft.AspNetCore.JsonPatch;
using Microsoft.AspNetCore.Mvc;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;

namespace XREService.Controllers
{
    public interface IRepositoryBase<T,Id> where T : class where Id : IEquatable<Id>
    {
        /// <summary>
        /// Returning an expression rather than a delegate lets the key comparison be built into a
        /// query.
        /// </summary>
        Expression<Func<T, Id>> KeyExpression();
        IQueryable<T> Load();
    }

    public interface IRepository<T, Id> where T : class where Id : IEquatable<Id>
    {
        Task<ActionResult<IEnumerable<T>>> GetAllAsync();
        Task<ActionResult<T>> GetAsync(Id id);
		Task<ActionResult<T>> PostAsync(T entry);
        Task<IActionResult> PutAsync(Id id, T entry);
        Task<IActionResult> DeleteAsync(Id id);
        Task<IActionResult> PatchAsync(Id id, JsonPatchDocument<T> patch);
        Task<Boolean> EntryExistsAsync(Id id);
    }
}
