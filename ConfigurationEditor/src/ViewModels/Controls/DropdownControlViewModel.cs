using MvvmValidation;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;

namespace ConfigurationEditor.ViewModels.Controls
{
	/// <summary>
	/// <see cref="SettingViewModel"/> implementation used to choose a value from a list
	/// </summary>
	public class DropdownControlViewModel : SettingViewModel<string>
	{
		private readonly Func<IEnumerable<string>> getItems;

		private DropdownControlViewModel(string key, Func<string> getValue, Action<string> setValue, Func<IEnumerable<string>> getItems, bool isEditable, bool required) : base(key, getValue, setValue)
		{
			this.getItems = getItems;
			IsEditable = isEditable;

			if (required) AddValidationRules(() => RuleResult.Assert(!string.IsNullOrWhiteSpace(Value), Localization.Resources.Get("REQUIRED_MESSAGE")));
		}

		/// <summary>
		/// Returns a <see cref="DropdownControlViewModel"/> implementation for the provided <see cref="string"/> or <see cref="int"/> value
		/// </summary>
		/// <param name="key"></param>
		/// <param name="obj"></param>
		/// <param name="property"></param>
		/// <param name="getItems">Gives the choices, each time the view reads them</param>
		/// <param name="isEditable">Whether a value that is not one of the choices can be typed</param>
		/// <param name="required"></param>
		/// <returns></returns>
		public static DropdownControlViewModel Create(string key, object obj, PropertyInfo property, Func<IEnumerable<string>> getItems, bool isEditable = false, bool required = false)
		{
			// An int property is shown and set as its text, e.g. 1800 as "1800"; text that does not
			// convert throws in the setter.
			var getValue = Util.GetGetValue<object>(obj, property);
			var setValue = Util.GetSetValue<object>(obj, property);
			return new DropdownControlViewModel(key, () => getValue()?.ToString(), v => setValue(Convert.ChangeType(v, property.PropertyType, CultureInfo.InvariantCulture)), getItems, isEditable, required);
		}

		/// <summary>
		/// Returns a <see cref="DropdownControlViewModel"/> implementation choosing among the names of an enum
		/// </summary>
		/// <param name="key"></param>
		/// <param name="obj"></param>
		/// <param name="property">An enum or <see cref="int"/> property holding the value, or a <see cref="string"/> property holding the name</param>
		/// <param name="enumType"></param>
		/// <param name="names">The names offered; all names of the enum when null</param>
		/// <param name="required"></param>
		/// <returns></returns>
		public static DropdownControlViewModel Create(string key, object obj, PropertyInfo property, Type enumType, IEnumerable<string> names = null, bool required = false)
		{
			// An int value shows as its name, e.g. ArchivingOptions 3 as BODY_AND_ATTACHMENTS; a value
			// that has no name shows as its number.
			var getValue = Util.GetGetValue<object>(obj, property);
			var setValue = Util.GetSetValue<object>(obj, property);
			return new DropdownControlViewModel(key,
				() =>
				{
					var value = getValue();
					return value == null || value is string ? (string)value : Enum.ToObject(enumType, value).ToString();
				},
				v => setValue(property.PropertyType == typeof(string) ? v : Convert.ChangeType(Enum.Parse(enumType, v), property.PropertyType)),
				() => names ?? enumType.GetEnumNames(), false, required);
		}

		/// <summary>
		/// Gets the choices
		/// </summary>
		public IEnumerable<string> Items => getItems();

		/// <summary>
		/// Gets a value indicating if a value that is not one of the <see cref="Items"/> can be typed
		/// </summary>
		public bool IsEditable { get; private set; }
	}
}
