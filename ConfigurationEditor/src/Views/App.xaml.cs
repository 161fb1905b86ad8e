using ConfigurationEditor.ViewModels;
using System;
using System.Windows;

namespace ConfigurationEditor.Views
{
	/// <summary>
	/// Started by the add-ins as <c>ConfigurationEditor.exe "&lt;configuration path&gt;" &lt;type&gt;</c>, the type being outlook, word, excel or distributor
	/// </summary>
	public partial class App : Application
	{
		protected override void OnStartup(StartupEventArgs e)
		{
			base.OnStartup(e);
			Localization.Resources.Initialize();

			try
			{
				new MainWindow { DataContext = new ConfigurationEditorViewModel(e.Args[0], e.Args[1]) }.Show();
			}
			catch (Exception ex)
			{
				// A missing argument or an unreadable file ends the editor with its message.
				MessageBox.Show(ex.Message, Localization.Resources.Get("ERROR"), MessageBoxButton.OK, MessageBoxImage.Error);
				Shutdown(1);
			}
		}
	}
}
