/*
 * Field backed by a reflected property on a target, or on no target for a static property. Name
 * and type come from the property. Value calls the accessor obtained at construction on every
 * read, so it returns the property's current value.
 */
using System;
using System.Reflection;
using System.Runtime.InteropServices;
using Vellavia.Expressions.Model;
using Vellavia.Utilities.Reflection;

namespace Vellavia.Expressions
{
    [ComVisible(true)]
    public class ObjectField : IEnvironmentField
    {
        private readonly PropertyInfo _property;
        private readonly FastPropertyAccessor _accessor;
        private readonly object _target;

        public ObjectField(object target, PropertyInfo property)
        {
            _property = property;
            _accessor = FastPropertyAccessor.GetPropertyAccessor(property);
            _target = target;
        }

        public string Name => _property.Name;

        public object Value => _accessor.GetValue(_target);

        public Type FieldType => _property.PropertyType;
    }
}
