using ConfigurationEditor.Localization;
using System;
using System.Collections.Generic;

namespace ConfigurationEditor.ViewModels
{
	/// <summary>
	/// A titled group of <see cref="SettingViewModel"/>s: a tab of the editor or the content of an add dialog
	/// </summary>
	public class SettingsViewModel
	{
		private readonly Func<IList<SettingViewModel>> getSettings;
		private IList<SettingViewModel> settings = null;

		/// <summary>
		/// Initializes a new instance of <see cref="SettingsViewModel"/>
		/// </summary>
		/// <param name="title"></param>
		/// <param name="getSettings">Creates the settings when they are first read</param>
		public SettingsViewModel(string title, Func<IList<SettingViewModel>> getSettings)
		{
			Title = title;
			this.getSettings = getSettings;
		}

		/// <summary>
		/// Gets the title
		/// </summary>
		public string Title { get; private set; }

		/// <summary>
		/// Gets the settings
		/// </summary>
		/// <remarks>
		/// Created once and kept, so controls that the configurations add or remove later change this same list.
		/// </remarks>
		public IList<SettingViewModel> Settings => settings ?? (settings = getSettings());

		/// <summary>Title of the general tab</summary>
		public static string General => Resources.Get("GENERAL_TITLE");

		/// <summary>Title of the profiles tab</summary>
		public static string Profiles => Resources.Get("PROFILES_TITLE");

		/// <summary>Title of the hot folders or sync folders tab</summary>
		public static string Folders => Resources.Get("FOLDERS_TITLE");

		/// <summary>Title of the dialog that adds or copies a profile</summary>
		public static string AddProfile => Resources.Get("ADD_PROFILE_TITLE");

		/// <summary>Title of the dialog that adds or copies a folder</summary>
		public static string AddFolder => Resources.Get("ADD_FOLDER_TITLE");

		/// <summary>Title of the dialog that adds a custom property</summary>
		public static string AddProperty => Resources.Get("ADD_PROPERTY_TITLE");
	}
}
