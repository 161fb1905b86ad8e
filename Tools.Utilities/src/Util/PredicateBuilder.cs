/*
 * Builds combined predicate expression trees. True and False seed a chain, and Or/And join two
 * predicates into one lambda over the first predicate's parameters, giving a single
 * Expression<Func<T, Boolean>>.
 */
using System;
using System.Linq;
using System.Linq.Expressions;

namespace Tools.Utilities.Util
{
    public static class PredicateBuilder
    {
        public static Expression<Func<T, Boolean>> True<T>() { return f => true; }

        public static Expression<Func<T, Boolean>> False<T>() { return f => false; }

        public static Expression<Func<T, Boolean>> Or<T>(this Expression<Func<T, Boolean>> expr1, Expression<Func<T, Boolean>> expr2)
        {
            // expr2 is invoked with expr1's parameters, so both test the same input; OrElse and
            // AndAlso short-circuit.
            InvocationExpression invokedExpr = Expression.Invoke(expr2, expr1.Parameters.Cast<Expression>());
            return Expression.Lambda<Func<T, Boolean>>(Expression.OrElse(expr1.Body, invokedExpr), expr1.Parameters);
        }

        public static Expression<Func<T, Boolean>> And<T>(this Expression<Func<T, Boolean>> expr1, Expression<Func<T, Boolean>> expr2)
        {
            InvocationExpression invokedExpr = Expression.Invoke(expr2, expr1.Parameters.Cast<Expression>());
            return Expression.Lambda<Func<T, Boolean>>(Expression.AndAlso(expr1.Body, invokedExpr), expr1.Parameters);
        }
    }
}
