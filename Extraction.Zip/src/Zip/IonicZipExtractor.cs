/*
 * Unpacks ZIP archives through DotNetZip. Traverse opens the file and wraps each non-directory
 * entry in event args that carry the ZipEntry with its name, date and size, then hands each to
 * TryExtract. Extract later writes that entry into the stream Create supplies.
 */
using Archive.Data;
using Extraction.Data;
using Ionic.Zip;
using log4net;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace Extraction.Zip.Zip
{
	internal class IonicZipExtractor
		:
		Extractor
	{
		public IonicZipExtractor(IExtractorStore extractorStore)
			: base(extractorStore)
		{
		}

		protected override void Extract(ExtractorEventArgs args)
		{
			// A null stream from Create skips the entry without writing anything.
			using var outputFileStr = Create(args);
			if (outputFileStr != null)
				((ZipEntry)args.Data).Extract(outputFileStr);
		}

		private Dictionary<String, Object> GetProperties(ZipEntry zipEntry)
		{
			// The modification time is converted to UTC; the size is an Int64, as for the 7-Zip
			// entries.
			return new Dictionary<String, Object>()
			{
				{ Properties.origUri, zipEntry.FileName },
				{ Properties.origDate, zipEntry.LastModified.ToUniversalTime() },
				{ Properties.origSize, zipEntry.UncompressedSize }
			};
		}

		public override Boolean Traverse(Object source, CancellationToken cancellationToken)
		{
			using (var file = new ZipFile((String)source))
				foreach (var args in file.Entries.Where(e => !e.IsDirectory).Select(e =>
							new ExtractorEventArgs(e.FileName, e, GetProperties(e))))
				{
					// Cancellation is checked before each entry; returning false from inside the
					// using block still disposes the ZipFile.
					if (cancellationToken.IsCancellationRequested)
						return false;
					TryExtract(args);
				}
			return true;
		}

		private static readonly ILog log = LogManager.GetLogger(typeof(IonicZipExtractor));
	}
}
