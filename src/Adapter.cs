using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;

namespace Solterix.SF.Helper
{
    /// <summary>
    /// Turns parameter objects into name/value pairs and reader rows into objects.
    /// </summary>
    public class Adapter
    {
        #region Parameters
        /// <summary>
        /// The public properties of the object, name to value, in declaration order.
        /// </summary>
        public IDictionary<string, object> GetMembersKeyValue(object obj)
        {
            return obj.GetType().GetProperties().ToDictionary(p => p.Name, p => p.GetValue(obj));
        }
        #endregion


        #region Rows
        /// <summary>
        /// Creates a T and sets each column on the property of the same name, ignoring case; "A.B"
        /// sets B on the object in property A. DBNull leaves the default, a column with no property
        /// is skipped.
        /// </summary>
        public T MapReaderDictionary<T>(Dictionary<string, object> dictionary) where T : class
        {
            var result = Activator.CreateInstance<T>();

            foreach (var column in dictionary)
            {
                if (column.Value != DBNull.Value)
                {
                    SetMember(result, column.Key, column.Value);
                }
            }
            return result;
        }

        private static void SetMember(object target, string name, object value)
        {
            var dot = name.IndexOf('.');
            var property = target.GetType().GetProperty(dot < 0 ? name : name.Substring(0, dot), BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
            if (property == null)
            {
                return;
            }

            if (dot < 0)
            {
                var type = Nullable.GetUnderlyingType(property.PropertyType) ?? property.PropertyType;
                property.SetValue(target, type.IsInstanceOfType(value) ? value : Convert.ChangeType(value, type, CultureInfo.InvariantCulture));
            } else
            {
                var inner = property.GetValue(target);
                if (inner == null)
                {
                    inner = Activator.CreateInstance(property.PropertyType);
                    property.SetValue(target, inner);
                }
                SetMember(inner, name.Substring(dot + 1), value);
            }
        }
        #endregion
    }
}
