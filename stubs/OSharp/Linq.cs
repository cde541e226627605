// Stand-in for the OSharp library (not served here): joining predicates.
using System.Linq.Expressions;

namespace OSharp.Linq
{
    public static class ExpressionExtensions
    {
        /// <summary>The predicate that holds where <paramref name="left"/> or <paramref name="right"/> holds.</summary>
        public static Expression<Func<T, bool>> Or<T>(this Expression<Func<T, bool>> left, Expression<Func<T, bool>> right)
            => left.Compose(right, Expression.OrElse);

        /// <summary>One lambda whose body is <paramref name="merge"/> of both bodies, on the first one's parameters.</summary>
        public static Expression<T> Compose<T>(this Expression<T> first, Expression<T> second, Func<Expression, Expression, Expression> merge)
        {
            Dictionary<ParameterExpression, ParameterExpression> map = first.Parameters.Zip(second.Parameters).ToDictionary(p => p.Second, p => p.First);
            Expression secondBody = new ParameterRebinder(map).Visit(second.Body);
            return Expression.Lambda<T>(merge(first.Body, secondBody), first.Parameters);
        }

        private class ParameterRebinder : ExpressionVisitor
        {
            private readonly Dictionary<ParameterExpression, ParameterExpression> _map;

            public ParameterRebinder(Dictionary<ParameterExpression, ParameterExpression> map)
            {
                _map = map;
            }

            protected override Expression VisitParameter(ParameterExpression node)
                => _map.TryGetValue(node, out ParameterExpression replacement) ? replacement : node;
        }
    }
}
