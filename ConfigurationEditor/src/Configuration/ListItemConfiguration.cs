using ConfigurationEditor.ViewModels;
using System;
using System.Reflection;

namespace ConfigurationEditor.Configuration {
    /// <summary>
    /// This is the base for entries shown in a list control. Derived classes supply the id and the
    /// add dialog, and can hook into add, copy and remove.
    /// </summary>
    public abstract class ListItemConfiguration : Configuration {
        public ListItemConfiguration(ConfigurationEditorViewModel configEditor, Type type, string[] settingOrder = null) : base(configEditor, type, settingOrder) {
        }
        public abstract string GetId(object obj);

        public virtual string GetCaption(object obj) {
            return GetId(obj);
        }
        public abstract SettingsViewModel GetAddSettings(object obj);

        public virtual void OnAdd(object obj) {
        }
        /// <summary>
        /// Copying is offered only when the item type has exactly one public instance Clone method.
        /// Overloads throw AmbiguousMatchException, which counts as not copyable, and so does a
        /// generic Clone&lt;T&gt; (DistributorProfile inherits only those), which cannot be invoked.
        /// </summary>
        public virtual bool CanCopy(object obj) {
            try {
                return type.GetMethod("Clone", BindingFlags.Instance | BindingFlags.Public)?.IsGenericMethodDefinition == false;
            } catch (AmbiguousMatchException) {
                return false;
            }
        }
        public virtual void OnCopy(object obj) {
        }
        /// <summary>
        /// By default every item can be removed.
        /// </summary>
        public virtual bool CanRemove(object obj) {
            return true;
        }
        public virtual void OnRemove(object obj) {
        }
    }
}
