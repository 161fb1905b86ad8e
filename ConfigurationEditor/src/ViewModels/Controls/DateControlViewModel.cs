using System;
using System.Reflection;

namespace ConfigurationEditor.ViewModels.Controls
{
	/// <summary>
	/// <see cref="SettingViewModel"/> implementation used to input a date
	/// </summary>
	public class DateControlViewModel : SettingViewModel<DateTime>
	{
		private DateControlViewModel(string key, Func<DateTime> getValue, Action<DateTime> setValue, bool readOnly) : base(key, getValue, setValue) => IsEnabled = !readOnly;

		/// <summary>
		/// Returns a <see cref="DateControlViewModel"/> implementation for the provided <see cref="DateTime"/> value
		/// </summary>
		/// <param name="key"></param>
		/// <param name="obj"></param>
		/// <param name="property"></param>
		/// <param name="readOnly"></param>
		/// <returns></returns>
		public static DateControlViewModel Create(string key, object obj, PropertyInfo property, bool readOnly = false)
		{
			return new DateControlViewModel(key, Util.GetGetValue<DateTime>(obj, property), Util.GetSetValue<DateTime>(obj, property), readOnly);
		}

		/// <summary>
		/// Gets a value indicating if this <see cref="DateControlViewModel"/> is editable
		/// </summary>
		public bool IsEnabled { get; private set; }
	}
}
