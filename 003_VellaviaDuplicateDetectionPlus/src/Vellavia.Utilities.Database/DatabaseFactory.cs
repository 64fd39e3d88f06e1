using System;
using System.Data;
using System.Runtime.InteropServices;

namespace Vellavia.Utilities.Database
{
    /// <summary>
    /// Helpers for building database commands whatever the provider.
    /// </summary>
    [ComVisible(true)]
    public static class DatabaseFactory
    {
        /// <summary>
        /// Adds a parameter with the given name and value to the command; a null value is sent as DBNull.
        /// </summary>
        public static void AddParameter(IDbCommand command, string name, object value)
        {
            // The command creates the parameter, so it has the provider's own type.
            var parameter = command.CreateParameter();
            parameter.ParameterName = name;
            // For ADO.NET providers a null Value is not SQL NULL, and DBNull.Value is what sends
            // NULL.
            parameter.Value = value ?? DBNull.Value;
            command.Parameters.Add(parameter);
        }
    }
}
