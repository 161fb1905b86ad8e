using System;
using System.Globalization;
using System.Reflection;

namespace ConfigurationEditor.ViewModels.Controls
{
	internal static class Util
	{
		/// <summary>
		/// Returns a getter of the property of obj. A value of another type is converted with the
		/// invariant culture.
		/// </summary>
		public static Func<T> GetGetValue<T>(object obj, PropertyInfo property)
		{
			return () =>
			{
				var value = property.GetValue(obj);
				return value == null || value is T ? (T)value : (T)Convert.ChangeType(value, typeof(T), CultureInfo.InvariantCulture);
			};
		}

		/// <summary>
		/// Returns a setter of the property of obj.
		/// </summary>
		public static Action<T> GetSetValue<T>(object obj, PropertyInfo property)
		{
			return v => property.SetValue(obj, v);
		}
	}
}
