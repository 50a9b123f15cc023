// Stand-in for the maker's shared library (Sylavex.ClassLibrary): list filters given as JSON pairs, turned into an expression EF Core translates.
using System.ComponentModel;
using System.Linq.Expressions;
using System.Text.Json;

namespace Sylavex.ClassLibrary
{
    public static class LambdaExpressionBuilder
    {
        /// <summary>
        /// The filter is JSON [{"id":"CalculationID","value":"…"}]; each pair whose id is one of <paramref name="properties"/>
        /// becomes a condition (a string property contains the value, any other type equals it), all joined with AND.
        /// </summary>
        public static Expression<Func<T, bool>> GetCommonFilterExpression<T>(string[] properties, string filter)
        {
            var parameter = Expression.Parameter(typeof(T), "x");
            Expression body = Expression.Constant(true);
            foreach (var pair in JsonSerializer.Deserialize<List<FilterPair>>(filter) ?? new())
            {
                if (pair.id == null || !properties.Contains(pair.id)) continue;
                var member = Expression.Property(parameter, pair.id);
                var text = pair.value.ValueKind == JsonValueKind.String ? pair.value.GetString() : pair.value.GetRawText();
                Expression condition = member.Type == typeof(string)
                    ? Expression.Call(member, nameof(string.Contains), null, Expression.Constant(text))
                    : Expression.Equal(member, Expression.Constant(Convert(text, member.Type), member.Type));
                body = Expression.AndAlso(body, condition);
            }
            return Expression.Lambda<Func<T, bool>>(body, parameter);
        }

        private static object Convert(string text, Type type)
        {
            var underlying = Nullable.GetUnderlyingType(type) ?? type;
            return TypeDescriptor.GetConverter(underlying).ConvertFromInvariantString(text);
        }

        private class FilterPair
        {
            public string id { get; set; }
            public JsonElement value { get; set; }
        }
    }
}
