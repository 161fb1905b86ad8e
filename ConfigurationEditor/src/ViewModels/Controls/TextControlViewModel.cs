using MvvmValidation;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;

namespace ConfigurationEditor.ViewModels.Controls
{
	/// <summary>
	/// <see cref="SettingViewModel"/> implementation used to input text
	/// </summary>
	public class TextControlViewModel : SettingViewModel<string>
	{
		/// <summary>
		/// Initializes a new instance of <see cref="TextControlViewModel"/>
		/// </summary>
		/// <param name="key"></param>
		/// <param name="getValue"></param>
		/// <param name="setValue"></param>
		/// <param name="readOnly"></param>
		/// <param name="isMultiLine"></param>
		/// <param name="required"></param>
		/// <param name="rules"></param>
		protected TextControlViewModel(string key, Func<string> getValue, Action<string> setValue, bool readOnly = false, bool isMultiLine = false, bool required = false, params Func<RuleResult>[] rules) : base(key, getValue, setValue, rules)
		{
			// readOnly is exposed inverted, as the enabled state the view binds to.
			IsEnabled = !readOnly;
			IsMultiLine = isMultiLine;

			// Whitespace-only text counts as missing, so "  " fails the required check.
			if (required) AddValidationRules(() => RuleResult.Assert(!string.IsNullOrWhiteSpace(Value), Localization.Resources.Get("REQUIRED_MESSAGE")));
		}

		/// <summary>
		/// Returns a <see cref="TextControlViewModel"/> implementation for the provided <see cref="string"/> value
		/// </summary>
		/// <param name="key"></param>
		/// <param name="obj"></param>
		/// <param name="property"></param>
		/// <param name="readOnly"></param>
		/// <param name="isMultiLine"></param>
		/// <param name="required"></param>
		/// <param name="rules"></param>
		/// <returns></returns>
		public static TextControlViewModel Create(string key, object obj, PropertyInfo property, bool readOnly = false, bool isMultiLine = false, bool required = false, params Func<RuleResult>[] rules)
		{
			return new TextControlViewModel(key, Util.GetGetValue<string>(obj, property), Util.GetSetValue<string>(obj, property), readOnly, isMultiLine, required, rules);
		}

		/// <summary>
		/// Returns a <see cref="TextControlViewModel"/> implementation for the provided <see cref="string"/> value
		/// </summary>
		/// <param name="key"></param>
		/// <param name="dict"></param>
		/// <param name="readOnly"></param>
		/// <param name="isMultiLine"></param>
		/// <param name="required"></param>
		/// <param name="rules"></param>
		/// <returns></returns>
		public static TextControlViewModel Create(string key, IDictionary<string, string> dict, bool readOnly = false, bool isMultiLine = false, bool required = false, params Func<RuleResult>[] rules)
		{
			// The getter indexes the dictionary directly, so the key must already be present.
			return new TextControlViewModel(key, () => dict[key], v => dict[key] = v, readOnly, isMultiLine, required, rules);
		}

		/// <summary>
		/// Gets a value indicating if this <see cref="TextControlViewModel"/> is editable
		/// </summary>
		public bool IsEnabled { get; private set; }

		/// <summary>
		/// Gets a value indicating if this <see cref="TextControlViewModel"/> is multiline
		/// </summary>
		public bool IsMultiLine { get; private set; }
	}

	/// <summary>
	/// <see cref="TextControlViewModel"/> implementation used to input text
	/// </summary>
	/// <typeparam name="T"></typeparam>
	public class TextControlViewModel<T> : TextControlViewModel
	{
		/// <summary>
		/// Values are shown with ToString and parsed back with the invariant culture, so for int
		/// "12" is stored as 12. Text that does not convert throws in the setter, and a null value
		/// throws in the getter.
		/// </summary>
		private TextControlViewModel(string key, Func<T> getValue, Action<T> setValue, bool readOnly = false, params Func<string, RuleResult>[] validates) : base(key, () => getValue().ToString(), v => setValue((T)Convert.ChangeType(v, typeof(T), CultureInfo.InvariantCulture)), readOnly)
		{
			// Each validator receives the current text, not the converted value, so it can reject
			// text that would not parse.
			foreach (var validate in validates)
				AddValidationRules(() => validate(Value));
		}

		/// <summary>
		/// Returns a <see cref="TextControlViewModel{T}"/> implementation for the provided value
		/// </summary>
		/// <param name="key"></param>
		/// <param name="obj"></param>
		/// <param name="property"></param>
		/// <param name="readOnly"></param>
		/// <param name="validates"></param>
		/// <returns></returns>
		public static TextControlViewModel<T> Create(string key, object obj, PropertyInfo property, bool readOnly = false, params Func<string, RuleResult>[] validates)
		{
			return new TextControlViewModel<T>(key, Util.GetGetValue<T>(obj, property), Util.GetSetValue<T>(obj, property), readOnly, validates);
		}
	}
}
