using System.Text.RegularExpressions;
using Dapper;
using JalleLor.Framework.Dapper.View;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using OSharp.Filter;

namespace JalleLor.Framework.Dapper.Executor
{
    /// <summary>A where clause of SQL text and the values of its parameters.</summary>
    public class SqlExpression
    {
        private readonly string _conditions;
        private readonly DynamicParameters _parameters;

        public SqlExpression(string conditions, DynamicParameters parameters)
        {
            _conditions = conditions;
            _parameters = parameters;
        }

        /// <summary>"where ..." or, when no rule has a value, empty.</summary>
        public string GetConditions() => _conditions;

        public DynamicParameters GetParameters() => _parameters;
    }

    /// <summary>Turns a filter group into a SQL where clause over the columns that its rules name.</summary>
    public static class DapperFilterHelper
    {
        public static SqlExpression GetSqlExpression(this FilterGroup group)
        {
            var parameters = new DynamicParameters();
            string conditions = GroupSql(group, parameters);
            return new SqlExpression(string.IsNullOrEmpty(conditions) ? "" : "where " + conditions, parameters);
        }

        private static string GroupSql(FilterGroup group, DynamicParameters parameters)
        {
            // Like the LINQ filter, a rule with no value is left out.
            List<string> parts = (group.Rules ?? new List<FilterRule>()).Select(rule => RuleSql(rule, parameters))
                .Concat((group.Groups ?? new List<FilterGroup>()).Select(g => GroupSql(g, parameters)).Select(s => string.IsNullOrEmpty(s) ? null : $"({s})"))
                .Where(s => s != null).ToList();
            return string.Join(group.Operate == FilterOperate.Or ? " OR " : " AND ", parts);
        }

        private static string RuleSql(FilterRule rule, DynamicParameters parameters)
        {
            object value = rule.Value is JToken token ? token.ToCSharpValue() : rule.Value;
            if (rule.Field == null || value == null || value is string s && s.Length == 0)
            {
                return null;
            }
            // The field is written into the SQL text, so it must be a plain (or table-qualified) column name.
            if (!Regex.IsMatch(rule.Field, @"^[A-Za-z_][A-Za-z0-9_]*(\.[A-Za-z_][A-Za-z0-9_]*)?$"))
            {
                throw new ArgumentException($"过滤字段“{rule.Field}”不是合法的列名");
            }
            string name = "F_" + parameters.ParameterNames.Count();
            parameters.Add(name, rule.Operate == FilterOperate.Contains ? $"%{value}%" : value);
            return $"{rule.Field} {rule.Operate.ToOperateSql()} @{name}";
        }
    }

    public static class JTokenExtensions
    {
        /// <summary>The value of a JSON token as a SQL parameter: text, number, flag or date; an object or array as its JSON text.</summary>
        public static object ToCSharpValue(this JToken token) => token switch
        {
            null => null,
            JValue value => value.Value,
            _ => token.ToString(Formatting.None)
        };
    }
}
