// Stand-in for the Outlook interop library (Microsoft.Office.Interop.Outlook): the application,
// its session, folders, explorer and events, with only the members that the add-ins call.
// The mailbox is a folder tree on disk: <mailbox>\<store>\<folder>\...\<EntryID>.msg, one
// directory per Outlook folder (the first store holds Inbox, Sent Items, Outbox, Drafts and
// Deleted Items, created when missing), one item per file in the format of OutlookItem.cs.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using Microsoft.Office.Core;

namespace Microsoft.Office.Interop.Outlook
{
    public enum OlDefaultFolders { olFolderDeletedItems, olFolderOutbox, olFolderSentMail, olFolderInbox, olFolderDrafts }
    public enum OlItemType { olMailItem, olAppointmentItem, olContactItem, olTaskItem, olNoteItem, olPostItem }

    public delegate void ItemSendEventHandler(object Item, ref bool Cancel);
    public delegate void NewMailExEventHandler(string EntryIDCollection);
    public delegate void QuitEventHandler();
    public delegate void ItemContextMenuDisplayEventHandler(CommandBar CommandBar, Selection Selection);
    public delegate void FolderContextMenuDisplayEventHandler(CommandBar CommandBar, MAPIFolder Folder);
    public delegate void ItemAddEventHandler(object Item);

    /// <summary>Holds the Application property, which a class cannot declare under its own name.</summary>
    public abstract class _Application
    {
        public Application Application => (Application)this;
    }

    public class Application : _Application
    {
        /// <summary>The host's constructor: the mailbox folder and the MAPI profile in use.</summary>
        public Application(string mailboxPath, string profileName = null)
        {
            Session = new NameSpace(this, Path.GetFullPath(mailboxPath), profileName ?? DefaultProfileName);
            explorer = new Explorer(Session.GetDefaultFolder(OlDefaultFolders.olFolderInbox));
        }

        private readonly Explorer explorer;
        internal readonly Dictionary<string, MAPIFolder> folders = new Dictionary<string, MAPIFolder>(StringComparer.OrdinalIgnoreCase);

        public string DefaultProfileName => "Outlook";
        public NameSpace Session { get; }
        /// <summary>
        /// The Type argument is ignored in this stub. Outlook takes only "MAPI" as the namespace
        /// type.
        /// </summary>
        public NameSpace GetNamespace(string Type) => Session;
        public Explorer ActiveExplorer() => explorer;
        public object CreateItem(OlItemType ItemType) => OutlookItem.Create(this, ItemType);
        /// <summary>
        /// InFolder is ignored in this stub. The item has no folder until it is saved or moved,
        /// unlike Outlook, which creates the item in the folder given.
        /// </summary>
        public object CreateItemFromTemplate(string TemplatePath, object InFolder = null) => OutlookItem.Load(this, TemplatePath, null);

        public event ItemSendEventHandler ItemSend;
        public event NewMailExEventHandler NewMailEx;
        public event QuitEventHandler Quit;
        public event ItemContextMenuDisplayEventHandler ItemContextMenuDisplay;
        public event FolderContextMenuDisplayEventHandler FolderContextMenuDisplay;

        /// <summary>For the host: raised when an item is displayed (MailItem.Display).</summary>
        public event Action<object> Displayed;
        internal void OnDisplayed(object item) => Displayed?.Invoke(item);

        // What the host does on a user's behalf.

        /// <summary>
        /// Sends a mail as the Send button does: ItemSend, then, unless cancelled, the mail with its
        /// sent date lands in Sent Items (ItemAdd there).
        /// </summary>
        public bool Send(object item)
        {
            var cancel = false;
            ItemSend?.Invoke(item, ref cancel);
            if(cancel)
                return false;
            var mail = (OutlookItem)item;
            mail.SentOn = DateTime.Now;
            mail.Move(Session.GetDefaultFolder(OlDefaultFolders.olFolderSentMail));
            return true;
        }

        /// <summary>Delivers the item file at path into the Inbox (ItemAdd, then NewMailEx).</summary>
        public string Deliver(string path)
        {
            var item = OutlookItem.Load(this, path, null);
            item.ReceivedTime = DateTime.Now;
            item.Move(Session.GetDefaultFolder(OlDefaultFolders.olFolderInbox));
            NewMailEx?.Invoke(item.EntryID);
            return item.EntryID;
        }

        public void RaiseQuit() => Quit?.Invoke();
        public void RaiseItemContextMenuDisplay(CommandBar commandBar, Selection selection) => ItemContextMenuDisplay?.Invoke(commandBar, selection);
        public void RaiseFolderContextMenuDisplay(CommandBar commandBar, MAPIFolder folder) => FolderContextMenuDisplay?.Invoke(commandBar, folder);

        internal MAPIFolder GetFolder(string path)
        {
            path = Path.GetFullPath(path).TrimEnd(Path.DirectorySeparatorChar);
            if(!folders.TryGetValue(path, out var folder))
                folders.Add(path, folder = new MAPIFolder(this, path));
            return folder;
        }

        internal static COMException NotFound(string what) => new COMException($"Not found: {what}", unchecked((int)0x8004010F));
    }

    public class NameSpace
    {
        internal NameSpace(Application application, string root, string profileName)
        {
            Application = application;
            Root = root;
            CurrentProfileName = profileName;
            Directory.CreateDirectory(root);
            if(!Directory.EnumerateDirectories(root).Any())
                Directory.CreateDirectory(Path.Combine(root, "user@mailbox.example"));
            var store = Directory.EnumerateDirectories(root).OrderBy(d => d, StringComparer.Ordinal).First();
            foreach(var name in defaultFolderNames.Values)
                Directory.CreateDirectory(Path.Combine(store, name));
            DefaultStore = application.GetFolder(store);
        }

        private static readonly Dictionary<OlDefaultFolders, string> defaultFolderNames = new Dictionary<OlDefaultFolders, string>
        {
            { OlDefaultFolders.olFolderInbox, "Inbox" }, { OlDefaultFolders.olFolderSentMail, "Sent Items" }, { OlDefaultFolders.olFolderOutbox, "Outbox" },
            { OlDefaultFolders.olFolderDrafts, "Drafts" }, { OlDefaultFolders.olFolderDeletedItems, "Deleted Items" }
        };

        internal Application Application { get; }
        internal string Root { get; }
        internal MAPIFolder DefaultStore { get; }

        public string CurrentProfileName { get; }
        public Folders Folders => new Folders(Application, Root);
        public MAPIFolder GetDefaultFolder(OlDefaultFolders FolderType) => DefaultStore.Folders[defaultFolderNames[FolderType]];

        /// <summary>
        /// EntryIDStore is ignored in this stub. Every store under the mailbox root is searched for
        /// a file whose name matches the EntryID.
        /// </summary>
        public object GetItemFromID(string EntryIDItem, object EntryIDStore = null)
        {
            var path = Directory.EnumerateFiles(Root, "*.msg", SearchOption.AllDirectories).FirstOrDefault(p => Path.GetFileNameWithoutExtension(p) == EntryIDItem) ?? throw Application.NotFound(EntryIDItem);
            return OutlookItem.Load(Application, path, Application.GetFolder(Path.GetDirectoryName(path)));
        }
    }

    public class MAPIFolder
    {
        internal MAPIFolder(Application application, string path)
        {
            Application = application;
            DiskPath = path;
            Items = new Items(this);
        }

        internal Application Application { get; }
        internal string DiskPath { get; }

        public string Name => Path.GetFileName(DiskPath);
        public string FolderPath => "\\\\" + DiskPath.Substring(Application.Session.Root.Length + 1).Replace(Path.DirectorySeparatorChar, '\\');
        public Items Items { get; }
        public Folders Folders => new Folders(Application, DiskPath);
        public object Parent => Path.GetDirectoryName(DiskPath) == Application.Session.Root ? Application.Session : (object)Application.GetFolder(Path.GetDirectoryName(DiskPath));
        public override string ToString() => FolderPath;
    }

    public class Folders : IEnumerable
    {
        private readonly Application application;
        private readonly string path;

        internal Folders(Application application, string path)
        {
            this.application = application;
            this.path = path;
        }

        private IEnumerable<MAPIFolder> List => Directory.EnumerateDirectories(path).OrderBy(d => d, StringComparer.Ordinal).Select(application.GetFolder);

        public int Count => List.Count();

        /// <summary>A folder by name (case-insensitive) or 1-based index; a missing one throws MAPI's "not found".</summary>
        public MAPIFolder this[object Index] => (Index is string name ? List.FirstOrDefault(f => string.Equals(f.Name, name, StringComparison.OrdinalIgnoreCase)) : List.ElementAtOrDefault((int)Index - 1)) ?? throw Application.NotFound($"{path}{Path.DirectorySeparatorChar}{Index}");

        /// <summary>
        /// Type is ignored in this stub. An existing folder with that name is returned instead of
        /// an error, unlike Outlook, which refuses to create a folder whose name is already taken
        /// among its siblings.
        /// </summary>
        public MAPIFolder Add(string Name, object Type = null) => application.GetFolder(Directory.CreateDirectory(Path.Combine(path, Name)).FullName);

        public IEnumerator GetEnumerator() => List.ToList().GetEnumerator();
    }

    /// <summary>The items of a folder, read from disk at each access, in file name order.</summary>
    public class Items : IEnumerable
    {
        private readonly MAPIFolder folder;

        internal Items(MAPIFolder folder) => this.folder = folder;

        private List<string> Paths => Directory.Exists(folder.DiskPath) ? Directory.EnumerateFiles(folder.DiskPath, "*.msg").OrderBy(p => p, StringComparer.Ordinal).ToList() : new List<string>();

        public int Count => Paths.Count;
        public object this[object Index] => OutlookItem.Load(folder.Application, Paths[(int)Index - 1], folder);

        public event ItemAddEventHandler ItemAdd;
        internal void OnItemAdd(object item) => ItemAdd?.Invoke(item);

        public IEnumerator GetEnumerator() => Paths.Select(p => OutlookItem.Load(folder.Application, p, folder)).ToList().GetEnumerator();
    }

    public class Explorer
    {
        internal Explorer(MAPIFolder currentFolder) => CurrentFolder = currentFolder;

        public MAPIFolder CurrentFolder { get; set; }
        public Selection Selection { get; set; } = new Selection(new object[0]);
        public CommandBars CommandBars { get; } = new CommandBars();
    }

    public class Selection : IEnumerable
    {
        private readonly List<object> items;

        public Selection(IEnumerable<object> items) => this.items = items.ToList();

        public int Count => items.Count;
        public object this[object Index] => items[(int)Index - 1];
        public IEnumerator GetEnumerator() => items.GetEnumerator();
    }
}
