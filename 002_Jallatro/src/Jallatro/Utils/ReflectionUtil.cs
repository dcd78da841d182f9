/*
 * Reads and writes object members by name through reflection. The by-name methods look for a
 * public field first and only then a public property, so a field wins if both share a name. A name
 * matching neither logs a warning rather than throwing. Two helpers produce a member's default
 * value and a copy of a value.
 */
using Parse;
using Jallatro.Data.Config;
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace Jallatro.Utils
{
    public class ReflectionUtil
    {
        /// <summary>
        /// obj must not be null, since its runtime type is read first. Returns null when no member
        /// matches.
        /// </summary>
        public static Type GetFieldOrPropertyType(object obj, string fieldOrPropertyName)
        {
            Type type = null;
            Type myType = obj.GetType();
            FieldInfo myField = myType.GetField(fieldOrPropertyName);
            if (myField != null)
            {
                type = myField.FieldType;
            }
            else
            {
                PropertyInfo prop = obj.GetType().GetProperty(fieldOrPropertyName);
                if (prop != null)
                {
                    type = prop.PropertyType;
                }
                else
                {
                    Debug.LogWarning(fieldOrPropertyName + " does not exist on " + obj);
                }
            }

            return type;
        }

        /// <summary>
        /// suppressDebug only silences the warning. A missing member still returns null, which
        /// callers cannot tell apart from a member that holds null.
        /// </summary>
        public static object GetFieldOrPropertyValue(object obj, string fieldOrPropertyName, bool suppressDebug = false)
        {
            object value = null;
            Type myType = obj.GetType();
            FieldInfo myField = myType.GetField(fieldOrPropertyName);
            if (myField != null)
            {
                value = myField.GetValue(obj);
            }
            else
            {
                PropertyInfo prop = obj.GetType().GetProperty(fieldOrPropertyName);
                if (prop != null)
                {
                    value = prop.GetValue(obj, null);
                }
                else
                {
                    if (!suppressDebug)
                    {
                        Debug.LogWarning(fieldOrPropertyName + " does not exist on " + obj);
                    }
                }
            }

            return value;
        }

        public static void SetFieldOrPropertyValue(object obj, string fieldOrPropertyName, object value)
        {
            Type myType = obj.GetType();
            FieldInfo myField = myType.GetField(fieldOrPropertyName);
            if (myField != null)
            {
                myField.SetValue(obj, value);
            }
            else
            {
                PropertyInfo prop = myType.GetProperty(fieldOrPropertyName);
                if (prop != null)
                {
                    // Reflection throws here if the property has no setter or the value's type
                    // does not fit.
                    prop.SetValue(obj, value, null);
                }
                else
                {
                    Debug.LogWarning(fieldOrPropertyName + " does not exist on " + obj);
                }
            }
        }

        public static object GetDefaultValue(FieldInfo field)
        {
            object value = null;
            // Value types get a zeroed instance, for example 0 for an int or false for a bool;
            // reference types get null.
            if (field.FieldType.IsValueType)
            {
                value = Activator.CreateInstance(field.FieldType);
            }

            return value;
        }

        public static object GetDefaultValue(PropertyInfo property)
        {
            object value = null;
            if (property.PropertyType.IsValueType)
            {
                value = Activator.CreateInstance(property.PropertyType);
            }
            return value;
        }

        public static object GetCopy(object value)
        {
            object copy = null;
            if (value != null)
            {
                Type type = value.GetType();
                // A boxed value type is returned as the same box; unboxing it at the caller yields
                // an independent copy.
                if (type.IsValueType)
                {
                    copy = value;
                }
                else if (value is ICloneable)
                {
                    // Arrays implement ICloneable, so they are copied here, shallowly, before the
                    // list branch is reached.
                    copy = (value as ICloneable).Clone();
                }
                else if (value is IList)
                { // covers generic lists
                    // Requires a public parameterless constructor on the list type. The copy is
                    // shallow and holds the same item references.
                    IList newList = Activator.CreateInstance(type) as IList;
                    foreach (object item in (value as IList))
                    {
                        newList.Add(item);
                    }
                    copy = newList;
                }
                else
                {
                    // Any other reference type is returned as is, so caller and source share one
                    // object.
                    copy = value;
                }
            }
            return copy;
        }
    }
}
