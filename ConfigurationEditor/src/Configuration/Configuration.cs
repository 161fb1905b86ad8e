using ConfigurationEditor.ViewModels;
using ConfigurationEditor.ViewModels.Controls;
using MvvmValidation;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Xml.Serialization;

namespace ConfigurationEditor.Configuration
{
	/// <summary>
	/// Base class providing methods to configure a <see cref="ConfigurationEditorViewModel"/> for a specific object
	/// </summary>
	public class Configuration
	{
		#region form properties

		/// <summary>
		/// Gets the <see cref="ConfigurationEditorViewModel"/> parent of this <see cref="Configuration"/>
		/// </summary>
		protected ConfigurationEditorViewModel configEditor;

		/// <summary>
		/// Gets the <see cref="Type"/> this <see cref="Configuration"/> is for
		/// </summary>
		protected Type type;

		/// <summary>
		/// Gets the default order of the properties this <see cref="Configuration"/> provides editors for.
		/// </summary>
		/// <remarks>
		/// A <see cref="ConfigurationEditorViewModel"/> might provide custom configuration of this order
		/// </remarks>
		protected string[] settingOrder;

		private Dictionary<string, PropertyInfo> propertyDict = null;
		/// <summary>Dictionary used for property lookup based off the XMLSerializedAs name</summary>
		protected Dictionary<string, PropertyInfo> PropertyDict => propertyDict ?? (propertyDict = GetPropertyDict());

		#endregion

		/// <summary>
		/// Initializes a new instance of <see cref="Configuration"/>
		/// </summary>
		/// <param name="configEditor">The <see cref="ConfigurationEditorViewModel"/> that will use this <see cref="Configuration"/></param>
		/// <param name="type">The <see cref="Type"/> this configuration is for</param>
		/// <param name="settingOrder">The default order the settings will be displayed to the user</param>
		public Configuration(ConfigurationEditorViewModel configEditor, Type type, string[] settingOrder = null)
		{
			this.configEditor = configEditor;
			this.type = type;
			this.settingOrder = settingOrder ?? new string[] { };
		}

		/// <summary>
		/// Returns a dictionary containing the <see cref="XmlElementAttribute.ElementName"/> as key and the <see cref="PropertyInfo"/> as value
		/// </summary>
		protected virtual Dictionary<string, PropertyInfo> GetPropertyDict()
		{
			return type.GetProperties(BindingFlags.Instance | BindingFlags.Public)
				.Select(p =>
				{
					var attribute = (XmlElementAttribute)p.GetCustomAttributes(typeof(XmlElementAttribute), true).FirstOrDefault();
					// The XmlElement name is used when present, so lookup keys match the
					// serialized element names rather than the property names.
					return new KeyValuePair<string, PropertyInfo>(!string.IsNullOrEmpty(attribute?.ElementName) ? attribute.ElementName : p.Name, p);
				})
				.GroupBy(k => k.Key, (_, g) => g.First()).ToDictionary(k => k.Key, k => k.Value);
		}

		/// <summary>
		/// Returns a <see cref="SettingViewModel"/> for the specified <see cref="PropertyInfo"/>.
		/// </summary>
		/// <param name="key">Key of the <see cref="SettingViewModel"/></param>
		/// <param name="obj">object that contains the current value</param>
		/// <param name="property">The <see cref="PropertyInfo"/> for the <see cref="SettingViewModel"/></param>
		protected virtual SettingViewModel GetSetting(string key, object obj, PropertyInfo property)
		{
			var propertyType = property.PropertyType;

			// Only enum, string, int and bool properties get an editor; other types return null
			// and GetSettings drops them.
			if (propertyType.IsEnum) return DropdownControlViewModel.Create(key, obj, property, propertyType);
			if (propertyType == typeof(string)) return TextControlViewModel.Create(key, obj, property);
			if (propertyType == typeof(int)) return TextControlViewModel<int>.Create(key, obj, property);
			if (propertyType == typeof(bool)) return BooleanControlViewModel.Create(key, obj, property);

			return null;
		}

		/// <summary>
		/// Gets the <see cref="SettingViewModel"/>s for the properties provided by this <see cref="Configuration"/>.
		/// </summary>
		/// <param name="obj">The underlying object</param>
		public virtual IList<SettingViewModel> GetSettings(object obj)
		{
			if (obj is IDictionary<string, string> dict)
				return dict.Keys.OrderBy(k => (Array.IndexOf(settingOrder, k) + 99) % 99).Select(k => TextControlViewModel.Create(k, dict)).Cast<SettingViewModel>().ToList();

			return PropertyDict.OrderBy(k => (Array.IndexOf(settingOrder, k.Key) + 99) % 99).Select(k => GetSetting(k.Key, obj, k.Value)).Where(s => s != null).ToList();
		}

		/// <summary>
		/// Creates a new instance of the items this <see cref="Configuration"/> is configured for.
		/// </summary>
		/// <param name="obj">If set, obj gets cloned.</param>
		/// <returns></returns>
		public object CreateInstance(object obj = null)
		{
			if (obj == null) return Activator.CreateInstance(type);

			// The type must have a public instance Clone method; otherwise GetMethod returns null
			// and Invoke throws.
			var cloneMethod = type.GetMethod("Clone", BindingFlags.Public | BindingFlags.Instance);
			return cloneMethod.Invoke(obj, null);
		}
	}
}
