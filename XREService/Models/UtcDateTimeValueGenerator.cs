/*
 * Entity Framework value generator that fills a DateTime with the current UTC time when an entity
 * is added; the values are kept as final, not temporary.
 */
using System;
using Microsoft.EntityFrameworkCore.ChangeTracking;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.ValueGeneration;

namespace XREService.Models
{
	public class UtcDateTimeValueGenerator : ValueGenerator<DateTime>
	{
		public override bool GeneratesTemporaryValues => false;

		public override DateTime Next(EntityEntry entry)
		{
			return DateTime.UtcNow;
		}
	}
}
