/*
 * Simple named field with a fixed declared type and a settable value. The two-argument constructor
 * leaves Value null, and nothing here checks that a value matches the type.
 */
using System;
using System.Runtime.InteropServices;
using Vellavia.Expressions.Model;

namespace Vellavia.Expressions
{
    [ComVisible(true)]
    public class Field : IEnvironmentField
    {
        public Field(string name, Type type)
        {
            Name = name;
            FieldType = type;
        }

        public Field(string name, Type type, object value) : this(name, type)
        {
            Value = value;
        }

        #region Implementation of IEnvironmentField

        public string Name { get; }
        public object Value { get; set; }
        public Type FieldType { get; }

        #endregion
    }
}
