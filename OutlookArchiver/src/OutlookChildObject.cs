/*
 * Wraps one child item of an Outlook object, taken either from an Outlook attachment or from a
 * file path, depending on which constructor is used. Each item gets a file name, Uri, from its
 * source. Save then writes the attachment or copies the file to a target path. Dispose releases
 * the attachment's COM object, so it should come after Save.
 */
using Extraction.Zip;
using System;
using System.IO;
using System.Runtime.InteropServices;
using Tools.Utilities.Util;
using Tools.Utilities.FileHandling;
using log4net;

namespace OutlookArchiver
{
    internal class OutlookChildObject : IDisposable
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(OutlookChildObject));

        public OutlookObject Parent { get; private set; }

        public string Uri { get; private set; }

        public bool IsMsg => Uri.IsExtension(".MSG");

        public bool IsZip => Extraction.Zip.Util.IsZip(Path.GetExtension(Uri));

        private Microsoft.Office.Interop.Outlook.Attachment attachment;

        private string path;

        public OutlookChildObject(Microsoft.Office.Interop.Outlook.Attachment attachment, OutlookObject parent)
        {
            this.attachment = attachment;
            Parent = parent;
            // A null FileName is treated as empty, so it falls to the Untitled case below.
            var fileName = (attachment.FileName ?? "").ReplaceIllegalCharacters();
            var extension = Path.GetExtension(fileName);
            fileName = fileName.GetFile(null);
            log.DebugFormat("uri: {0}, extension: {1}", fileName, extension);
            // A name that is blank or only dashes becomes "Untitled " plus a 14-digit UTC
            // timestamp, and longer names keep their first 79 characters; the extension is
            // appended afterwards, so a 100-character name yields 79 characters plus an intact
            // extension.
            Uri = (string.IsNullOrWhiteSpace(fileName.Replace('-', ' ')) ? $"Untitled {DateTime.UtcNow.ToString("yyyyMMddHHmmss", System.Globalization.CultureInfo.InvariantCulture)}" : fileName.Length > 79 ? fileName.Substring(0, 79) : fileName) + extension;
        }

        public OutlookChildObject(string path, OutlookObject parent)
        {
            this.path = path;
            Parent = parent;
            Uri = path.GetFile("\t");
        }

        public void Save(string path)
        {
            log.DebugFormat("path: {0}", path);
            // Only attachment-backed items have an attachment, so path-backed items are copied
            // from their source path instead.
            if (attachment != null)
            {
                attachment.SaveAsFile(path);
            }
            else
            {
                FileUtil.TryAdd(this.path, path, AddType.File, false, false);
            }
        }

        public void Dispose()
        {
            if (attachment != null)
            {
                if (Marshal.IsComObject(attachment))
                    Marshal.ReleaseComObject(attachment);
            }
        }
    }
}
