/*
 * Combines boolean lambdas into one lambda that keeps the left operand's parameter. The right
 * operand's body is not invoked; it is copied with its own parameter swapped for the left one by a
 * small expression visitor, so the result has a single parameter and no Invoke node. True is a
 * neutral seed, so True<T>().And(p).And(q) becomes x => true && p-body && q-body over one x.
 */
using System;
using System.Linq.Expressions;

namespace Atlas.Service.Utility.Expressions
{
    /// <summary>
    /// Joins predicates into one expression over a single parameter, so Entity Framework can
    /// translate the result to SQL.
    /// </summary>
    public static class PredicateBuilder
    {
        public static Expression<Func<T, bool>> True<T>()
        {
            return x => true;
        }

        public static Expression<Func<T, bool>> And<T>(this Expression<Func<T, bool>> left, Expression<Func<T, bool>> right)
        {
            return Expression.Lambda<Func<T, bool>>(Expression.AndAlso(left.Body, Rebind(right, left.Parameters[0])), left.Parameters);
        }

        public static Expression<Func<T, bool>> Or<T>(this Expression<Func<T, bool>> left, Expression<Func<T, bool>> right)
        {
            return Expression.Lambda<Func<T, bool>>(Expression.OrElse(left.Body, Rebind(right, left.Parameters[0])), left.Parameters);
        }

        private static Expression Rebind<T>(Expression<Func<T, bool>> predicate, ParameterExpression parameter)
        {
            return new ParameterReplacer(predicate.Parameters[0], parameter).Visit(predicate.Body);
        }

        private class ParameterReplacer : ExpressionVisitor
        {
            private readonly ParameterExpression _from;
            private readonly ParameterExpression _to;

            public ParameterReplacer(ParameterExpression from, ParameterExpression to)
            {
                _from = from;
                _to = to;
            }

            protected override Expression VisitParameter(ParameterExpression node)
            {
                // Parameters compare by reference, so only the right lambda's own parameter is
                // replaced and every other parameter node passes through unchanged.
                return node == _from ? _to : base.VisitParameter(node);
            }
        }
    }
}
