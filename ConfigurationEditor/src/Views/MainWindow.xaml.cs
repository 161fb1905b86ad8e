using System.Windows;

namespace ConfigurationEditor.Views
{
	/// <summary>
	/// Shows a <see cref="ViewModels.ConfigurationEditorViewModel"/>: a tab per <see cref="ViewModels.SettingsViewModel"/> and the save button
	/// </summary>
	public partial class MainWindow : Window
	{
		public MainWindow() => InitializeComponent();
	}
}
