/*
 * Lets several WinForms controls be read and changed as one, through reflection. A setter writes
 * the named public instance property on every control that has it. A getter returns the value from
 * the first control that has it. Enabled, Text and Visible are typed shortcuts over the generic
 * pair.
 */
using System;
using System.Reflection;
using System.Windows.Forms;

namespace PluginArchiverUI.UI
{
  public class ControlGroup
  {
    private Control[] controls;

    public bool Enabled
    {
      get => this.GetPropertyValue<bool>(nameof (Enabled));
      set => this.SetPropertyValue<bool>(nameof (Enabled), value);
    }

    public string Text
    {
      get => this.GetPropertyValue<string>(nameof (Text));
      set => this.SetPropertyValue<string>(nameof (Text), value);
    }

    public bool Visible
    {
      get => this.GetPropertyValue<bool>(nameof (Visible));
      set => this.SetPropertyValue<bool>(nameof (Visible), value);
    }

    /// <summary>
    /// The array is stored as given, not copied. A null array or a null element would throw in the
    /// loops.
    /// </summary>
    public ControlGroup(params Control[] controls) => this.controls = controls;

    public object GetPropertyValue(string id, object[] index = null)
    {
      foreach (Control control in this.controls)
      {
        // Controls without the property are skipped. The first one that has it decides the result,
        // so the order of the constructor arguments matters.
        PropertyInfo property = control.GetType().GetProperty(id, BindingFlags.Instance | BindingFlags.Public);
        if (property != null)
          return property.GetValue(control, index);
      }
      // Null when no control has the property, including when the group is empty.
      return null;
    }

    public void SetPropertyValue(string id, object value, object[] index = null)
    {
      foreach (Control control in this.controls)
      {
        // Unlike the getter, this writes every control that has the property, so all of them stay
        // in step.
        PropertyInfo property = control.GetType().GetProperty(id, BindingFlags.Instance | BindingFlags.Public);
        if (property != null)
          property.SetValue(control, value, index);
      }
    }

    public T GetPropertyValue<T>(string id, object[] index = null)
    {
      foreach (Control control in this.controls)
      {
        // Passing typeof(T) and an empty parameter type list finds only non-indexed properties
        // whose type is T. A control whose property has another type is skipped.
        PropertyInfo property = control.GetType().GetProperty(id, BindingFlags.Instance | BindingFlags.Public, null, typeof (T), new Type[0], null);
        if (property != null)
          return (T) property.GetValue(control, index);
      }
      // When nothing matches, the result is false for Enabled and Visible and null for Text.
      return default (T);
    }

    public void SetPropertyValue<T>(string id, T value, object[] index = null)
    {
      foreach (Control control in this.controls)
      {
        PropertyInfo property = control.GetType().GetProperty(id, BindingFlags.Instance | BindingFlags.Public, null, typeof (T), new Type[0], null);
        if (property != null)
          property.SetValue(control, value, index);
      }
    }
  }
}
