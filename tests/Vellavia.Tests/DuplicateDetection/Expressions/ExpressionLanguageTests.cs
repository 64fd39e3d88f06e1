/*
 * Checks the expression language from text to value: each case parses with ExpressionsParser,
 * type-checks against an environment of typed fields and evaluates, or asserts the exact parse or
 * type error message. Environment supplies the fields and Evaluate chains the three steps. The
 * aggregate test reuses one environment and the same parsed expressions, changing x between
 * evaluations, so running totals carry over from one evaluation to the next.
 */
using System;
using System.Data;
using System.Globalization;
using Vellavia.Expressions;
using Vellavia.Expressions.Formatters;
using Vellavia.Expressions.Model;
using Xunit;

namespace Vellavia.Tests.DuplicateDetection.Expressions
{
    // The expression language: parsed by ExpressionsParser, checked and evaluated against an environment of fields and functions.
    // One collection with the job's tests: the expressions' static caches are not safe to fill from two threads at once.
    [Collection("Expressions")]
    public class ExpressionLanguageTests
    {
        /// <summary>
        /// A new environment is built on every call, so the aggregate test's changes to x stay in
        /// that test. The fields give an int, a string, a null string, a name containing a dot and
        /// a Uri.
        /// </summary>
        static ExpressionEnvironment Environment()
        {
            var env = new ExpressionEnvironment(false);
            env.Fields.Add(new Field("x", typeof(int), 2));
            env.Fields.Add(new Field("name", typeof(string), "Smith"));
            env.Fields.Add(new Field("nothing", typeof(string), null));
            env.Fields.Add(new Field("first.name", typeof(string), "Ann"));
            env.Fields.Add(new Field("site", typeof(Uri), new Uri("http://example.org/a")));
            return env;
        }

        static object Evaluate(string expression)
        {
            var env = Environment();
            var parsed = ExpressionsParser.Parse(expression);
            parsed.CheckTypes(env);
            return parsed.Evaluate(env);
        }

        /// <summary>
        /// 1 + 2 * 3 is 7 and 10 - 4 - 3 is 3, so * binds before + and - groups from the left. 7 /
        /// 2 is 3 on two ints but 3.5 once one side is 7.0. 2 ^ 3 ^ 2 is (2^3)^2 = 64 as a double,
        /// not 2^9 = 512. AND binds before OR, and || before ?:.
        /// </summary>
        [Theory]
        [InlineData("1 + 2 * 3", 7)]
        [InlineData("(1 + 2) * 3", 9)]
        [InlineData("10 - 4 - 3", 3)]
        [InlineData("-2 + 5", 3)]
        [InlineData("7 / 2", 3)]
        [InlineData("7.0 / 2", 3.5)]
        [InlineData("2 ^ 3 ^ 2", 64.0)]
        [InlineData("true OR false AND false", true)]
        [InlineData("1 < 2 = true", true)]
        [InlineData("!(x = 2) OR x <> 2", false)]
        [InlineData("x >= 2 ? 'a' || 'b' : 'c'", "ab")]
        public void OperatorsBindByPrecedence(string expression, object expected)
        {
            Assert.Equal(expected, Evaluate(expression));
        }

        /// <summary>
        /// Keywords match in any case. No matching WHEN and no ELSE gives null, and null AND true
        /// is still null. THEN 1.5 and ELSE 1 share the type double, so the ELSE branch yields 1.0.
        /// </summary>
        [Theory]
        [InlineData("CASE WHEN x > 1 THEN 'big' ELSE 'small' END", "big")]
        [InlineData("CASE x WHEN 1 THEN 'one' WHEN 2 THEN 'two' END", "two")]
        [InlineData("case x when 5 then 'five' end", null)]
        [InlineData("CASE WHEN x > 5 THEN true END AND x = 2", null)]
        [InlineData("CASE WHEN x > 5 THEN 1.5 ELSE 1 END", 1.0)]
        public void CaseTakesTheFirstMatchingWhen(string expression, object expected)
        {
            Assert.Equal(expected, Evaluate(expression));
        }

        /// <summary>
        /// LIKE and field names both ignore case. _ stands for one character and % for any run,
        /// even across the line break that the \n escape puts into the string.
        /// </summary>
        [Theory]
        [InlineData("x IN (1, 2, 3)", true)]
        [InlineData("x NOT IN (1, 2)", false)]
        [InlineData("name LIKE 'sm%'", true)]
        [InlineData("NAME like 'S_ith'", true)]
        [InlineData("'High St\\nLeeds' LIKE '%Leeds'", true)]
        [InlineData("name NOT LIKE '%th'", false)]
        [InlineData("nothing IS NULL AND name IS NOT NULL", true)]
        public void InLikeAndNullTests(string expression, bool expected)
        {
            Assert.Equal(expected, Evaluate(expression));
        }

        /// <summary>
        /// RoundDP(3.14159, 2) gives 3.14. ValueOrDefault turns a null string into the empty
        /// string. defined is false for the unknown y without raising the error that y + 1 gets.
        /// Name finds the field name.
        /// </summary>
        [Theory]
        [InlineData("RoundDP(3.14159, 2)", 3.14)]
        [InlineData("IfNull(nothing, name)", "Smith")]
        [InlineData("ValueOrDefault(nothing)", "")]
        [InlineData("AppendIfNotNullOrEmpty(NULL, 'x')", null)]
        [InlineData("defined(x) AND !defined(y)", true)]
        [InlineData("site.Host.ToUpper()", "EXAMPLE.ORG")]
        [InlineData("name.Length", 5)]
        [InlineData("[first.name] || ' ' || Name", "Ann Smith")]
        public void FunctionsAndFieldNames(string expression, object expected)
        {
            Assert.Equal(expected, Evaluate(expression));
        }

        /// <summary>
        /// The same parsed expressions see x = 2, 3 and 7, and results keeps only the last round:
        /// Sum 12, SumIf 3 + 7 = 10, Avg 12 / 3 = 4 as an int, and CountIf 2 (for the values 2 and
        /// 3).
        /// </summary>
        [Fact]
        public void AggregatesAccumulateOverEvaluations()
        {
            var env = Environment();
            var sum = ExpressionsParser.Parse("Sum(x)");
            var sumIf = ExpressionsParser.Parse("SumIf(x, x > 2)");
            var avg = ExpressionsParser.Parse("Avg(x)");
            var countIf = ExpressionsParser.Parse("CountIf(x < 7)");
            var results = new object[4];

            foreach (var x in new[] { 2, 3, 7 })
            {
                ((Field)env.Fields["x"]).Value = x;
                results = new[] { sum.Evaluate(env), sumIf.Evaluate(env), avg.Evaluate(env), countIf.Evaluate(env) };
            }

            Assert.Equal(new object[] { 12, 10, 4, 2 }, results);
        }

        [Theory]
        [InlineData("1 + true", "'+' is not defined for types 'Int32' and 'Boolean'")]
        [InlineData("!1", "NOT is not defined for operands of type 'Int32'")]
        [InlineData("-'a'", "- is not defined for operands of type 'String'")]
        [InlineData("CASE WHEN x > 1 THEN 1 ELSE 'a' END", "Cannot implicitly convert type 'System.Int32' to 'System.String'")]
        [InlineData("Foo(1)", "Function 'Foo' is not defined")]
        [InlineData("Round(NULL)", "Function 'Round' is not defined for arguments of type null")]
        [InlineData("Sum(name)", "Unsupported type 'String' for function 'Sum'")]
        [InlineData("y + 1", "Field 'y' is not defined")]
        public void TypeErrors(string expression, string message)
        {
            // Parse also runs inside the lambda, so each expression must parse cleanly for the
            // type error to be the exception thrown.
            var error = Assert.Throws<ExpressionTypeException>(() => ExpressionsParser.Parse(expression).CheckTypes(Environment()));

            Assert.Equal(message, error.Message);
        }

        [Theory]
        [InlineData("1 +", "Unexpected token '<EOF>'")]
        [InlineData("1 2", "Unexpected token '2'")]
        [InlineData("x IN 1", "Unexpected token '1'")]
        [InlineData("'a\\qb'", "Unrecognised escape sequence \\q")]
        public void ParseErrors(string expression, string message)
        {
            var error = Assert.Throws<ExpressionParseException>(() => ExpressionsParser.Parse(expression));

            Assert.Equal(message, error.Message);
        }

        [Fact]
        public void MultiPartFieldsCollapseIntoOneName()
        {
            // With the second argument set to true, the dotted chain, bracketed part included,
            // becomes one field expression. Its name joins every part with dots and it has no
            // children.
            var parsed = (IBinaryExpression)ExpressionsParser.Parse("contact.address.[post.town] = 'Leeds'", true);
            var field = (IFieldExpression)parsed.LHS;

            Assert.Equal("contact.address.post.town", field.FieldName);
            Assert.Empty(field.Children);
        }

        [Fact]
        public void NumbersParseTheSameInAnyCulture()
        {
            // de-DE uses a decimal comma, so reading numbers through the current culture could
            // misread 1.5. The finally block restores the old culture for later tests.
            var culture = CultureInfo.CurrentCulture;
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                Assert.Equal(3.0, Evaluate("1.5 * 2"));
            }
            finally
            {
                CultureInfo.CurrentCulture = culture;
            }
        }

        [Fact]
        public void ACloneOfACaseKeepsItsInput()
        {
            var clone = (IExpression)ExpressionsParser.Parse("CASE x WHEN 2 THEN 'two' ELSE 'other' END").Clone();

            Assert.Equal("two", clone.Evaluate(Environment()));
        }

        [Fact]
        public void AReaderEvaluatesItsExpressionsOverEachRow()
        {
            var table = new DataTable();
            table.Columns.Add("a", typeof(int));
            table.Columns.Add("b", typeof(int));
            table.Columns.Add("c", typeof(string));
            table.Rows.Add(1, 2, "x");
            table.Rows.Add(3, 4, "y");

            // The reader exposes one column per expression, not the table's three. a + b gives 3
            // and then 7, and Read returns false after the two rows.
            using var reader = new ExpressionReader(table.CreateDataReader(), new[] { ExpressionsParser.Parse("a + b") });

            Assert.Equal(1, reader.FieldCount);
            Assert.True(reader.Read());
            Assert.Equal(3, reader.GetInt32(0));
            Assert.True(reader.Read());
            Assert.Equal(7, reader.GetValue(0));
            Assert.False(reader.Read());
        }

        [Theory]
        [InlineData("name LIKE 'Sm%'", "name begins with 'Sm'")]
        [InlineData("name LIKE '%th'", "name ends with 'th'")]
        [InlineData("name LIKE '%mit%'", "name contains 'mit'")]
        [InlineData("x IN (1, 2, 3)", "x is 1, 2, or 3")]
        public void TheEnglishFormatterReadsConditions(string expression, string english)
        {
            // The position of % decides whether the condition reads as begins with, ends with or
            // contains.
            Assert.Equal(english, ExpressionsParser.Parse(expression).ToString(new EnglishExpressionFormatter()));
        }

        [Fact]
        public void IncludeFileRefusesAPathOutsideItsBaseDirectory()
        {
            var error = Assert.Throws<ArgumentException>(() => Evaluate("IncludeFile('../secret.txt')"));

            Assert.Equal("File '../secret.txt' is outside the base directory.", error.Message);
        }
    }
}
