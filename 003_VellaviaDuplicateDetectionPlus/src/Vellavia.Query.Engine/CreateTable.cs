namespace Vellavia.Query.Engine
{
    #region Using Directives

    using Model;
    using System;

    #endregion // Using Directives

    /// <summary>
    /// Provides a create table query.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(true)]
    public class CreateTable : Query, ICreateTable
    {
        #region Public Constructors 

        /// <summary>
        /// Creates a new CreateTable.
        /// </summary>
        public CreateTable()
        {
            // The list holds a back-reference to this query, so column rendering can reach its
            // Formatter.
            this.Columns = new ColumnDefinitions { CreateTable = this };
        }

        /// <summary>
        /// Creates a new CreateTable.
        /// </summary>
        /// <param name="tableName">The table name.</param>
        public CreateTable(String tableName) : this()
        {
            this.TableName = tableName;
        }

        #endregion // Public Constructors

        #region Public Properties

        /// <summary>
        /// Gets or sets the table name.
        /// </summary>
        public String TableName { get; set; }

        /// <summary>
        /// Gets the column definitions.
        /// </summary>
        public IColumnDefinitions Columns { get; }

        #endregion // Public Properties

        #region Object Overrides 

        /// <summary>
        /// Returns a string respresentation of the create table query.
        /// </summary>
        /// <returns>A string representation of the create table query.</returns>
        public override String ToString()
        {
            // The table name is inserted as given. Columns render through
            // ColumnDefinitions.ToString, for example "CREATE TABLE T(a INT NULL, b INT NOT NULL
            // PRIMARY KEY)".
            return String.Format("CREATE TABLE {0}({1})",
                this.TableName,
                this.Columns);
        }

        #endregion // Object Overrides 

        #region ICloneable

        /// <summary>
        /// Clones the CreateTable.
        /// </summary>
        /// <returns>A clone of the CreateTable.</returns>
        public override Object Clone()
        {
            var createTable = new CreateTable(this.TableName);

            foreach (var column in this.Columns)
            {
                // Each column is cloned, so edits to the copy's columns do not reach this query.
                createTable.Columns.Add((IColumnDefinition)column.Clone());
            }

            // The formatter is assigned, not cloned, so both queries use the same formatter
            // instance.
            createTable.Formatter = this.Formatter;

            return createTable;
        }

        #endregion // ICloneable
    }
}
