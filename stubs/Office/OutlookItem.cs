// Stand-in for the Outlook interop library's items (Microsoft.Office.Interop.Outlook): mail,
// appointment, contact, meeting, note, post and task items, their recipients, attachments, user
// properties and address entries, with only the members that the add-ins call.
//
// An item is a plain text file (the stand-in's own ".msg" format): header lines "Name: value"
// (a value's "\", CR and LF written as \\, \r and \n), an empty line, then the body as it is:
//   MessageClass: IPM.Note            (IPM.Appointment, IPM.Contact, IPM.Schedule.Meeting...,
//                                      IPM.StickyNote, IPM.Post, IPM.Task)
//   Subject: ...                      BodyFormat: olFormatPlain | olFormatHTML | olFormatRichText
//   From: Name <address>              To / Cc / Bcc: Name <address>; address; ...
//   SentOn / ReceivedTime / CreationTime: 2024-05-01T10:00:00.0000000+02:00
//   ConversationIndex: hex            ConversationTopic: ...
//   Property: name|olText|value       (a user property: olText, olNumber, olInteger, olYesNo, olDateTime)
//   Attachment: file name|olByValue|base64:...   (or olEmbeddeditem for an item; the last field
//                                      may instead be a file path, relative to the item's file)
// In a mailbox the file name (without ".msg") is the item's EntryID.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;

namespace Microsoft.Office.Interop.Outlook
{
    public enum OlBodyFormat { olFormatUnspecified, olFormatPlain, olFormatHTML, olFormatRichText }
    public enum OlSaveAsType { olTXT, olRTF, olTemplate, olMSG, olDoc, olHTML, olMHTML, olMSGUnicode }
    public enum OlUserPropertyType { olText, olNumber, olInteger, olYesNo, olDateTime }
    public enum OlAttachmentType { olByValue, olByReference, olEmbeddeditem, olOLE }
    public enum OlRecipientSelectors { olShowNone, olShowTo, olShowToCc }
    public enum OlAddressEntryUserType { olSmtpAddressEntry, olExchangeUserAddressEntry, olExchangeDistributionListAddressEntry, olExchangeRemoteUserAddressEntry }

    public class MailItem : _MailItem { }
    public class _MailItem : OutlookItem { }
    public class AppointmentItem : OutlookItem { }
    public class ContactItem : OutlookItem { }
    public class MeetingItem : OutlookItem { }
    public class NoteItem : OutlookItem { }
    public class PostItem : OutlookItem { }
    public class TaskItem : OutlookItem { }

    /// <summary>What every kind of item holds here; the kinds differ only by type.</summary>
    public abstract class OutlookItem
    {
        private static readonly (string MessageClass, OlItemType Type, Func<OutlookItem> New)[] kinds =
        {
            ("IPM.Note", OlItemType.olMailItem, () => new MailItem()), ("IPM.Appointment", OlItemType.olAppointmentItem, () => new AppointmentItem()),
            ("IPM.Contact", OlItemType.olContactItem, () => new ContactItem()), ("IPM.Schedule.Meeting", (OlItemType)(-1), () => new MeetingItem()),
            ("IPM.StickyNote", OlItemType.olNoteItem, () => new NoteItem()), ("IPM.Post", OlItemType.olPostItem, () => new PostItem()),
            ("IPM.Task", OlItemType.olTaskItem, () => new TaskItem())
        };

        private Application application;
        private string file;
        private string content = "";
        internal List<ItemProperty> properties = new List<ItemProperty>();
        internal List<Recipient> recipients = new List<Recipient>();
        internal List<Attachment> attachments = new List<Attachment>();

        internal static OutlookItem Create(Application application, OlItemType type)
        {
            var kind = kinds.First(k => k.Type == type);
            var item = kind.New();
            item.application = application;
            item.MessageClass = kind.MessageClass;
            item.CreationTime = DateTime.Now;
            item.ConversationIndex = NewId(22);
            return item;
        }

        /// <summary>The item in the file at path; folder is null for an item not in the mailbox.</summary>
        internal static OutlookItem Load(Application application, string path, MAPIFolder folder)
        {
            var item = Parse(application, File.ReadAllText(path), Path.GetDirectoryName(Path.GetFullPath(path)));
            item.file = folder == null ? null : path;
            item.Parent = folder;
            return item;
        }

        private static OutlookItem Parse(Application application, string text, string directory)
        {
            var match = Regex.Match(text, @"\r?\n\r?\n");
            var headers = (match.Success ? text.Substring(0, match.Index) : text).Split('\n').Select(l => l.TrimEnd('\r')).Where(l => l.Contains(':'))
                .Select(l => (Name: l.Substring(0, l.IndexOf(':')).Trim(), Value: Unescape(l.Substring(l.IndexOf(':') + 1).Trim()))).ToList();
            string Get(string name) => headers.LastOrDefault(h => h.Name.Equals(name, StringComparison.OrdinalIgnoreCase)).Value;
            DateTime Date(string name) => string.IsNullOrEmpty(Get(name)) ? DateTime.MinValue : DateTime.Parse(Get(name), CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
            var messageClass = Get("MessageClass") ?? "IPM.Note";
            var item = kinds.FirstOrDefault(k => messageClass.StartsWith(k.MessageClass, StringComparison.OrdinalIgnoreCase)).New?.Invoke() ?? new PostItem();
            item.application = application;
            item.MessageClass = messageClass;
            item.Subject = Get("Subject");
            item.BodyFormat = Enum.TryParse(Get("BodyFormat"), out OlBodyFormat bodyFormat) ? bodyFormat : OlBodyFormat.olFormatPlain;
            item.content = match.Success ? text.Substring(match.Index + match.Length) : "";
            var from = Recipient.Parse(Get("From"), 0).FirstOrDefault();
            item.SenderName = from?.Name;
            item.SenderEmailAddress = from?.Address;
            item.recipients = Recipient.Parse(Get("To"), 1).Concat(Recipient.Parse(Get("Cc"), 2)).Concat(Recipient.Parse(Get("Bcc"), 3)).ToList();
            item.SentOn = Date("SentOn");
            item.ReceivedTime = Date("ReceivedTime");
            item.CreationTime = Date("CreationTime");
            item.ConversationIndex = Get("ConversationIndex") ?? NewId(22);
            item.ConversationTopic = Get("ConversationTopic");
            foreach(var value in headers.Where(h => h.Name.Equals("Property", StringComparison.OrdinalIgnoreCase)).Select(h => h.Value.Split(new[] { '|' }, 3)))
            {
                var type = (OlUserPropertyType)Enum.Parse(typeof(OlUserPropertyType), value[1]);
                item.properties.Add(new ItemProperty(value[0], type) { Value = ItemProperty.FromText(type, value[2]) });
            }
            foreach(var value in headers.Where(h => h.Name.Equals("Attachment", StringComparison.OrdinalIgnoreCase)).Select(h => h.Value.Split(new[] { '|' }, 3)))
                item.attachments.Add(new Attachment(value[0], (OlAttachmentType)Enum.Parse(typeof(OlAttachmentType), value[1]),
                    value[2].StartsWith("base64:") ? Convert.FromBase64String(value[2].Substring(7)) : File.ReadAllBytes(Path.Combine(directory, value[2].Replace('\\', Path.DirectorySeparatorChar)))));
            return item;
        }

        internal string Serialize()
        {
            string Date(DateTime date) => date == DateTime.MinValue ? "" : date.ToString("o", CultureInfo.InvariantCulture);
            string Recipients(int type) => string.Join("; ", recipients.Where(r => r.Type == type).Select(r => r.ToString()));
            var headers = new List<(string, string)>
            {
                ("MessageClass", MessageClass), ("Subject", Subject), ("BodyFormat", BodyFormat.ToString()),
                ("From", new Recipient(SenderName, SenderEmailAddress, 0).ToString()), ("To", Recipients(1)), ("Cc", Recipients(2)), ("Bcc", Recipients(3)),
                ("SentOn", Date(SentOn)), ("ReceivedTime", Date(ReceivedTime)), ("CreationTime", Date(CreationTime)),
                ("ConversationIndex", ConversationIndex), ("ConversationTopic", ConversationTopic)
            };
            headers.AddRange(properties.Select(p => ("Property", $"{p.Name}|{p.Type}|{ItemProperty.ToText(p.Type, p.Value)}")));
            headers.AddRange(attachments.Select(a => ("Attachment", $"{a.FileName}|{a.Type}|base64:{Convert.ToBase64String(a.content)}")));
            return string.Concat(headers.Where(h => !string.IsNullOrEmpty(h.Item2)).Select(h => $"{h.Item1}: {Escape(h.Item2)}\r\n")) + "\r\n" + content;
        }

        private static string Escape(string value) => value.Replace("\\", "\\\\").Replace("\r", "\\r").Replace("\n", "\\n");
        private static string Unescape(string value) => Regex.Replace(value, @"\\([\\rn])", m => m.Groups[1].Value == "r" ? "\r" : m.Groups[1].Value == "n" ? "\n" : "\\");
        private static string NewId(int bytes) => string.Concat(Guid.NewGuid().ToByteArray().Concat(Guid.NewGuid().ToByteArray()).Take(bytes).Select(b => b.ToString("X2")));

        public string MessageClass { get; set; }
        public string EntryID => file == null ? null : Path.GetFileNameWithoutExtension(file);
        public object Parent { get; private set; }
        public string Subject { get; set; }
        public string SenderName { get; set; }
        public string SenderEmailAddress { get; set; }
        public string Organizer => SenderName;
        public AddressEntry Sender => string.IsNullOrEmpty(SenderEmailAddress) ? null : new AddressEntry(SenderName, SenderEmailAddress);
        public DateTime SentOn { get; set; }
        public DateTime ReceivedTime { get; set; }
        public DateTime CreationTime { get; set; }
        public string ConversationIndex { get; set; }
        public string ConversationTopic { get => conversationTopic ?? Subject; set => conversationTopic = value; }
        private string conversationTopic;
        public OlBodyFormat BodyFormat { get; set; }
        public Recipients Recipients => new Recipients(this);
        public Attachments Attachments => new Attachments(this);
        public ItemProperties ItemProperties => new ItemProperties(this);

        /// <summary>The plain text of the body, whatever its format.</summary>
        public string Body
        {
            get => BodyFormat == OlBodyFormat.olFormatHTML ? WebUtility.HtmlDecode(Regex.Replace(Regex.Replace(Regex.Replace(content, @"<(head|style|script)\b[\s\S]*?</\1>", "", RegexOptions.IgnoreCase), @"<br\s*/?>|</p>", "\r\n", RegexOptions.IgnoreCase), "<[^>]*>", ""))
                : BodyFormat == OlBodyFormat.olFormatRichText ? Regex.Replace(Regex.Replace(Regex.Replace(content, @"\\par\b ?", "\r\n"), @"\\[a-z]+-?\d* ?|(?<!\\)[{}]", ""), @"\\([\\{}])", "$1")
                : content;
            set
            {
                BodyFormat = OlBodyFormat.olFormatPlain;
                content = value ?? "";
            }
        }

        public string HTMLBody
        {
            get => BodyFormat == OlBodyFormat.olFormatHTML ? content : $"<html><body>{WebUtility.HtmlEncode(Body).Replace("\r\n", "<br>").Replace("\n", "<br>")}</body></html>";
            set
            {
                BodyFormat = OlBodyFormat.olFormatHTML;
                content = value ?? "";
            }
        }

        public byte[] RTFBody
        {
            get => Encoding.UTF8.GetBytes(BodyFormat == OlBodyFormat.olFormatRichText ? content : $"{{\\rtf1\\ansi {Regex.Replace(Body, @"[\\{}]", @"\$0").Replace("\r\n", "\\par ").Replace("\n", "\\par ")}}}");
            set
            {
                BodyFormat = OlBodyFormat.olFormatRichText;
                content = Encoding.UTF8.GetString(value);
            }
        }

        public string To { get => GetRecipients(1); set => SetRecipients(1, value); }
        public string CC { get => GetRecipients(2); set => SetRecipients(2, value); }
        public string BCC { get => GetRecipients(3); set => SetRecipients(3, value); }
        private string GetRecipients(int type) => string.Join("; ", recipients.Where(r => r.Type == type).Select(r => r.Name));
        private void SetRecipients(int type, string value) => recipients = recipients.Where(r => r.Type != type).Concat(Recipient.Parse(value, type)).ToList();

        /// <summary>Writes the item to its file; an item not yet in the mailbox goes to Drafts.</summary>
        public void Save()
        {
            // Any kind of new item goes to Drafts in this stub. Outlook saves each kind to its own
            // default folder: an appointment to the Calendar, a contact to Contacts and a task to
            // Tasks.
            if(file == null)
                Move(application.Session.GetDefaultFolder(OlDefaultFolders.olFolderDrafts));
            else
                File.WriteAllText(file, Serialize());
        }

        public void SaveAs(string Path, object Type = null)
        {
            switch(Type is OlSaveAsType type ? type : OlSaveAsType.olMSG)
            {
                // A template is written in the same text format as a message in this stub, not as
                // a separate template file.
                case OlSaveAsType.olMSG: case OlSaveAsType.olMSGUnicode: case OlSaveAsType.olTemplate: File.WriteAllText(Path, Serialize()); break;
                case OlSaveAsType.olHTML: case OlSaveAsType.olMHTML: File.WriteAllText(Path, HTMLBody); break;
                case OlSaveAsType.olRTF: File.WriteAllBytes(Path, RTFBody); break;
                // In this stub olTXT and olDoc both write this plain-text header and body, unlike
                // Outlook, which writes a Word document for olDoc.
                default:
                    File.WriteAllText(Path, $"From:\t{new Recipient(SenderName, SenderEmailAddress, 0)}\r\n{(SentOn == DateTime.MinValue ? "" : $"Sent:\t{SentOn:F}\r\n")}To:\t{To}\r\n{(string.IsNullOrEmpty(CC) ? "" : $"Cc:\t{CC}\r\n")}Subject:\t{Subject}\r\n"
                        + string.Concat(attachments.Select(a => $"Attachment:\t{a.FileName}\r\n")) + $"\r\n{Body}");
                    break;
            }
        }

        /// <summary>Moves the item's file into the folder (raising its ItemAdd) and returns the moved item.</summary>
        public object Move(MAPIFolder DestFldr)
        {
            var path = System.IO.Path.Combine(DestFldr.DiskPath, $"{EntryID ?? NewId(16)}.msg");
            if(File.Exists(path))
                path = System.IO.Path.Combine(DestFldr.DiskPath, $"{NewId(16)}.msg");
            File.WriteAllText(path, Serialize());
            if(file != null)
                File.Delete(file);
            file = path;
            Parent = DestFldr;
            DestFldr.Items.OnItemAdd(Load(application, path, DestFldr));
            return this;
        }

        /// <summary>Moves the item to Deleted Items, or deletes it there.</summary>
        public void Delete()
        {
            var deletedItems = application.Session.GetDefaultFolder(OlDefaultFolders.olFolderDeletedItems);
            if(Parent != deletedItems)
                Move(deletedItems);
            else
            {
                File.Delete(file);
                file = null;
            }
        }

        /// <summary>
        /// No window opens and Modal is ignored in this stub. The only effect is the host's
        /// Displayed event, whereas Outlook shows the item in an inspector.
        /// </summary>
        public void Display(object Modal = null) => application.OnDisplayed(this);

        public override string ToString() => $"{MessageClass} {EntryID}: {Subject}";
    }

    public class Recipient
    {
        internal Recipient(string name, string address, int type)
        {
            Name = string.IsNullOrEmpty(name) ? address : name;
            Address = address;
            Type = type;
            // Only this one schema name answers in this stub, and any other GetProperty call
            // throws MAPI's "not found". Outlook's accessor exposes many more MAPI properties of a
            // recipient.
            PropertyAccessor = new PropertyAccessor(new Dictionary<string, object> { { "http://schemas.microsoft.com/mapi/proptag/0x39FE001E", address } });
        }

        internal static IEnumerable<Recipient> Parse(string value, int type) => (value ?? "").Split(';').Select(s => s.Trim()).Where(s => s.Length > 0)
            .Select(s => Regex.Match(s, @"^(.*?)\s*<([^>]*)>$|^.*$")).Select(m => new Recipient(m.Groups[1].Value, m.Groups[2].Success ? m.Groups[2].Value : m.Value, type));

        public string Name { get; }
        public string Address { get; }
        /// <summary>1 To, 2 Cc, 3 Bcc.</summary>
        public int Type { get; }
        public PropertyAccessor PropertyAccessor { get; }
        public override string ToString() => string.IsNullOrEmpty(Address) ? "" : Name == Address ? Address : $"{Name} <{Address}>";
    }

    public class Recipients : IEnumerable
    {
        private readonly OutlookItem item;

        internal Recipients(OutlookItem item) => this.item = item;

        public int Count => item.recipients.Count;
        public Recipient this[object Index] => item.recipients[(int)Index - 1];
        public Recipient Add(string Name)
        {
            var recipient = Recipient.Parse(Name, 1).First();
            item.recipients.Add(recipient);
            return recipient;
        }
        public IEnumerator GetEnumerator() => item.recipients.ToList().GetEnumerator();
    }

    public class AddressEntry
    {
        internal AddressEntry(string name, string address)
        {
            Name = name;
            Address = address;
            PropertyAccessor = new PropertyAccessor(new Dictionary<string, object> { { "http://schemas.microsoft.com/mapi/proptag/0x39FE001E", address } });
        }

        public string ID => Address;
        public string Name { get; }
        public string Address { get; }
        /// <summary>Every address here is an Internet one.</summary>
        public string Type => "SMTP";
        public OlAddressEntryUserType AddressEntryUserType => OlAddressEntryUserType.olSmtpAddressEntry;
        public PropertyAccessor PropertyAccessor { get; }
        /// <summary>
        /// Always null in this stub, because every entry here is SMTP. Outlook returns an
        /// ExchangeUser for an Exchange user entry.
        /// </summary>
        public ExchangeUser GetExchangeUser() => null;
        /// <summary>
        /// Always null in this stub. Outlook returns the list for an Exchange distribution list
        /// entry.
        /// </summary>
        public ExchangeDistributionList GetExchangeDistributionList() => null;
    }

    public class ExchangeUser
    {
        public string PrimarySmtpAddress { get; set; }
    }

    public class ExchangeDistributionList
    {
        public string PrimarySmtpAddress { get; set; }
    }

    /// <summary>MAPI properties by schema name; a missing one throws MAPI's "not found".</summary>
    public class PropertyAccessor
    {
        private readonly Dictionary<string, object> values;

        internal PropertyAccessor(Dictionary<string, object> values) => this.values = values;

        public dynamic GetProperty(string SchemaName) => values.TryGetValue(SchemaName, out var value) ? value : throw Application.NotFound(SchemaName);
    }

    public class Attachment
    {
        internal readonly byte[] content;

        internal Attachment(string fileName, OlAttachmentType type, byte[] content)
        {
            FileName = fileName;
            Type = type;
            this.content = content;
            // The accessor starts empty, so every GetProperty call on an attachment throws "not
            // found" in this stub. Outlook returns the attachment's MAPI properties.
            PropertyAccessor = new PropertyAccessor(new Dictionary<string, object>());
        }

        public string FileName { get; }
        public string DisplayName => FileName;
        public OlAttachmentType Type { get; }
        public int Size => content.Length;
        public PropertyAccessor PropertyAccessor { get; }
        public void SaveAsFile(string Path) => File.WriteAllBytes(Path, content);
    }

    public class Attachments : IEnumerable
    {
        private readonly OutlookItem item;

        internal Attachments(OutlookItem item) => this.item = item;

        public int Count => item.attachments.Count;
        public Attachment this[object Index] => item.attachments[(int)Index - 1];

        /// <summary>Attaches a copy of a file (Source is its path) or of an item.</summary>
        public Attachment Add(object Source, object Type = null, object Position = null, object DisplayName = null)
        {
            var attachment = Source is OutlookItem source ? new Attachment($"{source.Subject}.msg", OlAttachmentType.olEmbeddeditem, Encoding.UTF8.GetBytes(source.Serialize()))
                : new Attachment(Path.GetFileName((string)Source), OlAttachmentType.olByValue, File.ReadAllBytes((string)Source));
            item.attachments.Add(attachment);
            return attachment;
        }

        public IEnumerator GetEnumerator() => item.attachments.ToList().GetEnumerator();
    }

    public class ItemProperty
    {
        internal ItemProperty(string name, OlUserPropertyType type)
        {
            Name = name;
            Type = type;
        }

        public string Name { get; }
        public OlUserPropertyType Type { get; }
        public object Value { get; set; }

        internal static string ToText(OlUserPropertyType type, object value) => value is DateTime date ? date.ToString("o", CultureInfo.InvariantCulture) : Convert.ToString(value, CultureInfo.InvariantCulture);

        internal static object FromText(OlUserPropertyType type, string text)
        {
            switch(type)
            {
                case OlUserPropertyType.olDateTime: return DateTime.Parse(text, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
                case OlUserPropertyType.olNumber: return double.Parse(text, CultureInfo.InvariantCulture);
                case OlUserPropertyType.olInteger: return int.Parse(text, CultureInfo.InvariantCulture);
                case OlUserPropertyType.olYesNo: return bool.Parse(text);
                default: return text;
            }
        }
    }

    /// <summary>An item's user properties; an unknown name gives null.</summary>
    public class ItemProperties : IEnumerable
    {
        private readonly OutlookItem item;

        internal ItemProperties(OutlookItem item) => this.item = item;

        public int Count => item.properties.Count;
        /// <summary>
        /// Only user properties added to the item appear in this stub, unlike Outlook, whose
        /// ItemProperties also holds the item's built-in properties such as Subject.
        /// </summary>
        public ItemProperty this[object Index] => Index is string name ? item.properties.FirstOrDefault(p => p.Name == name) : item.properties[(int)Index - 1];

        public ItemProperty Add(string Name, OlUserPropertyType Type, object AddToFolderFields = null, object DisplayFormat = null)
        {
            var property = new ItemProperty(Name, Type);
            item.properties.Add(property);
            return property;
        }

        public IEnumerator GetEnumerator() => item.properties.ToList().GetEnumerator();
    }
}
