/*
 * Defines the comparison operators and the contract by which a filter node turns a string value
 * and an operator into a predicate expression over T.
 */
using Atlas.Service.Utility.Filters;
using System;
using System.Linq.Expressions;

namespace Atlas.Service.Utility.Filters
{
    public enum FilterOperator
    {
        EQUAL, NOT_EQUAL, LESS_THAN, GREATER_THAN, LESS_THAN_OR_EQUAL, GREATER_THAN_OR_EQUAL, STARTS_WITH, ENDS_WITH, CONTAINS
    }

    public interface IFilterNode<T>
    {
        Expression<Func<T, bool>> GetFilterFunc(string value, FilterOperator @operator);
        bool IsThisFilter(string filterName);
    }
}
