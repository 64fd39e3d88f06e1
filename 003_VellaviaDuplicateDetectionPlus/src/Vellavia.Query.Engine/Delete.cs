namespace Vellavia.Query.Engine
{
    #region Using Directives

    using Vellavia.Expressions.Model;
    using Model;
    using System;
    using System.Data;
    using System.Text;

    #endregion // Using Directives

    /// <summary>
    /// Provides a delete query.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(true)]
    public class Delete : Query, IDelete
    {
        #region Public Constructors 

        /// <summary>
        /// Creates a new Delete.
        /// </summary>
        public Delete()
        {
        }

        /// <summary>
        /// Creates a new Delete.
        /// </summary>
        /// <param name="name">The name.</param>
        public Delete(String name)
        {
            // Does not chain to the parameterless constructor. Anything set there would be skipped
            // here.
            this.TableName = name;
        }

        #endregion // Public Constructors

        #region Public Properties

        /// <summary>
        /// Gets or sets the table name.
        /// </summary>
        public String TableName { get; set; }

        /// <summary>
        /// Gets or sets the filter.
        /// </summary>
        public IExpression Filter { get; set; }

        #endregion // Public Properties

        #region Query Overrides

        /// <summary>
        /// Creates an IDbCommand for the query, adding any parameters.
        /// </summary>
        /// <param name="connection">The connection.</param>
        /// <returns></returns>
        protected override IDbCommand CreateCommand(IDbConnection connection)
        {
            // The Filter is the only source of parameters for a delete.
            var command = base.CreateCommand(connection);
            AddParameters(command, this.Filter);
            return command;
        }

        #endregion // Query Overrides

        #region Object Overrides 

        /// <summary>
        /// Returns a string representation of the delete query.
        /// </summary>
        /// <returns>A string representation of the delete query.</returns>
        public override String ToString()
        {
            var sb = new StringBuilder();
            sb.Append("DELETE FROM ");
            sb.Append(this.TableName);

            // With no Filter the statement is "DELETE FROM T", which removes every row in the
            // table.
            if (this.Filter != null)
            {
                sb.Append(" WHERE ");
                sb.Append(this.Filter);
            }

            return sb.ToString();
        }

        #endregion // Object Overrides

        #region ICloneable 

        /// <summary>
        /// Clones the delete.
        /// </summary>
        /// <returns>A clone of the delete</returns>
        public override Object Clone()
        {
            var delete = new Delete(this.TableName);

            if (this.Filter != null)
            {
                // The filter is cloned, so changing the copy's filter leaves this query's filter
                // as it is.
                delete.Filter = (IExpression)this.Filter.Clone();
            }

            // The formatter is assigned, not cloned, so both deletes use the same formatter
            // instance.
            delete.Formatter = this.Formatter;

            return delete;
        }

        #endregion // ICloneable 
    }
}
