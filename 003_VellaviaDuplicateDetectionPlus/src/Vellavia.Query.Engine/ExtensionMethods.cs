namespace Vellavia.Query.Engine
{
    #region Using Directives

    using Vellavia.Expressions;
    using Vellavia.Expressions.Model;
    using Model;
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Data;
    using System.Linq;

    #endregion // Using Directives

    /// <summary>
    /// Provides extension methods for use with the library.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(true)]
    public static class ExtensionMethods
    {
        #region Data Source Functions

        /// <summary>
        /// Returns a new instance of the table class.
        /// </summary>
        /// <param name="name">The table name.</param>
        /// <returns>A table.</returns>
        public static ITable Table(this String name)
        {
            // Each call creates a new Table. The chained setters below change that instance and
            // return it.
            return new Table(name);
        }

        /// <summary>
        /// Sets the alias of a table after creation.
        /// </summary>
        /// <param name="table">The table.</param>
        /// <param name="alias">The alias.</param>
        /// <returns>The updated table.</returns>
        public static ITable As(this ITable table, String alias)
        {
            // Changes the table in place and returns it, so every reference to this table sees the
            // alias.
            table.Alias = alias;
            return table;
        }

        /// <summary>
        /// Specifies that a table should NOT LOCK.
        /// </summary>
        /// <param name="table">The table.</param>
        /// <returns>A table.</returns>
        public static ITable NoLock(this ITable table)
        {
            // Changes the table in place, like As.
            table.NoLock = true;
            return table;
        }

        /// <summary>
        /// Returns an inner join between two data sources.
        /// </summary>
        /// <param name="lhs">The left hand source.</param>
        /// <param name="rhs">The right hand source.</param>
        /// <returns>An inner join.</returns>
        public static IJoin InnerJoin(this IDataSource lhs, IDataSource rhs)
        {
            // The join key starts null and is supplied later with On.
            return new Join(lhs, rhs, null);
        }

        /// <summary>
        /// Returns an inner join between two data sources.
        /// </summary>
        /// <param name="lhs">The left hand source.</param>
        /// <param name="rhs">The right hand source.</param>
        /// <returns>An inner join.</returns>
        public static IJoin InnerJoin(this IDataSource lhs, String rhs)
        {
            // The string overload wraps the name in a new Table with no alias.
            return lhs.InnerJoin(rhs.Table());
        }

        /// <summary>
        /// Returns a left outer join between two data sources.
        /// </summary>
        /// <param name="lhs">The left hand source.</param>
        /// <param name="rhs">The right hand source.</param>
        /// <returns>A left outer join.</returns>
        public static IJoin LeftOuterJoin(this IDataSource lhs, IDataSource rhs)
        {
            // The join key starts null, as with InnerJoin.
            return new Join(lhs, rhs, null, JoinMethod.LeftOuter);
        }

        /// <summary>
        /// Returns a left outer join between two data sources.
        /// </summary>
        /// <param name="lhs">The left hand source.</param>
        /// <param name="rhs">The right hand source.</param>
        /// <returns>A left outer join.</returns>
        public static IJoin LeftOuterJoin(this IDataSource lhs, String rhs)
        {
            return lhs.LeftOuterJoin(rhs.Table());
        }

        /// <summary>
        /// Sets the join key of a join after creation.
        /// </summary>
        /// <param name="join">The join.</param>
        /// <param name="joinKey">The join key.</param>
        /// <returns>The updated join.</returns>
        public static IJoin On(this IJoin join, IExpression joinKey)
        {
            // Replaces any earlier join key instead of combining with it.
            join.JoinKey = joinKey;
            return join;
        }

        /// <summary>
        /// Specifies an expression should be sorted in an ascending manner.
        /// </summary>
        /// <param name="expr">The expression.</param>
        /// <returns>A sort.</returns>
        public static ISort Asc(this IExpression expr)
        {
            return new Sort(expr, ListSortDirection.Ascending);
        }

        /// <summary>
        /// Specifies an expression should be sorted in an descending manner.
        /// </summary>
        /// <param name="expr">The expression.</param>
        /// <returns>A sort.</returns>
        public static ISort Desc(this IExpression expr)
        {
            return new Sort(expr, ListSortDirection.Descending);
        }

        #endregion // Data Source Functions

        #region Select Functions 

        /// <summary>
        /// Specifies the data source for a select query after construction.
        /// </summary>
        /// <param name="qry">The query.</param>
        /// <param name="src">The data source.</param>
        /// <returns>The updated select query.</returns>
        public static ISelectQuery From(this ISelectQuery qry, IDataSource src)
        {
            // Replaces any earlier data source.
            qry.DataSource = src;
            return qry;
        }

        /// <summary>
        /// Specifies a filter for a select query after construction.
        /// </summary>
        /// <param name="qry">The query.</param>
        /// <param name="filter">The filter.</param>
        /// <returns>The updated select query.</returns>
        public static ISelectQuery Where(this ISelectQuery qry, IExpression filter)
        {
            // Replaces any earlier filter instead of AND-ing with it. Pass the whole condition in
            // one call.
            qry.Filter = filter;
            return qry;
        }

        /// <summary>
        /// Specifies a union query for a select query after construction.
        /// </summary>
        /// <param name="qry">The query.</param>
        /// <param name="unionQry">The union query.</param>
        /// <returns>The updated select query.</returns>
        public static ISelectQuery Union(this ISelectQuery qry, ISelectQuery unionQry)
        {
            // Only one union query is held. A second call replaces the first.
            qry.Union = unionQry;
            return qry;
        }

        /// <summary>
        /// Adds one or more expressions to the groups list for a select query.
        /// </summary>
        /// <param name="qry">The query.</param>
        /// <param name="groups">The group expressions.</param>
        /// <returns>The updated select query.</returns>
        public static ISelectQuery GroupBy(this ISelectQuery qry, params IExpression[] groups)
        {
            // Appends in argument order. Repeated calls accumulate, and duplicates are kept.
            foreach (var group in groups)
            {
                qry.Groups.Add(group);
            }

            return qry;
        }

        /// <summary>
        /// Adds one or more expressions to the sort order for a select query.
        /// </summary>
        /// <param name="qry">The query.</param>
        /// <param name="sorts">The sort expressions.</param>
        /// <returns>The updated select query.</returns>
        public static ISelectQuery OrderBy(this ISelectQuery qry, params ISort[] sorts)
        {
            // Argument order is sort priority: the first sort is the primary key. Repeated calls
            // append after existing sorts.
            foreach (var sort in sorts)
            {
                qry.Sorts.Add(sort);
            }

            return qry;
        }

        /// <summary>
        /// Specifies custom options to be included when executing the query using SQL Server syntax.
        /// </summary>
        /// <param name="qry">The query.</param>
        /// <param name="options">A string containing valid SQL Server options.</param>
        /// <returns>The updated select query.</returns>
        public static ISelectQuery WithCustomSqlServerOptions(this ISelectQuery qry, String options)
        {
            // Replaces whatever formatter the query had. Whichever of this, ForProvider or
            // ForConnection is called last decides the formatter.
            qry.Formatter = new SqlServerFormatter
            {
                CustomOptions = options
            };

            return qry;
        }

        /// <summary>
        /// Specifies a limit on the number of records to return in a select query.
        /// </summary>
        /// <param name="qry">The query.</param>
        /// <param name="limit">The number of records to return.</param>
        /// <returns>The updated select query.</returns>
        public static ISelectQuery Limit(this ISelectQuery qry, Int32 limit)
        {
            // Stored as given, with no check on the range here.
            qry.Limit = limit;
            return qry;
        }

        /// <summary>
        /// Specifies an offset into the query results to return in a select query.
        /// </summary>
        /// <param name="qry">The query.</param>
        /// <param name="skip">The number of records to skip.</param>
        /// <returns>The updated select query.</returns>
        public static ISelectQuery Skip(this ISelectQuery qry, Int32 skip)
        {
            // Stored as given, with no check on the range here.
            qry.Skip = skip;
            return qry;
        }

        /// <summary>
        /// Specifies whether or not a select query should return only distinct values.
        /// </summary>
        /// <param name="qry">The query.</param>
        /// <returns>The updated select query.</returns>
        public static ISelectQuery Distinct(this ISelectQuery qry)
        {
            // Only sets the flag. These extensions give no way to clear it again.
            qry.Distinct = true;
            return qry;
        }

        #endregion // Select Functions 

        #region Update Functions

        /// <summary>
        /// Adds one or more column values to an update query.
        /// </summary>
        /// <param name="qry">The query.</param>
        /// <param name="values">The column values.</param>
        /// <returns>The updated update query.</returns>
        public static IUpdate Set(this IUpdate qry, params IColumnValue[] values)
        {
            foreach (var value in values)
            {
                // Appends. Repeated calls accumulate, and the same column can be added twice.
                qry.Values.Add(value);
            }

            return qry;
        }

        /// <summary>
        /// Returns a column value of a specific column to be set to a value.
        /// </summary>
        /// <param name="column">The column.</param>
        /// <param name="value">The value.</param>
        /// <returns>A column value.</returns>
        public static IColumnValue To(this String column, IExpression value)
        {
            return new ColumnValue(column, value);
        }

        /// <summary>
        /// Returns a column value of a specific column to be set to a value.
        /// </summary>
        /// <param name="column">The column.</param>
        /// <param name="value">The value.</param>
        /// <returns>A column value.</returns>
        public static IColumnValue To(this String column, Boolean value)
        {
            // The Boolean is wrapped with Literal, so it becomes an expression like the
            // IExpression overload.
            return new ColumnValue(column, value.Literal());
        }

        /// <summary>
        /// Returns a column value of a specific column to be set to a value.
        /// </summary>
        /// <param name="column">The column.</param>
        /// <param name="value">The value.</param>
        /// <returns>A column value.</returns>
        public static IColumnValue To(this String column, String value)
        {
            // The string is wrapped with Literal, so it is a value, not a column reference.
            return new ColumnValue(column, value.Literal());
        }

        /// <summary>
        /// Specifies a filter for an update query.
        /// </summary>
        /// <param name="qry">The query.</param>
        /// <param name="filter">The filter.</param>
        /// <returns>The updated update query.</returns>
        public static IUpdate Where(this IUpdate qry, IExpression filter)
        {
            // Replaces any earlier filter instead of combining with it.
            qry.Filter = filter;
            return qry;
        }

        #endregion // Update Functions

        #region Insert Functions 

        /// <summary>
        /// Adds one or more field names to an insert query.
        /// </summary>
        /// <param name="qry">The query.</param>
        /// <param name="fields">The field names.</param>
        /// <returns>The updated insert query.</returns>
        public static IInsert Fields(this IInsert qry, params String[] fields)
        {
            // Replaces the column list with this array, unlike Values, which appends. Calling it
            // twice keeps only the last names.
            qry.Columns = fields;
            return qry;
        }

        /// <summary>
        /// Adds one or more values to an insert query.
        /// </summary>
        /// <param name="qry">The query.</param>
        /// <param name="values">The values.</param>
        /// <returns>The updated insert query.</returns>
        public static IInsert Values(this IInsert qry, params IExpression[] values)
        {
            foreach (var value in values)
            {
                // Appends, so repeated calls build one longer value list. Its count is not checked
                // against Columns here.
                qry.Values.Add(value);
            }

            return qry;
        }

        /// <summary>
        /// Adds one or more values to an insert query.
        /// </summary>
        /// <param name="qry">The query.</param>
        /// <param name="values">The values.</param>
        /// <returns>The updated insert query.</returns>
        public static IInsert Values(this IInsert qry, IEnumerable<IExpression> values)
        {
            // ToArray enumerates a lazy sequence exactly once before the values are added.
            return qry.Values(values.ToArray());
        }

        #endregion // Insert Functions 

        #region Query Functions

        /// <summary>
        /// Specifies a database provider for a query.
        /// </summary>
        /// <param name="qry">The query.</param>
        /// <param name="providerName">The provider name.</param>
        /// <returns>The updated query.</returns>
        public static T ForProvider<T>(this T qry, String providerName) where T : IQuery
        {
            // The generic T keeps the caller's concrete query type, so the fluent chain can
            // continue. Replaces any earlier formatter.
            qry.Formatter = Query.FormatterForProvider(providerName);
            return qry;
        }

        /// <summary>
        /// Specifies a database connection for a query.
        /// </summary>
        /// <param name="qry">The query.</param>
        /// <param name="connection">The connection.</param>
        /// <returns>The updated query.</returns>
        public static T ForConnection<T>(this T qry, IDbConnection connection) where T : IQuery
        {
            // Replaces any earlier formatter, including one set by WithCustomSqlServerOptions.
            qry.Formatter = Query.FormatterForConnection(connection);
            return qry;
        }

        #endregion // Query Functions
    }
}
