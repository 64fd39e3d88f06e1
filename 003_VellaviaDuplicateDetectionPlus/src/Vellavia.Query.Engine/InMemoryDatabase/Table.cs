/*
 * Holds a named in-memory table: its column definitions and a list of rows. LoadRow turns each row
 * of strings into an expression environment of typed fields.
 */
using System;
using System.Data;
using System.Collections.Generic;
using System.Runtime.InteropServices;

using Vellavia.Utilities;
using Vellavia.Utilities.Reflection;

namespace Vellavia.Query.Engine.InMemoryDatabase
{
    [ComVisible(true)]
    public class Table
    {
        public Table(string name, Column[] columns)
        {
            Name = name;
            Columns = columns;
            Rows = new List<Expressions.Model.IExpressionEnvironment>();
        }

        public string Name { get; }
        /// <summary>
        /// Set this before loading rows; it makes Columns[0] an identity column that LoadRow fills
        /// in itself.
        /// </summary>
        public bool UsesIdentityColumn { get; set; }
        public Column[] Columns { get; }
        public List<Expressions.Model.IExpressionEnvironment> Rows { get; }

        public void LoadRow(string[] rowData)
        {
            var row = new Expressions.ExpressionEnvironment(false);

            var offset = 0;
            if (UsesIdentityColumn)
            {
                // The identity value is 1-based and comes from the current row count, so the third
                // row loaded gets 3.
                row.Fields.Add(new Expressions.Field(Columns[0].Name, typeof(int), Rows.Count + 1));
                offset = 1;
            }

            // rowData[i] maps to Columns[i + offset], so with an identity column and 4 columns
            // rowData needs 3 items; fewer throws IndexOutOfRangeException, and extras are
            // ignored.
            for (var i = 0; i < Columns.Length - offset; i++)
            {
                row.Fields.Add(new Expressions.Field(Columns[i + offset].Name, Columns[i + offset].Type, TypeConverter.ChangeType(rowData[i], Columns[i + offset].Type)));
            }
            Rows.Add(row);
        }
    }
}
