namespace Vellavia.Query.Engine
{
    #region Using Directives

    using Model;
    using System;
    using System.Collections.Generic;
    using System.Linq;

    #endregion // Using Directives

    /// <summary>
    /// Provides a strongly typed list of column definitions.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(true)]
    public class ColumnDefinitions : List<IColumnDefinition>, IColumnDefinitions
    {
        /// <summary>
        /// Returns a string representation of the column definitions.
        /// </summary>
        /// <returns>A string representation of the column definitions.</returns>
        public override string ToString()
        {
            // Each column is re-pointed at this list's CreateTable just before joining. This way,
            // columns added or cloned after construction still escape names with the owning
            // query's formatter.
            foreach (var columnDefinition in this)
            {
                columnDefinition.CreateTable = this.CreateTable;
            }

            return String.Join<IColumnDefinition>(", ", this);
        }

        /// <summary>
        /// Gets or sets the create table query.
        /// </summary>
        public ICreateTable CreateTable { get; set; }
    }
}
