/*
 * Builds LINQ key-selector expressions from a dotted property path for ordering queries. Parse
 * splits a sort text such as "Name desc" into a path and a direction flag. GetExpression then
 * walks that path into a null-guarded property chain cast to the result type.
 */
using System;
using System.Linq;
using System.Linq.Expressions;
using System.Security;

namespace XREService.Filter
{
    public static class OrderByParser
    {
        /// <summary>
        /// For "Owner.Name" the result is x =&gt; (TResult)(x.Owner != null ? x.Owner.Name :
        /// default). An unknown property name makes Expression.Property throw.
        /// </summary>
        public static Expression<Func<TEntity, TResult>> GetExpression<TEntity, TResult>(string prop)
        {
            var param = Expression.Parameter(typeof(TEntity), "x");

            string[] propParts = prop.Split('.');

            var expr = propParts.Aggregate(param as Expression, Expression.Property);

            
            // Only the intermediate steps are tested for null, so a single-step path such as
            // "Name" gets no guard.
            if (propParts.Length >= 2)
            {
                Expression checkNullExpr = null;

                Expression tempExpr = param;

                foreach (var info in propParts.Take(propParts.Length - 1))
                {
                    tempExpr = Expression.Property(tempExpr, info);

                    var notNullExpr = Expression.NotEqual(tempExpr, Expression.Constant(null, tempExpr.Type));
                    if (checkNullExpr != null) checkNullExpr = Expression.AndAlso(checkNullExpr, notNullExpr);
                    else checkNullExpr = notNullExpr;
                }

                expr = Expression.Condition(checkNullExpr, expr, Expression.Default(expr.Type));
            }


            var castExpr = Expression.Convert(expr, typeof(TResult));

            return Expression.Lambda<Func<TEntity, TResult>>(castExpr, param);
        }

        /// <summary>
        /// bDescending is only ever set to true here, so whatever value the caller passes in stands
        /// as the direction otherwise.
        /// </summary>
        public static Expression<Func<TEntity, object>> Parse<TEntity>(string orderBy, ref bool bDescending)
        {
            if(string.IsNullOrEmpty(orderBy))
            {
                orderBy = "RegistrationDate";
                bDescending = true;
                return GetExpression<TEntity, object>(orderBy);
            }

            // "Name desc" gives the path "Name" and descending order. "DESC" matches as well
            // because the comparison ignores case.
            string[] orderDatas = orderBy.Split(" ");
            if(0 < orderDatas.Length)
            {
                orderBy = orderDatas[0];
            }
            if(1 < orderDatas.Length && StringComparer.CurrentCultureIgnoreCase.Equals("desc", orderDatas[1]))
            {
                bDescending = true;
            }

            return GetExpression<TEntity, object>(orderBy);
        }
    }
}
