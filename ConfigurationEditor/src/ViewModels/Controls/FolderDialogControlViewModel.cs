using ConfigurationEditor.Command;
using System;
using System.Reflection;
using System.Windows.Input;

namespace ConfigurationEditor.ViewModels.Controls
{
	/// <summary>
	/// <see cref="TextControlViewModel"/> implementation used to input a folder, typed or chosen in a folder dialog
	/// </summary>
	public class FolderDialogControlViewModel : TextControlViewModel
	{
		private ICommand browseCommand = null;

		private FolderDialogControlViewModel(string key, Func<string> getValue, Action<string> setValue) : base(key, getValue, setValue)
		{
		}

		/// <summary>
		/// Returns a <see cref="FolderDialogControlViewModel"/> implementation for the provided <see cref="string"/> value
		/// </summary>
		/// <param name="key"></param>
		/// <param name="obj"></param>
		/// <param name="property"></param>
		/// <returns></returns>
		public static FolderDialogControlViewModel Create(string key, object obj, PropertyInfo property)
		{
			return new FolderDialogControlViewModel(key, Util.GetGetValue<string>(obj, property), Util.GetSetValue<string>(obj, property));
		}

		private void Browse()
		{
			// Starts at the current folder; the value only changes when a folder is chosen.
			using (var dlg = new System.Windows.Forms.FolderBrowserDialog { SelectedPath = Value })
				if (dlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
					Value = dlg.SelectedPath;
		}

		/// <summary>
		/// Command used to choose the folder in a folder dialog
		/// </summary>
		public ICommand BrowseCommand => browseCommand ?? (browseCommand = new RelayCommand(Browse));
	}
}
