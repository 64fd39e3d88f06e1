/*
 * Static extension methods that build expression trees fluently from strings, numbers, dates and
 * other expressions. Each method creates one node from Vellavia.Expressions.Model (field, literal,
 * function call, logical, comparison, set membership, alias, parameter, case/when or addition) and
 * returns it through its interface, so calls chain, as in
 * "Price".Field().Gt("0".Literal()).And(...). Overloads that take plain values turn them into
 * literal nodes with the matching Literal overload and then call the overload that takes an
 * expression. Nothing here keeps state or evaluates anything; the methods only put nodes together.
 */
namespace Vellavia.Expressions
{
    using System;
    using System.Data;
    using System.Linq;
    using System.Runtime.InteropServices;
    using System.Xml.Serialization;
    using Vellavia.Expressions.Model;
    
    [ComVisible(true)]
    public static class ExtensionMethods
    {
        /// <summary>
        /// Creates a field reference with no table; FromTable can qualify it afterwards.
        /// </summary>
        public static IFieldExpression Field(this System.String name)
        {
            return new FieldExpression(name);
        }

        /// <summary>
        /// The member expression is passed in as it is, and the table name is attached to it.
        /// </summary>
        public static IFieldExpression FromTable(this IMemberAccessExpression member, System.String table)
        {
            return new FieldExpression(table, member);
        }

        /// <summary>
        /// The receiver is the table and the argument is the field, so "Orders".Field("Id") builds
        /// field Id qualified by table Orders, through Field(field) and then FromTable.
        /// </summary>
        public static IFieldExpression Field(this System.String table, System.String field)
        {
            return Field(field).FromTable(table);
        }

        /// <summary>
        /// Builds a call to the function with this name, with its arguments in the given order;
        /// with no arguments the parameters array is empty.
        /// </summary>
        public static IFunctionExpression Func(this System.String name, params IExpression[] parameters)
        {
            return new FunctionExpression(name, parameters);
        }

        /// <summary>
        /// A null string gives a NullLiteralExpression instead of a string literal, so every string
        /// overload below that goes through Literal turns null into a null literal.
        /// </summary>
        public static ILiteralExpression Literal(this System.String value)
        {
            return value == null ? new NullLiteralExpression() : (ILiteralExpression)new StringLiteralExpression(value);
        }
        
        public static ILiteralExpression Literal(this System.Int32 value)
        {
            return new IntegerLiteralExpression(value);
        }
        
        public static ILiteralExpression Literal(this System.Boolean value)
        {
            return new BoolLiteralExpression(value);
        }
        
        public static ILiteralExpression Literal(this System.DateTime value)
        {
            return new DateTimeLiteralExpression(value);
        }
        
        public static IAndExpression And(this IExpression lhs, IExpression rhs)
        {
            return new AndExpression(lhs, rhs);
        }

        public static IOrExpression Or(this IExpression lhs, IExpression rhs)
        {
            return new OrExpression(lhs, rhs);
        }

        public static IEqualityExpression Eq(this IExpression lhs, IExpression rhs)
        {
            return new EqualityExpression(lhs, rhs);
        }

        public static IInequalityExpression Neq(this IExpression lhs, IExpression rhs)
        {
            return new InequalityExpression(lhs, rhs);
        }

        /// <summary>
        /// Goes through Literal, so Neq(lhs, (String)null) compares against a null literal node.
        /// </summary>
        public static IInequalityExpression Neq(this IExpression lhs, System.String value)
        {
            return Neq(lhs, value.Literal());
        }

        public static IEqualityExpression Eq(this IExpression lhs, System.Int32 value)
        {
            return Eq(lhs, value.Literal());
        }
        
        public static IEqualityExpression Eq(this IExpression lhs, System.String value)
        {
            return Eq(lhs, value.Literal());
        }
        
        public static IEqualityExpression Eq(this IExpression lhs, System.Boolean value)
        {
            return Eq(lhs, value.Literal());
        }
        
        /// <summary>
        /// Builds an IsExpression against a null literal, which is a different node from Eq with a
        /// null literal, although both are returned as IEqualityExpression.
        /// </summary>
        public static IEqualityExpression IsNull(this IExpression expr)
        {
            return new IsExpression(expr, new NullLiteralExpression());
        }

        /// <summary>
        /// Mirrors IsNull: an IsNotExpression against a null literal, returned as
        /// IInequalityExpression.
        /// </summary>
        public static IInequalityExpression NotNull(this IExpression expr)
        {
            return new IsNotExpression(expr, new NullLiteralExpression());
        }

        public static ILikeExpression Like(this IExpression lhs, IExpression rhs)
        {
            return new LikeExpression(lhs, rhs);
        }

        public static ILikeExpression Like(this IExpression lhs, System.String rhs)
        {
            return Like(lhs, rhs.Literal());
        }

        public static INotLikeExpression NotLike(this IExpression lhs, IExpression rhs)
        {
            return new NotLikeExpression(lhs, rhs);
        }

        public static INotLikeExpression NotLike(this IExpression lhs, System.String rhs)
        {
            return NotLike(lhs, rhs.Literal());
        }

        public static IGreaterThanExpression Gt(this IExpression lhs, IExpression rhs)
        {
            return new GreaterThanExpression(lhs, rhs);
        }
        
        public static IGreaterThanExpression Gt(this IExpression lhs, System.String rhs)
        {
            return Gt(lhs, rhs.Literal());
        }

        public static IGreaterThanExpression Gt(this IExpression lhs, System.DateTime rhs)
        {
            return Gt(lhs, rhs.Literal());
        }

        public static ILessThanExpression Lt(this IExpression lhs, IExpression rhs)
        {
            return new LessThanExpression(lhs, rhs);
        }

        public static ILessThanExpression Lt(this IExpression lhs, System.DateTime rhs)
        {
            return Lt(lhs, rhs.Literal());
        }

        public static IGreaterThanOrEqualExpression Gte(this IExpression lhs, IExpression rhs)
        {
            return new GreaterThanOrEqualExpression(lhs, rhs);
        }

        public static IGreaterThanOrEqualExpression Gte(this IExpression lhs, System.Int32 rhs)
        {
            return Gte(lhs, rhs.Literal());
        }

        public static IGreaterThanOrEqualExpression Gte(this IExpression lhs, System.String rhs)
        {
            return Gte(lhs, rhs.Literal());
        }

        public static IGreaterThanOrEqualExpression Gte(this IExpression lhs, System.DateTime rhs)
        {
            return Gte(lhs, rhs.Literal());
        }

        public static ILessThanOrEqualExpression Lte(this IExpression lhs, IExpression rhs)
        {
            return new LessThanOrEqualExpression(lhs, rhs);
        }

        public static ILessThanOrEqualExpression Lte(this IExpression lhs, System.Int32 rhs)
        {
            return Lte(lhs, rhs.Literal());
        }

        public static ILessThanOrEqualExpression Lte(this IExpression lhs, System.String rhs)
        {
            return Lte(lhs, rhs.Literal());
        }

        public static IInExpression In(this IExpression value, params IExpression[] values)
        {
            return new InExpression(value, values);
        }

        /// <summary>
        /// Each Int32 becomes a literal node, and Cast lets ToArray produce the IExpression[] that
        /// the InExpression constructor takes.
        /// </summary>
        public static IInExpression In(this IExpression value, params System.Int32[] values)
        {
            return new InExpression(value, values.Select(v => v.Literal()).Cast<IExpression>().ToArray());
        }
        
        /// <summary>
        /// Null entries in values become null literals through Literal.
        /// </summary>
        public static IInExpression In(this IExpression value, params System.String[] values)
        {
            return new InExpression(value, values.Select(v => v.Literal()).Cast<IExpression>().ToArray());
        }

        public static INotInExpression NotIn(this IExpression value, params IExpression[] values)
        {
            return new NotInExpression(value, values);
        }

        /// <summary>
        /// Same conversion as the Int32 In overload, but builds a NotInExpression.
        /// </summary>
        public static INotInExpression NotIn(this IExpression value, params System.Int32[] values)
        {
            return new NotInExpression(value, values.Select(v => v.Literal()).Cast<IExpression>().ToArray());
        }

        public static INotInExpression NotIn(this IExpression value, params System.String[] values)
        {
            return new NotInExpression(value, values.Select(v => v.Literal()).Cast<IExpression>().ToArray());
        }

        /// <summary>
        /// Wraps the expression under the given alias name.
        /// </summary>
        public static IAliasExpression As(this IExpression value, System.String alias)
        {
            return new AliasExpression(value, alias);
        }

        public static IParameterExpression Parameter(this System.String name)
        {
            return new ParameterExpression(name);
        }

        /// <summary>
        /// Unlike the overload above, this one passes a value to ParameterExpression together with
        /// the name.
        /// </summary>
        public static IParameterExpression Parameter(this System.String name, System.Object value)
        {
            return new ParameterExpression(name, value);
        }

        /// <summary>
        /// The target and the when clauses are passed to CaseExpression as they are.
        /// </summary>
        public static ICaseExpression Case(this IExpression target, params IWhenExpression[] cases)
        {
            return new CaseExpression(target, cases);
        }

        /// <summary>
        /// The receiver is the result and the argument is the value to match, and the constructor
        /// takes them as (value, result). IfNullFunction relies on this:
        /// name.Field().When(name.Field().NotNull()) yields the field when its not-null test
        /// matches.
        /// </summary>
        public static IWhenExpression When(this IExpression result, IExpression value)
        {
            return new WhenExpression(value, result);
        }

        /// <summary>
        /// Builds a clause with a null match value, which marks the fallback result; the cast picks
        /// the constructor overload that takes IExpression for that null.
        /// </summary>
        public static IWhenExpression Default(this IExpression result)
        {
            return new WhenExpression((IExpression)null, result);
        }

        /// <summary>
        /// Builds an AddExpression with lhs on the left and rhs on the right.
        /// </summary>
        public static IAddExpression Plus(this IExpression lhs, IExpression rhs)
        {
            return new AddExpression(lhs, rhs);
        }
    }
}
