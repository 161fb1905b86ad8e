using ConfigurationEditor.Command;
using ConfigurationEditor.ViewModels;
using System.Linq;
using System.Windows;

namespace ConfigurationEditor.Views
{
	/// <summary>
	/// Dialog that sets up a new or copied list entry with the settings of a <see cref="SettingsViewModel"/>
	/// </summary>
	public partial class AddDialog : Window
	{
		public AddDialog(SettingsViewModel settings)
		{
			InitializeComponent();
			Owner = Application.Current.MainWindow;
			DataContext = settings;
			// OK is enabled only while every setting is valid, so invalid input is never added.
			okButton.Command = new RelayCommand(() => DialogResult = true, () => settings.Settings.All(s => s.IsValid()));
		}
	}
}
