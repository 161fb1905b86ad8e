/*
 * Supplies the Outlook ribbon and context-menu XML for archiving, and routes menu clicks to the
 * two archiving callbacks passed to the constructor. GetCustomUI returns the embedded ribbon XML
 * after GetResourceText substitutes resource placeholders. GetContent builds a dynamic menu from
 * an embedded template. It holds a base copy for the default destination and, when enabled
 * profiles exist, a separator and one submenu per profile. Every button id encodes the control id,
 * archiving option and profile id, and ContextMenuClicked splits that id apart again to pick the
 * option, the profile and the target.
 */
using log4net;
using Microsoft.Office.Core;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using System.Xml;
using Outlook = Microsoft.Office.Interop.Outlook;
using stdole;
using PluginArchiverUI.Localization;
using OutlookArchiver.Configuration;

namespace OutlookArchiver
{
    [ComVisible(true)]
    public class Ribbon1 : IRibbonExtensibility
    {
        static readonly ILog log = LogManager.GetLogger(typeof(Ribbon1));

        private IRibbonUI ribbon;
        /// <summary>
        /// Both handlers receive the selection or folder, the chosen archiving option and the
        /// profile id, the last segment of the clicked control id (see ContextMenuClicked).
        /// </summary>
        private Action<Outlook.Selection, ArchivingOptions, string> archiveObjects;
        private Action<Outlook.MAPIFolder, ArchivingOptions, string> archiveFolder;

        public Ribbon1(Action<Outlook.Selection, ArchivingOptions, string> archiveObjects, Action<Outlook.MAPIFolder, ArchivingOptions, string> archiveFolder)
        {
            this.archiveObjects = archiveObjects;
            this.archiveFolder = archiveFolder;
        }

        #region IRibbonExtensibility Members

        /// <summary>
        /// The same embedded ribbon XML is returned whatever ribbon id is asked for.
        /// </summary>
        public string GetCustomUI(string ribbonID)
        {
            return GetResourceText("OutlookArchiver.Ribbon1.xml");
        }

        public string GetContent(IRibbonControl control)
        {
            try
            {
                XmlDocument menu = new XmlDocument();
                XmlReaderSettings settings = new XmlReaderSettings();
                settings.CloseInput = true;
                settings.IgnoreComments = true;
                // Comments are skipped while parsing, so the root's children are elements that
                // GetProfileMenu can cast to XmlElement.
                using (XmlReader reader = XmlReader.Create(new System.IO.StringReader(GetResourceText("OutlookArchiver.Ribbon1.Menu.xml")), settings))
                {
                    menu.Load(reader);
                    // The button with archiveOption 4 is removed from the template before any copy
                    // is made, so neither the base menu nor any profile submenu offers it.
                    menu.FirstChild.RemoveChild(menu.SelectSingleNode("//button[@archiveOption='4']"));
                }

                // GetProfileMenu edits the document it is given, so the base menu and each profile
                // submenu each start from their own clone of the template.
                XmlDocument doc = GetProfileMenu((XmlDocument)menu.Clone(), control.Id);
                IEnumerable<OutlookProfile> profiles = OutlookConfiguration.GetCurrent(true, true).GetEnabledProfiles();
                if (profiles.Any())
                {
                    XmlDocumentFragment docFragment = doc.CreateDocumentFragment();
                    // The separator id is derived from the control id so that it stays distinct
                    // for each dynamic menu built.
                    docFragment.InnerXml = $"<menuSeparator id=\"{control.Id}-separator\" />";
                    doc.DocumentElement.AppendChild(docFragment);
                    foreach (OutlookProfile profile in profiles)
                    {
                        docFragment = doc.CreateDocumentFragment();
                        // Each profile submenu belongs to a different XmlDocument, so it is
                        // serialized and re-parsed into a fragment owned by doc before it is
                        // appended.
                        docFragment.InnerXml = GetProfileMenu(
                            (XmlDocument)menu.Clone(), 
                            control.Id, 
                            profile.Id, 
                            profile.Caption).OuterXml;
                        doc.DocumentElement.AppendChild(docFragment);
                    }
                }

                return doc.OuterXml;
            }
            catch (Exception exception)
            {
                // Errors are logged and offered for reporting, then rethrown so the ribbon
                // callback still fails.
                log.Error(exception);
                Util.OutlookUtil.DisplayReportError(exception);
                throw;
            }
        }

        #endregion

        #region Ribbon Callbacks

        public void Ribbon_Load(IRibbonUI ribbonUI)
        {
            this.ribbon = ribbonUI;
        }

        public IPictureDisp Ribbon_LoadImage(string imageName)
        {
            // A name starting with "$" is indirect: "$Logo" loads the picture named by
            // AppSettings["Logo"], and any other name is loaded as given.
            return Resources.GetPicture(
                imageName.StartsWith("$") 
                    ? PluginArchiver.Configuration.Configuration.AppSettings[imageName.Substring(1)] 
                    : imageName);
        }

        public void ContextMenuClicked(IRibbonControl control)
        {
            // Ids are built as "{controlId}-{option}-{profileId}". The split limit of 5 keeps any
            // extra dashes in the last part. The last part is the profile id and is empty for the
            // base menu. The next-to-last part must parse as an int, or int.Parse throws.
            string[] idParts = control.Id.Split(new char[] { '-' }, 5);
            string profileId = idParts.Last();
            // For "folder-items-menu-1-abc" the parts are folder, items, menu, 1 and abc, which
            // gives option 1 and profile "abc". For the base id "folder-items-menu-1-" the profile
            // id is empty.
            ArchivingOptions archivingOptions = (ArchivingOptions)int.Parse(idParts[idParts.Length - 2]);
            // Item context menus pass a Selection and folder menus pass a MAPIFolder. Any other
            // context is ignored.
            if (control.Context is Outlook.Selection selection)
                this.archiveObjects.Invoke(selection, archivingOptions, profileId);
            else if (control.Context is Outlook.MAPIFolder folder)
                this.archiveFolder.Invoke(folder, archivingOptions, profileId);
        }

        #endregion

        /// <summary>
        /// With no profile id, the template root gets the customUI namespace and becomes the
        /// top-level dynamic menu. With a profile id, it becomes a submenu with id
        /// "{controlId}-{profileId}", labelled with the caption, or with the profile id when the
        /// caption is blank.
        /// </summary>
        private static XmlDocument GetProfileMenu(XmlDocument doc, string controlId, string profileId = null, string caption = null)
        {
            XmlElement menuElement = doc.DocumentElement;
            if (profileId == null)
            {
                menuElement.SetAttribute("xmlns", "http://schemas.microsoft.com/office/2006/01/customui");
            }
            else
            {
                menuElement.SetAttribute("id", $"{controlId}-{profileId}");
                menuElement.SetAttribute("label", Resources.Get(
                    "SEND_USING_PROFILE_FORMAT",
                    string.IsNullOrWhiteSpace(caption) ? profileId : caption));
                menuElement.SetAttribute("image", "Profile.png");
            }
            foreach (XmlElement element in menuElement.ChildNodes)
            {
                // A null profile id interpolates as empty, so base buttons end with a trailing
                // dash, as in "folder-items-menu-2-". Once the option is encoded in the id, the
                // archiveOption attribute is dropped.
                element.SetAttribute("id", $"{controlId}-{element.Attributes["archiveOption"].Value}-{profileId}");
                element.RemoveAttribute("archiveOption");
            }
            // The folder menu relabels its first three buttons by position, so the template's
            // button order must match these three labels.
            if (controlId == "folder-items-menu")
            {
                ((XmlElement)menuElement.ChildNodes[0]).SetAttribute("label", Resources.Get("OBJECT_S_IN_SELECTED_FOLDER"));
                ((XmlElement)menuElement.ChildNodes[1]).SetAttribute("label", Resources.Get("ATTACHMENTS_OF_OBJECT_S_IN_SELECTED_FOLDER"));
                ((XmlElement)menuElement.ChildNodes[2]).SetAttribute("label", Resources.Get("OBJECT_S_WITHOUT_ATTACHMENTS_IN_SELECTED_FOLDER"));
            }
            
            return doc;
        }

        /// <summary>
        /// The resource name is matched case-insensitively, and null is returned when no resource
        /// matches. "$Resources.KEY" becomes Resources.Get("KEY"), and "$Resources.KEY|SETTING"
        /// becomes Resources.Get("KEY", AppSettings["SETTING"]), so labels can embed a configured
        /// value.
        /// </summary>
        private static string GetResourceText(string resourceName)
        {
            Assembly assembly = Assembly.GetExecutingAssembly();
            string[] resourceNames = assembly.GetManifestResourceNames();
            for (int i = 0; i < resourceNames.Length; ++i)
            {
                if (string.Compare(resourceName, resourceNames[i], StringComparison.OrdinalIgnoreCase) == 0)
                {
                    using (System.IO.StreamReader resourceReader = new System.IO.StreamReader(assembly.GetManifestResourceStream(resourceNames[i])))
                    {
                        if (resourceReader != null)
                        {
                            return Regex.Replace(
                                resourceReader.ReadToEnd(),
                                @"\$Resources\.(?<resourceKey>.\w+)(\|(?<settingKey>.\w+)){0,1}",
                                m => m.Groups["settingKey"].Success 
                                    ? Resources.Get(m.Groups["resourceKey"].Value, PluginArchiver.Configuration.Configuration.AppSettings[m.Groups["settingKey"].Value]) 
                                    : Resources.Get(m.Groups["resourceKey"].Value));
                        }
                    }
                }
            }
            return null;
        }
    }
}
