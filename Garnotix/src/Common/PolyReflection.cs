using System;
using System.Reflection;

namespace Garnotix.Common
{
	/// <summary>
	/// Helper methods for copying members via reflection
	/// </summary>
    public static class PolyReflection
	{
		/// <summary>
		/// Copies all readable and writable value type and string properties
		/// </summary>
		/// <param name="from">source object</param>
		/// <param name="to">target object of the same type</param>
        public static void CopyValueTypeProperties(
            object from,
            object to)
		{
			if (from == null)
				throw(new ArgumentNullException("from"));
			if (to == null)
				throw(new ArgumentNullException("to"));
			// Types must match exactly, so a derived type is rejected.
			if (from.GetType() != to.GetType())
				throw(new InvalidOperationException(
				"The parameter objects have to be of the same type"));

			// Non-public properties are included. Reference-type properties other than string are
			// left alone.
			foreach(PropertyInfo info in to.GetType().GetProperties(
				BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
			{
				if (info.PropertyType.IsValueType
					|| info.PropertyType == typeof(string))
				{
					// A null source value, e.g. an empty Nullable, is not copied, so the target
					// keeps its own. Indexers are skipped, as they have no single value to copy.
					if( info.CanRead && info.CanWrite && info.GetIndexParameters().Length == 0 && info.GetValue(from, null) != null )
						info.SetValue(to, info.GetValue(from, null), null);
				}
			}
		}

		/// <summary>
		/// Copies all value type and string fields
		/// </summary>
		/// <param name="from">source object</param>
		/// <param name="to">target object of the same type</param>
        public static void CopyValueTypeFields(
            object from,
            object to)
		{
			if (from == null)
				throw(new ArgumentNullException("from"));
			if (to == null)
				throw(new ArgumentNullException("to"));
			if (from.GetType() != to.GetType())
				throw(new InvalidOperationException(
				"The parameter objects have to be of the same type"));

			// Each class in the hierarchy declares its own private fields.
			for(Type type = to.GetType(); type != null; type = type.BaseType)
			foreach(FieldInfo info in type.GetFields(
				BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
			{
				if (info.FieldType.IsValueType
					|| info.FieldType == typeof(string))
				{
					// Fields are copied even when null, unlike properties, and non-public fields
					// are included.
					info.SetValue(to, info.GetValue(from));
				}
			}
		}
	}
}
