/*
 * Turns a filter string into one boolean lambda over T in three stages. Tokenize splits the text
 * into (text, quoted) tokens, and PropertyFilterNode.ListUp finds a node for every scalar property
 * path of T by reflection. ParseFilter then walks the tokens with one cursor that ParseTerm and
 * IsKeyword advance by reference. ParseTerm consumes either one token as a search, or three as
 * attribute, operator and value, which it hands to the matching node. That node's GetFilterFunc
 * builds the comparison after ConvertValue turns the value text into the property's type, and
 * PredicateBuilder joins the terms.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Text;
using Atlas.Service.Utility.Expressions;

namespace Atlas.Service.Utility.Filters
{
    /// <summary>
    /// Parses the OData-like filter language into a predicate that Entity Framework translates to
    /// SQL: terms "attribute op value" joined by "and" and "or" ("and" binds tighter), or a bare
    /// value that some string property of T contains. A filter that cannot be parsed throws
    /// InvalidOperationException.
    /// </summary>
    public static class FilterParser
    {
        /// <summary>
        /// Keys ignore case, so "EQ" and "eq" both map; any other word in the operator position
        /// makes ParseTerm throw.
        /// </summary>
        private static readonly Dictionary<string, FilterOperator> _operators = new Dictionary<string, FilterOperator>(StringComparer.OrdinalIgnoreCase)
        {
            { "eq", FilterOperator.EQUAL },
            { "ne", FilterOperator.NOT_EQUAL },
            { "lt", FilterOperator.LESS_THAN },
            { "gt", FilterOperator.GREATER_THAN },
            { "le", FilterOperator.LESS_THAN_OR_EQUAL },
            { "ge", FilterOperator.GREATER_THAN_OR_EQUAL },
            { "startswith", FilterOperator.STARTS_WITH },
            { "endswith", FilterOperator.ENDS_WITH },
            { "contains", FilterOperator.CONTAINS },
        };

        public static Expression<Func<T, bool>> ParseFilter<T>(string filter)
        {
            if (string.IsNullOrWhiteSpace(filter))
            {
                // A blank filter gives null rather than an always-true lambda, so a caller must
                // check for null before applying it.
                return null;
            }

            var tokens = Tokenize(filter);
            // ListUp is a lazy iterator; ToList runs the reflection once here so every term
            // searches the same list.
            var nodes = PropertyFilterNode<T>.ListUp(typeof(T), "", new List<PropertyInfo>()).ToList();
            int i = 0;
            Expression<Func<T, bool>> orPredicate = null;
            do
            {
                Expression<Func<T, bool>> andPredicate = null;
                do
                {
                    var term = ParseTerm(tokens, ref i, nodes);
                    // The first term starts the group and later ones are ANDed in order, so "a eq
                    // 1 and b eq 2" becomes a == 1 && b == 2.
                    andPredicate = andPredicate == null ? term : andPredicate.And(term);
                }
                while (IsKeyword(tokens, ref i, "and"));
                // Each AND group is ORed onto the ones before it, so "a eq 1 and b eq 2 or c eq 3"
                // gives (a == 1 && b == 2) || c == 3.
                orPredicate = orPredicate == null ? andPredicate : orPredicate.Or(andPredicate);
            }
            while (IsKeyword(tokens, ref i, "or"));

            // Tokens that no join word connects are left over, e.g. "name eq 'x' 'y'": the term
            // takes name, eq and x, the quoted y is no keyword, and this throws on 'y'.
            if (i < tokens.Count)
            {
                throw new InvalidOperationException($"Unexpected '{tokens[i].Text}' in the filter.");
            }
            return orPredicate;
        }

        private static Expression<Func<T, bool>> ParseTerm<T>(List<(string Text, bool Quoted)> tokens, ref int i, List<PropertyFilterNode<T>> nodes)
        {
            if (i >= tokens.Count)
            {
                // Reached when a join word ends the filter, as in "a eq 1 and".
                throw new InvalidOperationException("The filter ends where a term is expected.");
            }

            var first = tokens[i];
            // A term needs its next token to be unquoted and not "and" or "or". So "foo" alone,
            // "foo and bar" and "'a b' or x eq 1" all start with a bare search, while "hello
            // world" reads world as an operator and throws Unknown operator.
            bool followed = i + 1 < tokens.Count && !tokens[i + 1].Quoted && !IsJoin(tokens[i + 1].Text);
            if (first.Quoted || !followed)
            {
                // A bare value is the context-free search over the string properties of T.
                ++i;
                // Each searchable node builds its own lambda, and Or rebinds them onto the first
                // one's parameter. If T has no top-level string property, Aggregate without a seed
                // throws InvalidOperationException for the empty sequence.
                return nodes.Where(x => x.IsSearchable)
                    .Select(x => x.GetFilterFunc(first.Text, FilterOperator.CONTAINS))
                    .Aggregate((x, y) => x.Or(y));
            }

            // The operator is checked before the attribute, so "nosuch xx 1" reports the operator,
            // not the attribute.
            if (!_operators.TryGetValue(tokens[i + 1].Text, out var @operator))
            {
                throw new InvalidOperationException($"Unknown operator '{tokens[i + 1].Text}' in the filter.");
            }
            if (i + 2 >= tokens.Count)
            {
                throw new InvalidOperationException($"The term '{first.Text} {tokens[i + 1].Text}' has no value.");
            }
            // Paths use "/" between levels as ListUp builds them, e.g. "Source/OriginalPath",
            // compared ignoring case.
            var node = nodes.FirstOrDefault(x => x.IsThisFilter(first.Text));
            if (node == null)
            {
                throw new InvalidOperationException($"Unknown attribute '{first.Text}' in the filter.");
            }
            // The third token is taken whatever it is, quoted or not, so in "name eq and" the
            // value is the text "and".
            var value = tokens[i + 2].Text;
            i += 3;
            return node.GetFilterFunc(value, @operator);
        }

        private static bool IsJoin(string text)
        {
            // Quoting is not checked here; ParseTerm tests Quoted before calling this.
            return string.Equals(text, "and", StringComparison.OrdinalIgnoreCase) || string.Equals(text, "or", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// The shared cursor moves only on a match, so an unmatched token stays in place for the
        /// leftover check in ParseFilter.
        /// </summary>
        private static bool IsKeyword(List<(string Text, bool Quoted)> tokens, ref int i, string keyword)
        {
            if (i < tokens.Count && !tokens[i].Quoted && string.Equals(tokens[i].Text, keyword, StringComparison.OrdinalIgnoreCase))
            {
                ++i;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Splits on white space; a value in single quotes may hold spaces, and '' stands for a
        /// quote inside it.
        /// </summary>
        private static List<(string Text, bool Quoted)> Tokenize(string filter)
        {
            var tokens = new List<(string Text, bool Quoted)>();
            int i = 0;
            while (i < filter.Length)
            {
                if (char.IsWhiteSpace(filter[i]))
                {
                    ++i;
                }
                else if (filter[i] == '\'')
                {
                    var text = new StringBuilder();
                    // Starts one past the opening quote and ends only at a lone closing quote or
                    // by throwing at the end of the text.
                    for (++i; ; ++i)
                    {
                        if (i >= filter.Length)
                        {
                            throw new InvalidOperationException("A quoted value in the filter is not closed.");
                        }
                        if (filter[i] == '\'')
                        {
                            // A doubled quote skips the first and appends the second, so 'it''s'
                            // yields it's and '' alone yields an empty quoted token.
                            if (i + 1 < filter.Length && filter[i + 1] == '\'')
                            {
                                ++i;
                            }
                            else
                            {
                                // Steps past the closing quote; text right after it, as in 'a'b,
                                // starts a new unquoted token "b".
                                ++i;
                                break;
                            }
                        }
                        text.Append(filter[i]);
                    }
                    tokens.Add((text.ToString(), true));
                }
                else
                {
                    // An unquoted run ends only at white space, so a quote inside it, as in
                    // o'brien, stays part of the token.
                    int start = i;
                    while (i < filter.Length && !char.IsWhiteSpace(filter[i]))
                    {
                        ++i;
                    }
                    tokens.Add((filter.Substring(start, i - start), false));
                }
            }
            return tokens;
        }
    }

    /// <summary>
    /// The filter for one property path of T, such as "Source/OriginalPath", matched ignoring case.
    /// </summary>
    internal class PropertyFilterNode<T> : IFilterNode<T>
    {
        /// <summary>
        /// Slash-separated path that IsThisFilter compares and that error messages quote.
        /// </summary>
        private readonly string _path;
        /// <summary>
        /// The property chain from T down to the scalar property; GetFilterFunc walks it in order,
        /// and ListUp gives each node its own copy.
        /// </summary>
        private readonly List<PropertyInfo> _properties;

        private PropertyFilterNode(string path, List<PropertyInfo> properties)
        {
            _path = path;
            _properties = properties;
        }

        /// <summary>Top-level string properties take part in the context-free search.</summary>
        public bool IsSearchable => _properties.Count == 1 && _properties[0].PropertyType == typeof(string);

        /// <summary>
        /// One node for each scalar property of the type, and of the classes in T's namespace that
        /// it holds, level by level.
        /// </summary>
        internal static IEnumerable<PropertyFilterNode<T>> ListUp(Type type, string path, List<PropertyInfo> properties)
        {
            foreach (var p in type.GetProperties())
            {
                // Nullable types are unwrapped, so int? and DateTime? properties count as scalars.
                var propertyType = Nullable.GetUnderlyingType(p.PropertyType) ?? p.PropertyType;
                var list = properties.Append(p).ToList();
                // Structs outside this list, such as decimal or DateTimeOffset, are neither
                // scalars nor classes and get no node.
                if (propertyType.IsPrimitive || propertyType.IsEnum || propertyType == typeof(string) || propertyType == typeof(Guid) || propertyType == typeof(DateTime))
                {
                    yield return new PropertyFilterNode<T>(path + p.Name, list);
                }
                else if (propertyType.Namespace == typeof(T).Namespace && propertyType.IsClass && !properties.Any(x => x.PropertyType == propertyType))
                {
                    foreach (var node in ListUp(propertyType, path + p.Name + "/", list))
                    {
                        yield return node;
                    }
                }
            }
        }

        public bool IsThisFilter(string filterName)
        {
            return string.Equals(_path, filterName, StringComparison.OrdinalIgnoreCase);
        }

        public Expression<Func<T, bool>> GetFilterFunc(string value, FilterOperator @operator)
        {
            // Each call makes a fresh parameter; PredicateBuilder rebinds it when terms are
            // joined.
            var param = Expression.Parameter(typeof(T), "x");
            // Folds the chain into x.A.B: the seed is the parameter and each step wraps the
            // previous expression in one property access.
            Expression member = _properties.Aggregate((Expression)param, Expression.Property);
            // The constant is typed as the member, including Nullable, because Expression.Equal
            // and the other comparisons need both sides of the same type. For example, a boxed 5
            // becomes a constant of int? for an int? property.
            Expression constant = Expression.Constant(ConvertValue(value, member.Type), member.Type);

            if (member.Type == typeof(string))
            {
                switch (@operator)
                {
                    case FilterOperator.STARTS_WITH:
                    case FilterOperator.ENDS_WITH:
                    case FilterOperator.CONTAINS:
                        var method = @operator == FilterOperator.STARTS_WITH ? nameof(string.StartsWith) : @operator == FilterOperator.ENDS_WITH ? nameof(string.EndsWith) : nameof(string.Contains);
                        // Looks up the one-argument instance method by name on the string member,
                        // e.g. x.Name.StartsWith("ab").
                        return Expression.Lambda<Func<T, bool>>(Expression.Call(member, method, Type.EmptyTypes, constant), param);
                    case FilterOperator.EQUAL:
                    case FilterOperator.NOT_EQUAL:
                        break;
                    default:
                        // Expression trees define no less-than or greater-than for strings, so
                        // "name lt 'm'" becomes string.Compare(x.Name, "m") < 0, compared with the
                        // constant 0 below.
                        member = Expression.Call(typeof(string), nameof(string.Compare), Type.EmptyTypes, member, constant);
                        constant = Expression.Constant(0);
                        break;
                }
            }
            else if (@operator == FilterOperator.STARTS_WITH || @operator == FilterOperator.ENDS_WITH || @operator == FilterOperator.CONTAINS)
            {
                // Text operators are allowed only on strings, so after this only the six
                // comparison operators go on.
                throw new InvalidOperationException($"The attribute '{_path}' is not a string.");
            }

            var type = Nullable.GetUnderlyingType(member.Type) ?? member.Type;
            if (type.IsEnum)
            {
                // Enums are stored as numbers, so they compare as their numbers.
                var numberType = Enum.GetUnderlyingType(type);
                // Expression trees define no ordering comparisons on enum types, so both sides
                // become the underlying integer, kept nullable when the member is: a Status? over
                // int compares as int?.
                numberType = member.Type == type ? numberType : typeof(Nullable<>).MakeGenericType(numberType);
                member = Expression.Convert(member, numberType);
                constant = Expression.Convert(constant, numberType);
            }

            Expression body;
            switch (@operator)
            {
                case FilterOperator.EQUAL: body = Expression.Equal(member, constant); break;
                case FilterOperator.NOT_EQUAL: body = Expression.NotEqual(member, constant); break;
                case FilterOperator.LESS_THAN: body = Expression.LessThan(member, constant); break;
                case FilterOperator.GREATER_THAN: body = Expression.GreaterThan(member, constant); break;
                case FilterOperator.LESS_THAN_OR_EQUAL: body = Expression.LessThanOrEqual(member, constant); break;
                // Only GREATER_THAN_OR_EQUAL reaches here, because text operators have already
                // returned or thrown.
                default: body = Expression.GreaterThanOrEqual(member, constant); break;
            }
            return Expression.Lambda<Func<T, bool>>(body, param);
        }

        /// <summary>
        /// Converts the text to the property's type: an enum by name or number, a Guid, a DateTime
        /// (UTC unless it says otherwise), or a number or bool.
        /// </summary>
        private object ConvertValue(string value, Type memberType)
        {
            // Nullable is unwrapped because the parsers below produce the underlying type.
            var type = Nullable.GetUnderlyingType(memberType) ?? memberType;
            try
            {
                if (type == typeof(string))
                {
                    return value;
                }
                if (type.IsEnum)
                {
                    // Accepts a member name in any case or a numeric string; a number that names
                    // no member still parses.
                    return Enum.Parse(type, value, true);
                }
                if (type == typeof(Guid))
                {
                    return Guid.Parse(value);
                }
                if (type == typeof(DateTime))
                {
                    // Text without an offset is read as UTC, and text with one is shifted to UTC,
                    // so "+09:00" moves it back nine hours.
                    return DateTime.Parse(value, CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal);
                }
                // Numbers and bool go through ChangeType with invariant culture, so "1.5" is read
                // with a dot and "True" or "false" parse for bool.
                return Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
            }
            catch (Exception ex) when (ex is FormatException || ex is ArgumentException || ex is OverflowException || ex is InvalidCastException)
            {
                // Each of these parse failures surfaces as InvalidOperationException like the
                // parser's other errors, keeping the original as the inner exception.
                throw new InvalidOperationException($"The value '{value}' of '{_path}' is not a {type.Name}.", ex);
            }
        }
    }
}
