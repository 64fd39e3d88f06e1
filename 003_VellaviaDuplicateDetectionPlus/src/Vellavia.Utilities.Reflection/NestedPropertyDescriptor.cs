/*
 * Resolves a dotted member path such as "A.B.C" into an ordered chain of property or field
 * accessors, and reads or writes the value at its end. Each step takes one index in two parallel
 * lists: Append fills one list and puts null in the other. GetValue and SetValue walk the steps in
 * order from a root instance.
 */
namespace Vellavia.Utilities.Reflection
{
   using System;
   using System.Collections.Generic;
   using System.Reflection;
   using System.Runtime.InteropServices;

   /// <summary>
   /// Reads and writes a value through a chain of nested properties and fields
   /// </summary>
   [ComVisible(true)]
   public class NestedPropertyDescriptor : ICloneable
   {
      readonly List<FastPropertyAccessor> _properties;
      readonly List<FastFieldAccessor> _fields;

      public NestedPropertyDescriptor ()
      {
         _properties = new List<FastPropertyAccessor>();
         _fields = new List<FastFieldAccessor>();
      }

      public NestedPropertyDescriptor (Type type) : this ()
      {
         PropertyType = type;
      }

      /// <summary>
      /// Each segment resolves as a public property, then as a property of one of the type's
      /// interfaces, then as a public field. The member's type becomes the type searched for the
      /// next segment.
      /// </summary>
      public NestedPropertyDescriptor (Type type, string name) : this ()
      {
         var properties = name.Split('.');

         foreach (var property in properties)
         {
            var prop = type.GetProperty(property);
            // Check also whether the property is on the interface level
            if (prop == null)
            {
               foreach (var i in type.GetInterfaces())
               {
                  prop = i.GetProperty(property);
                  if (prop != null) break;
               }
            }

            if (prop != null)
            {
               Append(prop);
               type = prop.PropertyType;
            }
            else
            {
               var fld = type.GetField(property);
               Append(fld);
               type = fld.FieldType;
            }
         }
      }

      /// <summary>
      /// The type at the end of the chain, set by the last Append or by the Type constructor.
      /// </summary>
      public Type PropertyType { get; private set; }

      public void Append (PropertyInfo property)
      {
         _properties.Add(FastPropertyAccessor.GetPropertyAccessor(property));
         _fields.Add(null);

         PropertyType = property.PropertyType;
      }

      public void Append (FieldInfo field)
      {
         _properties.Add(null);
         _fields.Add(FastFieldAccessor.GetFieldAccessor(field));

         PropertyType = field.FieldType;
      }

      public object GetValue (object instance)
      {
         // A null at any step ends the walk and returns null; an empty chain returns the instance
         // itself.
         for (var i = 0; i < _properties.Count; i++)
         {
            if (_properties[i] != null) instance = _properties[i].GetValue(instance);
            else instance = _fields[i].GetValue(instance);
            if (instance == null) break;
         }

         return instance;
      }

      public void SetValue (object instance, object value)
      {
         // Only the final member is written, so the chain needs at least one step.
         for (var i = 0; i < _properties.Count - 1; i++)
         {
            if (_properties[i] != null) instance = _properties[i].GetValue(instance);
            else instance = _fields[i].GetValue(instance);
         }

         if (_properties[_properties.Count - 1] != null)
            _properties[_properties.Count - 1].SetValue(instance, value);
         else _fields[_fields.Count - 1].SetValue(instance, value);
      }

      public object Clone ()
      {
         // The clone gets new lists that hold the same accessor objects, so appending to either
         // descriptor leaves the other unchanged.
         var output = new NestedPropertyDescriptor(PropertyType);
         foreach (var item in _properties)
         {
            output._properties.Add(item);
         }

         foreach (var item in _fields)
         {
            output._fields.Add(item);
         }

         return output;
      }
   }
}
