using ConfigurationEditor.Configuration;
using System.Collections.Generic;

namespace ConfigurationEditor.ViewModels
{
	/// <summary>
	/// One entry of a <see cref="Controls.ListControlViewModel"/>, edited through its <see cref="ListItemConfiguration"/>
	/// </summary>
	public class ListItemViewModel
	{
		private readonly ListItemConfiguration configuration;
		private IList<SettingViewModel> settings = null;

		/// <summary>
		/// Initializes a new instance of <see cref="ListItemViewModel"/>
		/// </summary>
		/// <param name="configuration"></param>
		/// <param name="obj">The entry of the list</param>
		public ListItemViewModel(ListItemConfiguration configuration, object obj)
		{
			this.configuration = configuration;
			Object = obj;
		}

		/// <summary>
		/// Gets the entry of the list
		/// </summary>
		public object Object { get; private set; }

		/// <summary>
		/// Gets the text the list shows for the entry
		/// </summary>
		public string Caption => configuration.GetCaption(Object);

		/// <summary>
		/// Gets the settings of the entry
		/// </summary>
		/// <remarks>
		/// Created once and kept, so the controls that a configuration swaps (a custom property's value) stay in the shown list.
		/// </remarks>
		public IList<SettingViewModel> Settings => settings ?? (settings = configuration.GetSettings(Object));

		public bool CanCopy() => configuration.CanCopy(Object);

		public bool CanRemove() => configuration.CanRemove(Object);
	}
}
