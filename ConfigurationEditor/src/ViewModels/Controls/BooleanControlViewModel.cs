using System;
using System.Reflection;

namespace ConfigurationEditor.ViewModels.Controls
{
	/// <summary>
	/// <see cref="SettingViewModel"/> implementation used to input a yes or no
	/// </summary>
	public class BooleanControlViewModel : SettingViewModel<bool>
	{
		private BooleanControlViewModel(string key, Func<bool> getValue, Action<bool> setValue, bool readOnly) : base(key, getValue, setValue) => IsEnabled = !readOnly;

		/// <summary>
		/// Returns a <see cref="BooleanControlViewModel"/> implementation for the provided <see cref="bool"/> value
		/// </summary>
		/// <param name="key"></param>
		/// <param name="obj"></param>
		/// <param name="property"></param>
		/// <param name="readOnly"></param>
		/// <returns></returns>
		public static BooleanControlViewModel Create(string key, object obj, PropertyInfo property, bool readOnly = false)
		{
			return new BooleanControlViewModel(key, Util.GetGetValue<bool>(obj, property), Util.GetSetValue<bool>(obj, property), readOnly);
		}

		/// <summary>
		/// Gets a value indicating if this <see cref="BooleanControlViewModel"/> is editable
		/// </summary>
		public bool IsEnabled { get; private set; }
	}
}
