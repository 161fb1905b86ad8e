using MvvmValidation;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;

namespace ConfigurationEditor.ViewModels
{
	/// <summary>
	/// One editable setting, identified by its key and checked by its validation rules
	/// </summary>
	/// <remarks>
	/// The view shows the first error of the rules through <see cref="IDataErrorInfo"/>.
	/// </remarks>
	public abstract class SettingViewModel : INotifyPropertyChanged, IDataErrorInfo
	{
		private readonly List<Func<RuleResult>> rules = new List<Func<RuleResult>>();

		/// <summary>
		/// Initializes a new instance of <see cref="SettingViewModel"/>
		/// </summary>
		/// <param name="key"></param>
		/// <param name="rules"></param>
		protected SettingViewModel(string key, params Func<RuleResult>[] rules)
		{
			Key = key;
			AddValidationRules(rules);
		}

		/// <summary>
		/// Gets the key, the name of the edited property
		/// </summary>
		public string Key { get; private set; }

		/// <inheritdoc/>
		public event PropertyChangedEventHandler PropertyChanged;

		protected void RaisePropertyChanged([CallerMemberName] string propertyName = null) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));

		/// <summary>
		/// Adds rules that must all be valid for this <see cref="SettingViewModel"/> to be valid
		/// </summary>
		/// <param name="rules"></param>
		public void AddValidationRules(params Func<RuleResult>[] rules) => this.rules.AddRange(rules);

		/// <summary>
		/// Gets a value indicating if every rule is valid
		/// </summary>
		public virtual bool IsValid() => rules.All(r => r().IsValid);

		/// <inheritdoc/>
		public string Error => rules.SelectMany(r => r().Errors).FirstOrDefault();

		/// <inheritdoc/>
		public string this[string columnName] => Error;
	}

	/// <summary>
	/// <see cref="SettingViewModel"/> of a value of type <typeparamref name="T"/>
	/// </summary>
	/// <typeparam name="T"></typeparam>
	public class SettingViewModel<T> : SettingViewModel
	{
		private readonly Action<T> setValue;
		private T value;

		/// <summary>
		/// Initializes a new instance of <see cref="SettingViewModel{T}"/>
		/// </summary>
		/// <param name="key"></param>
		/// <param name="getValue">Reads the value once, when this instance is created</param>
		/// <param name="setValue">Writes each new value to the edited object</param>
		/// <param name="rules"></param>
		public SettingViewModel(string key, Func<T> getValue, Action<T> setValue, params Func<RuleResult>[] rules) : base(key, rules)
		{
			value = getValue();
			this.setValue = setValue;
		}

		/// <summary>
		/// Gets or sets the value
		/// </summary>
		/// <remarks>
		/// The new value is kept before it is written, so when writing throws (text that does not
		/// convert) the rules still see it and <see cref="SettingViewModel.IsValid"/> can reject it.
		/// PropertyChanged is raised after the object has the value.
		/// </remarks>
		public T Value
		{
			get => value;
			set
			{
				this.value = value;
				setValue(value);
				RaisePropertyChanged();
			}
		}
	}
}
