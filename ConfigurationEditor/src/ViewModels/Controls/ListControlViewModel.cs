using ConfigurationEditor.Command;
using ConfigurationEditor.Configuration;
using ConfigurationEditor.Views;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Input;

namespace ConfigurationEditor.ViewModels.Controls
{
	/// <summary>
	/// <see cref="SettingViewModel"/> implementation used to input list items
	/// </summary>
	public class ListControlViewModel : SettingViewModel<IList>
	{
		private ListItemConfiguration configuration;
		private ObservableCollection<ListItemViewModel> items = null;
		private ListItemViewModel selectedItem = null;
		private ICommand addCommand = null, copyCommand = null, removeCommand = null;

		#region Private Constructors

		private ListControlViewModel(string key, Func<IList> getValue, Action<IList> setValue, ListItemConfiguration configuration) : base(key, getValue, setValue) => this.configuration = configuration;

		#endregion Private Constructors

		/// <summary>
		/// Creates a new <see cref="ListControlViewModel"/>
		/// </summary>
		/// <param name="key">The key</param>
		/// <param name="obj">The <see cref="object"/> that contains the <see cref="IList"/></param>
		/// <param name="property">The <see cref="PropertyInfo"/> of the <see cref="IList"/></param>
		/// <param name="configuration">The <see cref="ListItemConfiguration"/> used to configure this list item</param>
		public static ListControlViewModel Create(string key, object obj, PropertyInfo property, ListItemConfiguration configuration)
		{
			// The getter lazily creates an empty List of the property's generic argument type and
			// writes it back, so Value is never null afterwards. The setter is null because list
			// edits happen in place on that list.
			return new ListControlViewModel(key, () =>
			{
				var val = Util.GetGetValue<IList>(obj, property)();
				if (val == null)
				{
					// Assumes the property type is generic with one argument, e.g. List<Foo> gives
					// List<Foo>; a non-generic IList property type has no arguments to supply.
					val = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(property.PropertyType.GetGenericArguments()));
					Util.GetSetValue<IList>(obj, property)(val);
				}
				return val;
			}, null, configuration);
		}

		/// <summary>
		/// Gets the <see cref="ListItemViewModel"/>s of this list.
		/// </summary>
		/// <remarks>
		/// When the list is first created, <see cref="SelectedItem"/> is set to its first item.
		/// The list initially contains as many <see cref="ListItemViewModel"/>s as there
		/// are items in the list that is wrapped by this instance.
		/// </remarks>
		public ObservableCollection<ListItemViewModel> Items
		{
			get
			{
				if (items != null) return items;

				// Built once from the list's current contents; later changes must go through Add,
				// Copy and Remove so that Items and Value stay in step.
				items = new ObservableCollection<ListItemViewModel>(Value.Cast<object>().Select(o => new ListItemViewModel(configuration, o)).ToList());
				// Setting SelectedItem here also raises the Settings change, so the detail pane
				// shows the first entry; on an empty list it stays null.
				SelectedItem = items.FirstOrDefault();

				return items;
			}
		}

		/// <summary>
		/// Gets the settings of the current <see cref="SelectedItem"/>.
		/// </summary>
		public IList<SettingViewModel> Settings
		{
			get
			{
				if (SelectedItem == null) return null;
				return SelectedItem.Settings;
			}
		}

		/// <summary>
		/// Gets or sets the selected item of <see cref="Items"/>.
		/// </summary>
		public ListItemViewModel SelectedItem
		{
			get => selectedItem;
			set
			{
				if (selectedItem != value)
				{
					selectedItem = value;
					// Settings is derived from SelectedItem, so bindings must be told it changed
					// as well.
					RaisePropertyChanged("Settings");
					RaisePropertyChanged();
				}
			}
		}

		#region Commands

		private void Add()
		{
			// The object is only added to Value if the dialog returns true; when cancelled, the
			// created object is simply dropped, though OnAdd has already run on it.
			var obj = configuration.CreateInstance();
			configuration.OnAdd(obj);

			var dlg = new AddDialog(configuration.GetAddSettings(obj));
			if (dlg.ShowDialog() == true)
			{
				Value.Add(obj);
				// Selecting the new entry makes its settings show at once.
				Items.Add(SelectedItem = new ListItemViewModel(configuration, obj));
			}
		}

		/// <summary>
		/// Command used to add a new object of type of the list to the list of this <see cref="ListControlViewModel"/>
		/// </summary>
		/// <remarks>
		/// Opens a dialog to setup the new object first
		/// </remarks>
		public ICommand AddCommand => addCommand ?? (addCommand = new RelayCommand(Add));

		private void Copy()
		{
			// Copy is only enabled when SelectedItem is non-null, and the clone goes through the
			// configured type's public Clone method.
			var obj = configuration.CreateInstance(SelectedItem.Object);
			configuration.OnCopy(obj);

			var dlg = new AddDialog(configuration.GetAddSettings(obj));
			if (dlg.ShowDialog() == true)
			{
				Value.Add(obj);
				Items.Add(SelectedItem = new ListItemViewModel(configuration, obj));
			}
		}

		/// <summary>
		/// Command used to copy the selected object and add the copy to the list of this <see cref="ListControlViewModel"/>
		/// </summary>
		/// <remarks>
		/// Opens a dialog to setup the new object first
		/// </remarks>
		public ICommand CopyCommand => copyCommand ?? (copyCommand = new RelayCommand(Copy, () => SelectedItem?.CanCopy() ?? false));

		private void Remove()
		{
			if (MessageBox.Show(Localization.Resources.Get("REMOVE_CONFIRMATION"), "", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
			{
				var obj = SelectedItem.Object;
				// The object is removed from the backing list before OnRemove runs, and the view
				// model is removed afterwards; the next selection falls back to the first entry or
				// null.
				Value.Remove(obj);
				configuration.OnRemove(obj);

				Items.Remove(SelectedItem);
				SelectedItem = Items.FirstOrDefault();
			}
		}

		/// <summary>
		/// Command used to remove the selected object from the list.
		/// </summary>
		/// <remarks>
		/// Opens a dialog requesting confirmation first.
		/// </remarks>
		public ICommand RemoveCommand => removeCommand ?? (removeCommand = new RelayCommand(Remove, () => SelectedItem?.CanRemove() ?? false));

		#endregion Commands

		/// <inheritdoc/>
		public override bool IsValid()
		{
			if (!base.IsValid()) return false;

			// A list is only valid when every setting of every entry is valid; reading Items here
			// builds it if it was not yet built.
			return Items.All(i => i.Settings.All(s => s.IsValid()));
		}
	}
}
