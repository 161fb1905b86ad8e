/*
 * Wraps a single Outlook item (appointment, contact, mail, meeting, note, post or task) and gives
 * callers one set of properties and actions, each of which tests the item's runtime type and
 * forwards to the matching interop member. Instances come only from Create, which refuses any
 * other kind of object. Intermediate COM objects fetched from the item, such as folders, recipient
 * lists, property collections and attachments, are released in finally blocks so the caller never
 * has to manage them. Extended properties can be read or written, with writes retried through Save
 * and Refresh when Outlook denies access. Attachments are exposed as a lazily filtered sequence of
 * child objects.
 */
using log4net;
using Microsoft.Office.Interop.Outlook;
using OutlookArchiver.Util;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Tools.Utilities.Util;

namespace OutlookArchiver
{
	class OutlookObject : IDisposable
	{
		static readonly ILog log = LogManager.GetLogger(typeof(OutlookObject));

		/// <summary>
		/// The wrapped COM item. It is always one of the seven supported types when built by
		/// Create, but becomes null if Refresh cannot resolve an entry id.
		/// </summary>
		object item;
		/// <summary>
		/// Explicit entry id set through the EntryID setter; when non-null it takes priority over
		/// the item's own EntryID in the getter and in Refresh.
		/// </summary>
		string entryID;

		List<Exception> exceptions = new List<Exception>();
		public List<Exception> Exceptions
		{
			get { return exceptions; }
		}

		public string EntryID
		{
			get
			{
				// A stored override wins, so Refresh can reload an item under an id the caller
				// chose rather than the one the current item reports.
				if (entryID != null)
					return entryID;

				if (item is AppointmentItem)
					return ((AppointmentItem)item).EntryID;
				else if (item is ContactItem)
					return ((ContactItem)item).EntryID;
				else if (item is MailItem)
					return ((MailItem)item).EntryID;
				else if (item is MeetingItem)
					return ((MeetingItem)item).EntryID;
				else if (item is NoteItem)
					return ((NoteItem)item).EntryID;
				else if (item is PostItem)
					return ((PostItem)item).EntryID;
				else if (item is TaskItem)
					return ((TaskItem)item).EntryID;

				return null;
			}
			set
			{
				entryID = value;
			}
		}

		object Parent
		{
			get
			{
				if (item is AppointmentItem)
					return ((AppointmentItem)item).Parent;
				else if (item is ContactItem)
					return ((ContactItem)item).Parent;
				else if (item is MailItem)
					return ((MailItem)item).Parent;
				else if (item is MeetingItem)
					return ((MeetingItem)item).Parent;
				else if (item is NoteItem)
					return ((NoteItem)item).Parent;
				else if (item is PostItem)
					return ((PostItem)item).Parent;
				else if (item is TaskItem)
					return ((TaskItem)item).Parent;

				return null;
			}
		}

		MAPIFolder ParentFolder
		{
			get
			{
				// The parent is not always a folder; the as-cast yields null in that case, and
				// FolderPath then returns null.
				return Parent as MAPIFolder;
			}
		}

		public string FolderPath
		{
			get
			{
				MAPIFolder parentFolder = ParentFolder;
				if (parentFolder == null)
					return null;
				try
				{
					// The path string is read before the finally runs, so releasing the folder
					// afterwards does not affect the returned value.
					return parentFolder.FolderPath;
				}
				finally
				{
					if (System.Runtime.InteropServices.Marshal.IsComObject(parentFolder))
						System.Runtime.InteropServices.Marshal.ReleaseComObject(parentFolder);
				}
			}
		}

		public string Sender
		{
			get
			{
				if (item is AppointmentItem)
					return ((AppointmentItem)item).Organizer;
				else if (item is MailItem)
					return OutlookUtil.GetSender((MailItem)item);
				else if (item is MeetingItem)
					return OutlookUtil.GetSender((MeetingItem)item);
				else if (item is PostItem)
					return OutlookUtil.GetSender((PostItem)item);

				return null;
			}
		}

		Recipients Recipients
		{
			get
			{
				if (item is AppointmentItem)
					return ((AppointmentItem)item).Recipients;
				else if (item is MailItem)
					return ((MailItem)item).Recipients;
				else if (item is MeetingItem)
					return ((MeetingItem)item).Recipients;
				else if (item is TaskItem)
					return ((TaskItem)item).Recipients;

				return null;
			}
		}

		public string RecipientsTo
		{
			get
			{
				// Each read fetches a fresh Recipients collection and releases it afterwards, so
				// calling this getter repeatedly does not accumulate COM references. Contacts,
				// notes and posts yield null here, and that null is passed on to
				// OutlookUtil.GetRecipients.
				Recipients recipients = Recipients;
				try
				{
					return OutlookUtil.GetRecipients(recipients, OlRecipientSelectors.olShowTo);
				}
				finally
				{
					if (recipients != null && System.Runtime.InteropServices.Marshal.IsComObject(recipients))
						System.Runtime.InteropServices.Marshal.ReleaseComObject(recipients);
				}
			}
		}

		public string RecipientsCc
		{
			get
			{
				Recipients recipients = Recipients;
				try
				{
					// Uses the olShowToCc selector and releases its own fetched collection,
					// independently of RecipientsTo.
					return OutlookUtil.GetRecipients(recipients, OlRecipientSelectors.olShowToCc);
				}
				finally
				{
					if (recipients != null && System.Runtime.InteropServices.Marshal.IsComObject(recipients))
						System.Runtime.InteropServices.Marshal.ReleaseComObject(recipients);
				}
			}
		}

		public DateTime SentDate
		{
			get
			{
				if (item is MailItem)
					return ((MailItem)item).SentOn;
				else if (item is MeetingItem)
					return ((MeetingItem)item).SentOn;
				else if (item is PostItem)
					return ((PostItem)item).SentOn;

				// Item types without a sent time report DateTime.MinValue instead of throwing, so
				// callers must treat MinValue as "not applicable".
				return DateTime.MinValue;
			}
		}

		public DateTime ReceivedDate
		{
			get
			{
				if (item is MailItem)
					return ((MailItem)item).ReceivedTime;
				else if (item is MeetingItem)
					return ((MeetingItem)item).ReceivedTime;
				else if (item is PostItem)
					return ((PostItem)item).ReceivedTime;

				return DateTime.MinValue;
			}
		}

		public DateTime CreatedDate
		{
			get
			{
				if (item is AppointmentItem)
					return ((AppointmentItem)item).CreationTime;
				else if (item is ContactItem)
					return ((ContactItem)item).CreationTime;
				else if (item is MailItem)
					return ((MailItem)item).CreationTime;
				else if (item is MeetingItem)
					return ((MeetingItem)item).CreationTime;
				else if (item is NoteItem)
					return ((NoteItem)item).CreationTime;
				else if (item is PostItem)
					return ((PostItem)item).CreationTime;
				else if (item is TaskItem)
					return ((TaskItem)item).CreationTime;

				return DateTime.MinValue;
			}
		}

		public string Subject
		{
			get
			{
				if (item is AppointmentItem)
					return ((AppointmentItem)item).Subject;
				else if (item is ContactItem)
					return ((ContactItem)item).Subject;
				else if (item is MailItem)
					return ((MailItem)item).Subject;
				else if (item is MeetingItem)
					return ((MeetingItem)item).Subject;
				else if (item is NoteItem)
					return ((NoteItem)item).Subject;
				else if (item is PostItem)
					return ((PostItem)item).Subject;
				else if (item is TaskItem)
					return ((TaskItem)item).Subject;

				return null;
			}
			set
			{
				if (item is AppointmentItem)
					((AppointmentItem)item).Subject = value;
				else if (item is ContactItem)
					((ContactItem)item).Subject = value;
				else if (item is MailItem)
					((MailItem)item).Subject = value;
				else if (item is MeetingItem)
					((MeetingItem)item).Subject = value;
				else if (item is PostItem)
					((PostItem)item).Subject = value;
				else if (item is TaskItem)
					((TaskItem)item).Subject = value;
			}
		}

		public string Body
		{
			get
			{
				if (item is AppointmentItem)
					return ((AppointmentItem)item).Body;
				else if (item is ContactItem)
					return ((ContactItem)item).Body;
				else if (item is MailItem)
					return ((MailItem)item).Body;
				else if (item is MeetingItem)
					return ((MeetingItem)item).Body;
				else if (item is NoteItem)
					return ((NoteItem)item).Body;
				else if (item is PostItem)
					return ((PostItem)item).Body;
				else if (item is TaskItem)
					return ((TaskItem)item).Body;

				return null;
			}
		}

		public string ConversationTopic
		{
			get
			{
				if (item is AppointmentItem)
					return ((AppointmentItem)item).ConversationTopic;
				else if (item is ContactItem)
					return ((ContactItem)item).ConversationTopic;
				else if (item is MailItem)
					return ((MailItem)item).ConversationTopic;
				else if (item is MeetingItem)
					return ((MeetingItem)item).ConversationTopic;
				else if (item is PostItem)
					return ((PostItem)item).ConversationTopic;
				else if (item is TaskItem)
					return ((TaskItem)item).ConversationTopic;

				return null;
			}
		}

		/// <summary>
		/// Cached value for ReceivedStore; the getter fills it with an empty string on first read,
		/// and nothing in this class assigns any other value.
		/// </summary>
		string receivedStore;
		public string ReceivedStore
		{
			get
			{
				if (receivedStore != null)
					return receivedStore;

				return receivedStore = "";
			}
		}

		ItemProperties ItemProperties
		{
			get
			{
				if (item is AppointmentItem)
					return ((AppointmentItem)item).ItemProperties;
				else if (item is ContactItem)
					return ((ContactItem)item).ItemProperties;
				else if (item is MailItem)
					return ((MailItem)item).ItemProperties;
				else if (item is MeetingItem)
					return ((MeetingItem)item).ItemProperties;
				else if (item is NoteItem)
					return ((NoteItem)item).ItemProperties;
				else if (item is PostItem)
					return ((PostItem)item).ItemProperties;
				else if (item is TaskItem)
					return ((TaskItem)item).ItemProperties;

				return null;
			}
		}

		/// <summary>
		/// Private so that every instance passes through Create's type check.
		/// </summary>
		OutlookObject(object item)
		{
			this.item = item;
		}

		/// <summary>
		/// Returns null for any object that is not one of the seven supported item types, including
		/// null itself, so callers must check the result before using it.
		/// </summary>
		public static OutlookObject Create(object item)
		{
			if (item is AppointmentItem)
				return new OutlookObject(item);
			else if (item is ContactItem)
				return new OutlookObject(item);
			else if (item is MailItem)
				return new OutlookObject(item);
			else if (item is MeetingItem)
				return new OutlookObject(item);
			else if (item is NoteItem)
				return new OutlookObject(item);
			else if (item is PostItem)
				return new OutlookObject(item);
			else if (item is TaskItem)
				return new OutlookObject(item);

			return null;
		}

		/// <summary>
		/// Captures the entry id before releasing the item, because EntryID reads from the item
		/// unless an override is set. The item is then reloaded through the add-in, giving a fresh
		/// COM reference after a save conflict; with no id available, item is left null.
		/// </summary>
		public void Refresh()
		{
			string entryId = EntryID;
			log.DebugFormat("entryId: {0}", entryId);
			if (item != null)
			{
				if (System.Runtime.InteropServices.Marshal.IsComObject(item))
					System.Runtime.InteropServices.Marshal.ReleaseComObject(item);
				item = null;
			}
			if (entryId != null)
				item = Globals.ThisAddIn.GetObject(entryId);
		}

		public string GetTopId(string type, out string profileId, out int? archivingOptions)
		{
			// Delegates to OutlookUtil.GetTopId, passing the item's body text as the input to
			// parse.
			return OutlookUtil.GetTopId(type, Body, out profileId, out archivingOptions);
		}

		/// <summary>
		/// Looks the property up by name and, only when create is true and it is missing, adds it
		/// with the given type. The ItemProperties collection is released in the finally block, but
		/// the returned ItemProperty belongs to the caller, who must release it.
		/// </summary>
		ItemProperty GetItemProperty(string property, OlUserPropertyType userPropertyType, bool create)
		{
			log.DebugFormat("property: {0}, userPropertyType: {1}, create: {2}", property, userPropertyType, create);

			ItemProperties itemProperties = ItemProperties;
			if (itemProperties == null)
				return null;
			try
			{
				ItemProperty itemProperty = itemProperties[property];
				if ((itemProperty != null) || !create)
					return itemProperty;
				return itemProperties.Add(property, userPropertyType);
			}
			finally
			{
				if (System.Runtime.InteropServices.Marshal.IsComObject(itemProperties))
					System.Runtime.InteropServices.Marshal.ReleaseComObject(itemProperties);
			}
		}

		ItemProperty GetItemProperty(string property, OlUserPropertyType userPropertyType)
		{
			return GetItemProperty(property, userPropertyType, false);
		}

		/// <summary>
		/// Returns null both when the property is absent and when the item type exposes no property
		/// collection; the value is read before the ItemProperty is released.
		/// </summary>
		public object GetExtendedProperty(string property, OlUserPropertyType userPropertyType)
		{
			ItemProperty itemProperty = GetItemProperty(property, userPropertyType);
			if (itemProperty != null)
			{
				object value = itemProperty.Value;
				if (System.Runtime.InteropServices.Marshal.IsComObject(itemProperty))
					System.Runtime.InteropServices.Marshal.ReleaseComObject(itemProperty);
				return value;
			}
			return null;
		}

		/// <summary>
		/// Retries on UnauthorizedAccessException by calling itself with a decremented count. With
		/// the default of 3: the first failure sets the count to 2 and retries immediately; the
		/// second sets it to 1, saves the item and then retries; the third sets it to 0 and
		/// rethrows. Passing 1 means any failure is rethrown at once.
		/// </summary>
		public void SetExtendedProperty(string property, OlUserPropertyType userPropertyType, object value, int tryCount = 3)
		{
			log.DebugFormat("property: {0}, userPropertyType: {1}, value: {2}, tryCount: {3}", property, userPropertyType, value, tryCount);
			try
			{
				ItemProperty itemProperty = GetItemProperty(property, userPropertyType, true);
				itemProperty.Value = value;
				if (System.Runtime.InteropServices.Marshal.IsComObject(itemProperty))
					System.Runtime.InteropServices.Marshal.ReleaseComObject(itemProperty);
			}
			catch (UnauthorizedAccessException e)
			{
				// The decrement and the test share one expression, so the count passed to the
				// recursive call is already reduced.
				if ((tryCount = tryCount - 1) < 1)
					throw;

				log.Debug(e);
				// Save is attempted only before the final try, on the assumption that persisting
				// pending changes may clear the access error.
				if (tryCount < 2)
				{
					try
					{
						Save();
					}
					catch (System.Runtime.InteropServices.COMException ce)
					{
						// Only this specific COM error code is absorbed; after it the item is
						// reloaded through Refresh, and any other COM error propagates out of
						// SetExtendedProperty.
						if (ce.ErrorCode != unchecked((int)0x80040109))
							throw;

						log.Debug(ce);
						Refresh();
					}
				}
				SetExtendedProperty(property, userPropertyType, value, tryCount);
			}
		}

		/// <summary>
		/// Every getter runs when this method is called, in the listed order, so each call makes
		/// fresh COM calls and fetches recipient collections twice.
		/// </summary>
		public List<global::Configuration.Property> GetProperties()
		{
			return new List<global::Configuration.Property>()
			{
				new global::Configuration.Property(Archive.Data.Properties.sender, Sender),
				new global::Configuration.Property(Archive.Data.Properties.recipientsTo, RecipientsTo),
				new global::Configuration.Property(Archive.Data.Properties.recipientsCc, RecipientsCc),
				new global::Configuration.Property(Archive.Data.Properties.sentDate, SentDate),
				new global::Configuration.Property(Archive.Data.Properties.receivedDate, ReceivedDate),
				new global::Configuration.Property(Archive.Data.Properties.createdDate, CreatedDate),
				new global::Configuration.Property(Archive.Data.Properties.subject, Subject),
				new global::Configuration.Property(Archive.Data.Properties.conversationTopic, ConversationTopic),
				new global::Configuration.Property(Archive.Data.Properties.receivedStore, ReceivedStore)
			};
		}

		/// <summary>
		/// Notes have no attachments, so for them this returns null and GetChildObjects yields
		/// nothing.
		/// </summary>
		Attachments GetAttachments()
		{
			if (item is AppointmentItem)
				return ((AppointmentItem)item).Attachments;
			else if (item is ContactItem)
				return ((ContactItem)item).Attachments;
			else if (item is MailItem)
				return ((MailItem)item).Attachments;
			else if (item is MeetingItem)
				return ((MeetingItem)item).Attachments;
			else if (item is PostItem)
				return ((PostItem)item).Attachments;
			else if (item is TaskItem)
				return ((TaskItem)item).Attachments;

			return null;
		}

		/// <summary>
		/// Reads a MAPI property by its proptag and reports true only when it equals 4; any
		/// failure, such as a missing property or an unexpected value type in the cast, is
		/// swallowed and counted as false.
		/// </summary>
		static bool IsEmbedded(Attachment attachment)
		{
			try
			{
				if ((int)attachment.PropertyAccessor.GetProperty("http://schemas.microsoft.com/mapi/proptag/0x37140003") == 4)
					return true;
			}
			catch { }

			return false;
		}

		/// <summary>
		/// An iterator, so no COM work happens until enumeration starts, and the Attachments
		/// collection is released only when enumeration completes or the enumerator is disposed.
		/// Callers must therefore fully enumerate the result or dispose of it. Each yielded child
		/// takes over its attachment reference, and every attachment that is skipped is released
		/// here.
		/// </summary>
		public IEnumerable<OutlookChildObject> GetChildObjects(Regex excludeFilter = null, Dictionary<string, int> sizeThresholds = null)
		{
			Attachments attachments = GetAttachments();
			if (attachments != null)
			{
				try
				{
					// Only embedded items and by-value attachments are considered; links and other
					// types are skipped and released like any other skipped attachment.
					foreach (Attachment attachment in attachments.OfType<Attachment>())
					{
						// Stays null on every skip path, and the finally block below uses that to
						// decide whether this method or the child object owns the attachment.
						OutlookChildObject outlookChildObject = null;
						try
						{
							if (attachment.Type != OlAttachmentType.olEmbeddeditem && attachment.Type != OlAttachmentType.olByValue)
								continue;
							string fileName = attachment.FileName;
							log.DebugFormat("file: {0}", fileName);
							if (string.IsNullOrWhiteSpace(fileName))
								continue;
							
							// Illegal path characters are replaced first so that Path.GetExtension
							// does not throw on unusual attachment names.
							string extension = PathUtil.ReplaceIllegalCharacters(fileName);
							extension = System.IO.Path.GetExtension(extension);
							log.DebugFormat("extension: {0}", extension);
							// The extension keeps its leading dot, which Substring(1) removes
							// before the case-insensitive search in the pipe-delimited allow-list.
							// For example "Report.Pdf" gives ".Pdf", then "PDF", then "|PDF|",
							// which is found; "setup.exe" gives "|EXE|", which is not found, so it
							// is skipped. A name with no extension is skipped as well.
							if (string.IsNullOrWhiteSpace(extension) || !"|DWFX|XPS|XAML|TIF|TIFF|BMP|GIF|JPEG|JPG|PNG|CSV|XLS|XLSB|XLSM|XLSX|MSG|PPT|PPTM|PPTX|DOC|DOCM|DOCX|HTM|HTML|EML|MHT|RTF|TXT|WPS|WDP|PDF|ZIP|".Contains("|" + extension.Substring(1).ToUpperInvariant() + "|"))
							{
								log.DebugFormat("Skipping {0} (extension: {1})", fileName, extension);
								continue;
							}
							
							if (excludeFilter != null && excludeFilter.IsMatch(fileName))
							{
								log.DebugFormat("Skipping {0} (excludeFilter: {1})", fileName, excludeFilter);
								continue;
							}
							
							// A threshold specific to the extension (without its dot, compared
							// with the dictionary's own comparer) takes priority over the "*"
							// fallback. With {"png": 10240}, a 5000-byte logo.png is skipped,
							// while a PDF is kept at any size unless "*" is present.
							if (sizeThresholds != null)
							{
								int sizeThreshold;
								if (sizeThresholds.TryGetValue(extension.Substring(1), out sizeThreshold) || sizeThresholds.TryGetValue("*", out sizeThreshold))
								{
									int size = attachment.Size;
									log.DebugFormat("size: {0}, sizeThreshold: {1}", size, sizeThreshold);
									// The comparison is strictly less-than, so an attachment
									// exactly at the threshold is kept.
									if (size < sizeThreshold)
									{
										log.DebugFormat("Skipping {0} (size: {1}, sizeThreshold: {2})", fileName, size, sizeThreshold);
										continue;
									}
								}
							}

							// Attachments for which IsEmbedded reports true are dropped even after
							// passing every filter above.
							if (IsEmbedded(attachment))
								continue;

							outlookChildObject = new OutlookChildObject(attachment, this);
						}
						finally
						{
							// Released only if no child object took it over; when
							// outlookChildObject is set, the reference passes to the caller with
							// the yielded object.
							if (outlookChildObject == null && System.Runtime.InteropServices.Marshal.IsComObject(attachment))
								System.Runtime.InteropServices.Marshal.ReleaseComObject(attachment);
						}
						// The yield sits outside the inner try/finally, because C# does not allow
						// yield return inside a try block that has a catch, and keeping it out
						// leaves the ownership handoff at a clear point.
						if (outlookChildObject != null)
							yield return outlookChildObject;
					}
				}
				finally
				{
					if (System.Runtime.InteropServices.Marshal.IsComObject(attachments))
						System.Runtime.InteropServices.Marshal.ReleaseComObject(attachments);
				}
			}
		}

		/// <summary>
		/// Writes the item to the given path in the requested format; for an unsupported or null
		/// item nothing is written and no error is raised.
		/// </summary>
		public void SaveAs(string path, OlSaveAsType type)
		{
			log.DebugFormat("path: {0}, type: {1}", path, type);
			if (item is AppointmentItem)
				((AppointmentItem)item).SaveAs(path, type);
			else if (item is ContactItem)
				((ContactItem)item).SaveAs(path, type);
			else if (item is MailItem)
				((MailItem)item).SaveAs(path, type);
			else if (item is MeetingItem)
				((MeetingItem)item).SaveAs(path, type);
			else if (item is NoteItem)
				((NoteItem)item).SaveAs(path, type);
			else if (item is PostItem)
				((PostItem)item).SaveAs(path, type);
			else if (item is TaskItem)
				((TaskItem)item).SaveAs(path, type);
		}

		/// <summary>
		/// The log line reads EntryID and Subject, which themselves make COM calls, before the save
		/// is performed.
		/// </summary>
		public void Save()
		{
			log.DebugFormat("EntryID: {0}, Subject: {1}", EntryID, Subject);
			if (item is AppointmentItem)
				((AppointmentItem)item).Save();
			else if (item is ContactItem)
				((ContactItem)item).Save();
			else if (item is MailItem)
				((MailItem)item).Save();
			else if (item is MeetingItem)
				((MeetingItem)item).Save();
			else if (item is NoteItem)
				((NoteItem)item).Save();
			else if (item is PostItem)
				((PostItem)item).Save();
			else if (item is TaskItem)
				((TaskItem)item).Save();
		}

		/// <summary>
		/// destFolder must not be null, because its Name is read for logging before any type
		/// dispatch.
		/// </summary>
		public void Move(MAPIFolder destFolder)
		{
			log.DebugFormat("destFolder.Name: {0}", destFolder.Name);
			if (item is AppointmentItem)
				((AppointmentItem)item).Move(destFolder);
			else if (item is ContactItem)
				((ContactItem)item).Move(destFolder);
			else if (item is MailItem)
				((MailItem)item).Move(destFolder);
			else if (item is MeetingItem)
				((MeetingItem)item).Move(destFolder);
			else if (item is NoteItem)
				((NoteItem)item).Move(destFolder);
			else if (item is PostItem)
				((PostItem)item).Move(destFolder);
			else if (item is TaskItem)
				((TaskItem)item).Move(destFolder);
		}

		public void Delete()
		{
			// Logged before deleting, because the item's fields can no longer be read once it is
			// deleted.
			log.DebugFormat("EntryID: {0}, Subject: {1}", EntryID, Subject);
			if (item is AppointmentItem)
				((AppointmentItem)item).Delete();
			else if (item is ContactItem)
				((ContactItem)item).Delete();
			else if (item is MailItem)
				((MailItem)item).Delete();
			else if (item is MeetingItem)
				((MeetingItem)item).Delete();
			else if (item is NoteItem)
				((NoteItem)item).Delete();
			else if (item is PostItem)
				((PostItem)item).Delete();
			else if (item is TaskItem)
				((TaskItem)item).Delete();
		}

		/// <summary>
		/// Releases the wrapped item but leaves the field set, so using any member after Dispose
		/// reaches a released COM object.
		/// </summary>
		public void Dispose()
		{
			if (item != null && System.Runtime.InteropServices.Marshal.IsComObject(item))
				System.Runtime.InteropServices.Marshal.ReleaseComObject(item);
		}
	}
}
