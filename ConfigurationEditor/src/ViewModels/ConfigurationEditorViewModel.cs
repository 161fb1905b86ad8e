using ConfigurationEditor.Command;
using ConfigurationEditor.Configuration;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Windows.Input;
using Tools.Utilities.Util;

namespace ConfigurationEditor.ViewModels
{
	/// <summary>
	/// The edited configuration file and its tabs
	/// </summary>
	public class ConfigurationEditorViewModel
	{
		private readonly string configurationPath;
		private ICommand saveCommand = null;

		/// <summary>
		/// Loads the configuration file into the class that <see cref="GeneralConfiguration.typeDict"/> gives for the type
		/// </summary>
		/// <param name="configurationPath">The configuration file</param>
		/// <param name="configType">outlook, word, excel or distributor</param>
		public ConfigurationEditorViewModel(string configurationPath, string configType)
		{
			this.configurationPath = configurationPath;
			ConfigType = configType;

			// Read with the serializer that the add-ins read their configuration with.
			using (var stream = new FileInfo(configurationPath).TryOpenRead())
				Configuration = SerializerUtil.Deserialize(stream, GeneralConfiguration.typeDict[configType]);

			var general = new SettingsViewModel(SettingsViewModel.General, () => new GeneralConfiguration(this).GetSettings(Configuration));
			Tabs.Add(general);
			// Creating the general settings adds the Profiles and Folders tabs after it.
			_ = general.Settings;
		}

		/// <summary>
		/// Gets the type the editor was started with, a key of <see cref="GeneralConfiguration.typeDict"/>
		/// </summary>
		public string ConfigType { get; private set; }

		/// <summary>
		/// Gets the edited configuration
		/// </summary>
		public object Configuration { get; private set; }

		/// <summary>
		/// Gets the tabs: General, then Profiles and Folders as the configuration has them
		/// </summary>
		public ObservableCollection<SettingsViewModel> Tabs { get; } = new ObservableCollection<SettingsViewModel>();

		/// <summary>
		/// Gets a value indicating if every setting of every tab is valid
		/// </summary>
		public bool IsValid() => Tabs.All(t => t.Settings.All(s => s.IsValid()));

		/// <summary>
		/// Writes the configuration back to its file, as the add-ins write it
		/// </summary>
		public void Save() => new FileInfo(configurationPath).Serialize(Configuration, Configuration.GetType());

		/// <summary>
		/// Command used to save, enabled only while <see cref="IsValid"/>
		/// </summary>
		public ICommand SaveCommand => saveCommand ?? (saveCommand = new RelayCommand(Save, IsValid));
	}
}
