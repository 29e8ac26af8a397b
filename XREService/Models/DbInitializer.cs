/*
 * Applies pending migrations, then switches the SQLite database to write-ahead logging with normal
 * sync; run it before the context is used.
 */
using Microsoft.EntityFrameworkCore;

namespace XREService.Models
{
    public static class DbInitializer
    {
	    public static void Initialize(XREServiceContext context)
	    {
		    context.Database.Migrate();
		    context.Database.ExecuteSqlRaw("PRAGMA journal_mode = WAL;");
		    context.Database.ExecuteSqlRaw("PRAGMA synchronous = NORMAL;");
	    }
    }
}
