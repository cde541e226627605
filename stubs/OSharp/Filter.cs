// Stand-in for the OSharp library (not served here): paged requests, filter groups turned into
// LINQ expressions, sorting and paging of queries.
using System.ComponentModel;
using System.Linq.Expressions;
using System.Reflection;
using Newtonsoft.Json.Linq;

namespace OSharp.Filter
{
    /// <summary>
    /// Only seven operations are defined in this stub, and the expression builder below handles
    /// five of them as rule operations; OSharp's own enum also has NotEqual, Greater, StartsWith,
    /// EndsWith and NotContains.
    /// </summary>
    public enum FilterOperate
    {
        And = 1,
        Or = 2,
        Equal = 3,
        Less = 5,
        LessOrEqual = 6,
        GreaterOrEqual = 8,
        Contains = 11
    }

    public class FilterRule
    {
        public FilterRule() : this(null, null) { }

        public FilterRule(string field, object value, FilterOperate operate = FilterOperate.Equal)
        {
            Field = field;
            Value = value;
            Operate = operate;
        }

        public string Field { get; set; }

        public object Value { get; set; }

        public FilterOperate Operate { get; set; }
    }

    public class FilterGroup
    {
        public FilterGroup() : this(FilterOperate.And) { }

        public FilterGroup(FilterOperate operate)
        {
            Operate = operate;
        }

        public ICollection<FilterRule> Rules { get; set; } = new List<FilterRule>();

        public ICollection<FilterGroup> Groups { get; set; } = new List<FilterGroup>();

        public FilterOperate Operate { get; set; }

        public FilterGroup AddRule(FilterRule rule)
        {
            Rules.Add(rule);
            return this;
        }
    }

    public class SortCondition
    {
        public SortCondition(string sortField, ListSortDirection listSortDirection = ListSortDirection.Ascending)
        {
            SortField = sortField;
            ListSortDirection = listSortDirection;
        }

        public string SortField { get; set; }

        public ListSortDirection ListSortDirection { get; set; }
    }

    public class PageCondition
    {
        public int PageIndex { get; set; } = 1;

        public int PageSize { get; set; } = 20;

        public SortCondition[] SortConditions { get; set; } = Array.Empty<SortCondition>();
    }

    public class PageRequest
    {
        public FilterGroup FilterGroup { get; set; } = new FilterGroup();

        public PageCondition PageCondition { get; set; } = new PageCondition();

        /// <summary>Sorts by <paramref name="conditions"/> when the request names no sort of its own.</summary>
        public void AddDefaultSortCondition(params SortCondition[] conditions)
        {
            PageCondition ??= new PageCondition();
            if (PageCondition.SortConditions == null || PageCondition.SortConditions.Length == 0)
            {
                PageCondition.SortConditions = conditions;
            }
        }
    }

    public class PageData<T>
    {
        public PageData() : this(Array.Empty<T>(), 0) { }

        public PageData(IEnumerable<T> rows, int total)
        {
            Rows = rows;
            Total = total;
        }

        public IEnumerable<T> Rows { get; set; }

        public int Total { get; set; }
    }

    public class PageResult<T>
    {
        public PageResult(T[] data, int total)
        {
            Data = data;
            Total = total;
        }

        public T[] Data { get; }

        public int Total { get; }

        public PageData<T> ToPageData() => new PageData<T>(Data, Total);
    }

    public interface IFilterService
    {
        Expression<Func<T, bool>> GetExpression<T>(FilterGroup group);
    }

    /// <summary>Builds a predicate from a filter group: its rules and subgroups joined by the group's operate.</summary>
    public class FilterService : IFilterService
    {
        public Expression<Func<T, bool>> GetExpression<T>(FilterGroup group)
        {
            ParameterExpression param = Expression.Parameter(typeof(T), "m");
            Expression body = group == null ? null : GroupBody(group, param);
            return Expression.Lambda<Func<T, bool>>(body ?? Expression.Constant(true), param);
        }

        private static Expression GroupBody(FilterGroup group, ParameterExpression param)
        {
            IEnumerable<Expression> parts = (group.Rules ?? new List<FilterRule>()).Select(rule => RuleBody(rule, param))
                .Concat((group.Groups ?? new List<FilterGroup>()).Select(g => GroupBody(g, param)))
                .Where(e => e != null);
            return parts.Aggregate((Expression)null, (all, e) => all == null ? e
                : group.Operate == FilterOperate.Or ? Expression.OrElse(all, e) : Expression.AndAlso(all, e));
        }

        private static Expression RuleBody(FilterRule rule, ParameterExpression param)
        {
            object value = rule.Value is JValue jv ? jv.Value : rule.Value;
            if (rule.Field == null || value == null || value is string s && s.Length == 0)
            {
                return null;
            }
            Expression member = rule.Field.Split('.').Aggregate((Expression)param, (e, name) =>
            {
                PropertyInfo property = e.Type.GetProperty(name, BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase)
                    ?? throw new InvalidOperationException($"指定的属性“{rule.Field}”在类型“{param.Type.Name}”中不存在");
                return Expression.Property(e, property);
            });
            Type type = Nullable.GetUnderlyingType(member.Type) ?? member.Type;
            Expression constant = Expression.Convert(Expression.Constant(ChangeType(value, type), type), member.Type);
            if (type == typeof(string) && rule.Operate != FilterOperate.Equal && rule.Operate != FilterOperate.Contains)
            {
                member = Expression.Call(typeof(string).GetMethod(nameof(string.Compare), new[] { typeof(string), typeof(string) }), member, constant);
                constant = Expression.Constant(0);
            }
            return rule.Operate switch
            {
                FilterOperate.Equal => Expression.Equal(member, constant),
                FilterOperate.Less => Expression.LessThan(member, constant),
                FilterOperate.LessOrEqual => Expression.LessThanOrEqual(member, constant),
                FilterOperate.GreaterOrEqual => Expression.GreaterThanOrEqual(member, constant),
                FilterOperate.Contains => Expression.Call(member, typeof(string).GetMethod(nameof(string.Contains), new[] { typeof(string) }), constant),
                _ => throw new NotSupportedException($"不支持的过滤操作“{rule.Operate}”")
            };
        }

        /// <summary>Converts a filter value (text, number, flag or JSON) to the type of the property it is compared with.</summary>
        private static object ChangeType(object value, Type type)
        {
            if (value is JToken token)
            {
                return token.ToObject(type);
            }
            if (type.IsInstanceOfType(value))
            {
                return value;
            }
            if (value is bool flag && type != typeof(string))
            {
                value = flag ? 1 : 0;
            }
            if (type.IsEnum)
            {
                return Enum.Parse(type, value.ToString());
            }
            if (value is string text && type != typeof(string))
            {
                return TypeDescriptor.GetConverter(type).ConvertFromInvariantString(text);
            }
            return Convert.ChangeType(value, type, System.Globalization.CultureInfo.InvariantCulture);
        }
    }
}
