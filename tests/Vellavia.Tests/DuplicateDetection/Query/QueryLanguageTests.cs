/*
 * Checks the sort language by ordering Person objects through parsed sort keys and SortComparer,
 * and checks the select, create, insert, update and delete parsers. Select queries are run and
 * described by an in-memory Database of two small tables. The SQL Server and MySQL formatters are
 * checked on the text they write, including paging with Skip and Limit. Tests that expect parse
 * errors check the exception type.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Vellavia.Expressions;
using Vellavia.Expressions.Model;
using Vellavia.Query.Engine;
using Vellavia.Query.Engine.InMemoryDatabase;
using Xunit;

namespace Vellavia.Tests.DuplicateDetection.Query
{
    // The query and sort language: QueriesParser parses the statements (the expressions in them by the expression
    // parser), sorts order objects through their expression environments, the in-memory database runs select queries
    // and the formatters write them as SQL.
    [Collection("Expressions")]
    public class QueryLanguageTests
    {
        /// <summary>
        /// Sort expressions read these properties by name through ObjectExpressionEnvironment.
        /// </summary>
        public class Person
        {
            public string Name { get; set; }
            public string Town { get; set; }
            public int Age { get; set; }
        }

        /// <summary>
        /// Bob and Di tie on Age 30, Ann and Cy share the town Leeds, and Di has a null Town, so
        /// the sort cases reach tie-breaking and null ordering.
        /// </summary>
        static readonly Person Ann = new Person { Name = "Ann", Town = "Leeds", Age = 40 };
        static readonly Person Bob = new Person { Name = "Bob", Town = "York", Age = 30 };
        static readonly Person Cy = new Person { Name = "Cy", Town = "Leeds", Age = 25 };
        static readonly Person Di = new Person { Name = "Di", Town = null, Age = 30 };

        /// <summary>
        /// Traces: "Age" gives 25, 30, 30, 40, and Bob stays before Di as in the input; in "Age
        /// &gt; 28, Name DESC" false sorts first (Cy), then the true group falls by name; "Town"
        /// puts null Di first, and "Town DESC" puts her last.
        /// </summary>
        [Theory]
        [InlineData("Age", "Cy Bob Di Ann")]
        [InlineData("Age DESC, Name", "Ann Bob Di Cy")]
        [InlineData("Town, Age DESC", "Di Ann Cy Bob")]
        [InlineData("Town DESC, [Name] ASC", "Bob Ann Cy Di")]
        [InlineData("Age > 28, Name DESC", "Cy Di Bob Ann")]
        public void ParseSortsOrdersByEachKeyInTurn(string sort, string expected)
        {
            var people = new[] { Ann, Bob, Cy, Di };

            // The OrderBy overload takes the parsed sort keys directly, not a key selector.
            var sorted = people.OrderBy(QueriesParser.ParseSorts(sort));

            Assert.Equal(expected, string.Join(" ", sorted.Select(p => p.Name)));
        }
   
        /// <summary>
        /// Compare(Di, Bob): Age ties at 0; Name breaks the tie, positive ascending and negative
        /// descending; Di's null Town sorts before York, and the sign flips under DESC.
        /// </summary>
        [Theory]
        [InlineData("Age", 0)]
        [InlineData("Age, Name", 1)]
        [InlineData("Age, Name DESC", -1)]
        [InlineData("Town", -1)]
        [InlineData("Town DESC", 1)]
        public void SortComparerBreaksTiesOnTheNextKeyAndPutsNullsFirst(string sort, int expected)
        {
            // The factory wraps each Person in an ObjectExpressionEnvironment, so the parsed
            // expressions are evaluated against its properties.
            var comparer = new SortComparer<Person>(QueriesParser.ParseSorts(sort), p => new ObjectExpressionEnvironment(p));

            Assert.Equal(expected, Math.Sign(comparer.Compare(Di, Bob)));
        }

        [Fact]
        public void OrderByTakesTheSameItemTwice()
        {
            // The same object given twice is kept twice, at its place in the order.
            var sorted = new[] { Bob, Cy, Bob }.OrderBy(QueriesParser.ParseSorts("Age DESC"));

            Assert.Equal(new[] { Bob, Bob, Cy }, sorted);
        }

        /// <summary>
        /// A doubled direction, a trailing comma, an unfinished expression and empty text are each
        /// refused by the parser.
        /// </summary>
        [Theory]
        [InlineData("Age ASC DESC")]
        [InlineData("Age,")]
        [InlineData("Age + ")]
        [InlineData("")]
        public void ParseSortsRefusesTextThatIsNotASortList(string sort)
        {
            Assert.Throws<Antlr4.Runtime.Misc.ParseCanceledException>(() => QueriesParser.ParseSorts(sort));
        }

        /// <summary>
        /// id is IDENTITY(1,1), so each LoadRow supplies only name, town and age, and the ids 1 to
        /// 4 follow load order; towns has no Hull row, so Di matches no town.
        /// </summary>
        static Database PeopleAndTowns()
        {
            var db = new Database();
            var people = db.Add(QueriesParser.ParseCreateTable("CREATE TABLE people (id int IDENTITY(1,1) PRIMARY KEY, name nvarchar(50) NOT NULL, town varchar(20) NULL, age int)"));
            people.LoadRow(new[] { "Ann", "Leeds", "40" });
            people.LoadRow(new[] { "Bob", "York", "30" });
            people.LoadRow(new[] { "Cy", "Leeds", "25" });
            people.LoadRow(new[] { "Di", "Hull", "30" });
            // The lower-case statement with a trailing semicolon parses as the upper-case one
            // above does.
            var towns = db.Add(QueriesParser.ParseCreateTable("create table towns (town varchar(20), county varchar(30));"));
            towns.LoadRow(new[] { "Leeds", "West Yorkshire" });
            towns.LoadRow(new[] { "York", "North Yorkshire" });
            return db;
        }

        /// <summary>
        /// Age &gt; 26 drops Cy, and the order by age then name gives Ann, Bob, Di; the left join
        /// leaves Di's county empty, while the inner join drops her before the LIKE filter.
        /// </summary>
        [Theory]
        [InlineData("SELECT id, name, UPPER(town) AS t FROM people WHERE age > 26 ORDER BY age DESC, name", "1,Ann,LEEDS|2,Bob,YORK|4,Di,HULL")]
        [InlineData("SELECT p.name, t.county FROM people p LEFT OUTER JOIN towns AS t ON p.town = t.town ORDER BY p.name", "Ann,West Yorkshire|Bob,North Yorkshire|Cy,West Yorkshire|Di,")]
        [InlineData("select p.name, t.county from people p inner join towns t on p.town = t.town where t.county like 'West%';", "Ann,West Yorkshire|Cy,West Yorkshire")]
        public void InMemoryDatabaseRunsASelectQuery(string query, string expected)
        {
            var rows = PeopleAndTowns().ExecuteReader(QueriesParser.ParseSelectQuery(query));

            // Each row's values are joined with commas and the rows with "|", so a null value
            // shows as nothing between separators.
            Assert.Equal(expected, string.Join("|", rows.Select(row => string.Join(",", row))));
        }

        [Fact]
        public void InMemoryDatabaseDescribesTheColumnsOfAQuery()
        {
            // id and name are non-nullable from their declarations, UPPER(town) gives nullable
            // nvarchar(max), and the unnamed literal takes the name Field4 from its position and
            // nvarchar(3) from its length.
            var columns = PeopleAndTowns().GetQuerySchema(QueriesParser.ParseSelectQuery("SELECT id, name, UPPER(town) AS t, 'abc' FROM people"));

            Assert.Equal("id int False|name nvarchar(50) False|t nvarchar(max) True|Field4 nvarchar(3) True",
                string.Join("|", columns.Select(c => c.ColumnName + " " + c.DataType + " " + c.Nullable)));
        }

        [Fact]
        public void InMemoryDatabaseOffersOnlyTheTsqlFunctions()
        {
            var query = QueriesParser.ParseSelectQuery("SELECT ToString() FROM people");

            // Functions are resolved when the rows are read, so ToList is needed for the error to
            // surface.
            var ex = Assert.Throws<ExpressionTypeException>(() => PeopleAndTowns().ExecuteReader(query).ToList());
            Assert.Equal("Function 'ToString' is not defined", ex.Message);
        }

        /// <summary>
        /// SQL Server quotes names with brackets and MySQL with backticks; true becomes 1, every
        /// LIKE gets an escape clause, and MySQL turns TOP 5 into a trailing LIMIT 5.
        /// </summary>
        [Theory]
        [InlineData("SELECT name, true FROM [select] WHERE name LIKE 'A%' ORDER BY name DESC",
            "SELECT name, 1 FROM [select] WHERE name LIKE 'A%' ESCAPE '\\' ORDER BY name DESC",
            "SELECT name, 1 FROM `select` WHERE name LIKE 'A%' ESCAPE '\\\\' ORDER BY name DESC")]
        [InlineData("SELECT DISTINCT TOP 5 a FROM t UNION ALL SELECT b FROM [key] WHERE b LIKE 'x'",
            "SELECT DISTINCT TOP 5 a FROM t UNION ALL SELECT b FROM [key] WHERE b LIKE 'x' ESCAPE '\\'",
            "SELECT DISTINCT a FROM t UNION ALL SELECT b FROM `key` WHERE b LIKE 'x' ESCAPE '\\\\' LIMIT 5")]
        public void FormattersWriteTheQueryInTheirSql(string query, string sqlServer, string mySql)
        {
            Assert.Equal(sqlServer, new SqlServerFormatter().Format(QueriesParser.ParseSelectQuery(query)));
            Assert.Equal(mySql, new MySqlFormatter().Format(QueriesParser.ParseSelectQuery(query)));
        }

        [Fact]
        public void SkippedRowsAreLeftOutOfTheRowNumberRange()
        {
            // Skip 10 with Limit 5 asks for rows 11 to 15 of the ordered result.
            var query = QueriesParser.ParseSelectQuery("SELECT name FROM people ORDER BY name");
            query.Skip = 10;
            query.Limit = 5;

            // SQL Server pages by row number over the ordered query, while MySQL writes LIMIT as
            // offset, count, here 10,5.
            Assert.EndsWith("AS seq WHERE seq.rownum BETWEEN 11 and 15", new SqlServerFormatter().Format(query));
            Assert.EndsWith("AS seq WHERE seq.rownum BETWEEN 11 and 15 ORDER BY name ASC", query.ToString());
            Assert.EndsWith("ORDER BY name ASC LIMIT 10,5", new MySqlFormatter().Format(query));
        }

        /// <summary>
        /// Create moves IDENTITY after PRIMARY KEY and adds NOT NULL, insert turns true into 1, and
        /// delete gains FROM and parenthesised conditions.
        /// </summary>
        [Theory]
        [InlineData("create", "CREATE TABLE t (id int IDENTITY(1,1) PRIMARY KEY, [select] decimal(10, 2) NOT NULL, c varchar(max) NULL)",
            "CREATE TABLE t(id int NOT NULL PRIMARY KEY IDENTITY(1,1), [select] decimal(10, 2) NOT NULL, c varchar(max) NULL)")]
        [InlineData("insert", "insert into people (name, age) values (@name, true);", "INSERT INTO people (name, age) VALUES (@name, 1)")]
        [InlineData("update", "UPDATE people SET name = 'A''s', age = age + 1 WHERE id = 1", "UPDATE people SET name = 'A''s', age = age + 1 WHERE id = 1")]
        [InlineData("delete", "DELETE people WHERE age < 18 AND town IS NULL", "DELETE FROM people WHERE (age < 18) AND (town IS null)")]
        public void ParsesTheOtherStatements(string statement, string text, string expected)
        {
            Vellavia.Query.Engine.Model.IQuery query =
                statement == "create" ? QueriesParser.ParseCreateTable(text)
                : statement == "insert" ? QueriesParser.ParseInsert(text)
                : statement == "update" ? QueriesParser.ParseUpdate(text)
                : QueriesParser.ParseDelete(text);

            // The SqlClient provider name gives the SQL Server form of each statement.
            Assert.Equal(expected, query.ForProvider("System.Data.SqlClient").ToString());
        }

        /// <summary>
        /// TOP together with LIMIT parses but is refused as a FormatException, while an unfinished
        /// FROM fails in the parser itself.
        /// </summary>
        [Theory]
        [InlineData("SELECT TOP 1 a FROM t LIMIT 2", typeof(FormatException))]
        [InlineData("SELECT a FROM", typeof(Antlr4.Runtime.Misc.ParseCanceledException))]
        public void ParseSelectQueryRefusesABadQuery(string query, Type exception)
        {
            // Assert.IsType requires the exact exception type, not a derived one.
            Assert.IsType(exception, Record.Exception(() => QueriesParser.ParseSelectQuery(query)));
        }
    }
}
