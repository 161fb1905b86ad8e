/*
 * Extension helpers that derive list Ids and captions from configuration objects, plus wrappers
 * that turn thrown exceptions into MvvmValidation rule results.
 */
using MvvmValidation;
using Outlook = OutlookArchiver.Configuration;
using PluginArchiver.Configuration;
using System;

namespace ConfigurationEditor.Configuration
{
    internal static class Util
    {
        public static string GetId(this Profile profile) {
            return profile.Id;
        }

        public static string GetId(this Outlook.HotFolder hotFolder)
        {
            // The inbox hot folder always gets an empty Id. Other folders use the upper-cased
            // path, or null when Path is null.
            return hotFolder.GetHotFolderType() == Outlook.HotFolderType.Inbox ? "" : hotFolder.Path?.ToUpper();
        }

        public static string GetCaption(this Outlook.HotFolder hotFolder)
        {
            return hotFolder.GetHotFolderType() == Outlook.HotFolderType.Inbox ? "<Inbox>" : hotFolder.Path;
        }

        public static string GetId(this SyncFolder syncFolder) {
            return syncFolder.Path?.ToUpper();
        }

        public static string GetCaption(this SyncFolder syncFolder) {
            return syncFolder.Path;
        }

        /// <summary>
        /// Any exception from the action becomes an invalid result carrying its message, and a
        /// normal return counts as valid.
        /// </summary>
        public static RuleResult Assert(Action action)
        {
            try
            {
                action.Invoke();
                return RuleResult.Valid();
            }
            catch (Exception ex)
            {
                return RuleResult.Invalid(ex.Message);
            }
        }

        public static RuleResult AssertChangeType(string value, Type conversionType) {
            return Assert(() =>
           {
               // The converted value is thrown away; only whether the conversion throws matters.
               Convert.ChangeType(value, conversionType, System.Globalization.CultureInfo.InvariantCulture);
           });
        }
    }
}
