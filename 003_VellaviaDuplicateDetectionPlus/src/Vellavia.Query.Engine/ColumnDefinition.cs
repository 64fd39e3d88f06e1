namespace Vellavia.Query.Engine
{
    #region Using Directives

    using Model;
    using System;
    using System.Text;

    #endregion // Using Directives

    /// <summary>
    /// Provides a column definition for a create table query.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(true)]
    public class ColumnDefinition : IColumnDefinition
    {
        #region Public Constructors 

        /// <summary>
        /// Creates a new ColumnDefinition.
        /// </summary>
        public ColumnDefinition()
        {
            // Columns start nullable. ToString still writes NOT NULL for primary key and identity
            // columns.
            this.Nullable = true;
        }

        /// <summary>
        /// Creates a new ColumnDefinition.
        /// </summary>
        /// <param name="columnName">The column name.</param>
        /// <param name="dataType">The data type.</param>
        public ColumnDefinition(String columnName, String dataType)
            : this()
        {
            this.ColumnName = columnName;
            this.DataType = dataType;
        }

        #endregion // Public Constructors

        #region Public Properties

        /// <summary>
        /// Gets or sets the column name.
        /// </summary>
        public String ColumnName { get; set; }

        /// <summary>
        /// Gets or sets the data type.
        /// </summary>
        public String DataType { get; set; }

        /// <summary>
        /// Gets or sets whether or not the column is the primary key.
        /// </summary>
        public Boolean PrimaryKey { get; set; }

        /// <summary>
        /// Gets or sets whether or not the column is an identity column.
        /// </summary>
        public Boolean Identity { get; set; }

        /// <summary>
        /// Gets or sets whether or not the column is nullable.
        /// </summary>
        public Boolean Nullable { get; set; }

        /// <summary>
        /// Gets or sets the create table query.
        /// </summary>
        public ICreateTable CreateTable { get; set; }

        #endregion // Public Properties

        #region Object Overrides 

        /// <summary>
        /// Returns a string representation of the column definition.
        /// </summary>
        /// <returns>A string representation of the column definition.</returns>
        public override String ToString()
        {
            var sb = new StringBuilder();
            // With no CreateTable or formatter attached, the name is written exactly as given,
            // without escaping.
            if (CreateTable?.Formatter != null)
            {
                sb.Append(CreateTable.Formatter.EscapeObjectName(this.ColumnName));
            }
            else
            {
                sb.Append(this.ColumnName);
            }

            // Without a data type, no NULL or NOT NULL clause is written. Only the name and any
            // key or identity clauses appear.
            if (!String.IsNullOrEmpty(this.DataType))
            {
                sb.Append(" ");
                sb.Append(this.DataType);

                // Example: column "Id" of type INT with PrimaryKey true renders "Id INT NOT NULL
                // PRIMARY KEY", even though Nullable is still true.
                if (this.Nullable && !this.PrimaryKey && !this.Identity)
                {
                    sb.Append(" NULL");
                }
                else
                {
                    sb.Append(" NOT NULL");
                }
            }

            if (this.PrimaryKey)
            {
                sb.Append(" PRIMARY KEY");
            }

            if (this.Identity)
            {
                // The identity keyword comes only from the formatter. Without one, Identity
                // affects nothing except forcing NOT NULL.
                if (CreateTable?.Formatter != null)
                {
                    sb.Append(" ");
                    sb.Append(CreateTable.Formatter.Identity);
                }
            }

            return sb.ToString();
        }

        #endregion // Object Overrides

        #region ICloneable Methods

        /// <summary>
        /// Clones the column definition.
        /// </summary>
        /// <returns>A clone of the column definition.</returns>
        public Object Clone()
        {
            // CreateTable is left unset on the clone. ColumnDefinitions.ToString reassigns it
            // before rendering.
            return new ColumnDefinition(this.ColumnName, this.DataType)
            {
                PrimaryKey = this.PrimaryKey,
                Identity = this.Identity,
                Nullable = this.Nullable
            };
        }

        #endregion // ICloneable Methods
    }
}
