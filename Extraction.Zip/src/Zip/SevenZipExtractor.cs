/*
 * Unpacks the formats 7-Zip reads through SevenZipSharp. Traverse opens the archive once and
 * passes each non-directory item to TryExtract, along with a nested Extractor that pairs the
 * item's index with the open archive. Extract has that pair write the item into the stream Create
 * returns, which works only while Traverse's using block keeps the archive open.
 */
using Archive.Data;
using Extraction.Data;
using log4net;
using SevenZip;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Tools.Utilities.Util;

namespace Extraction.Zip.Zip
{
	/// <summary>
	/// The base class is written with its namespace because the nested Extractor class below hides
	/// the short name.
	/// </summary>
	internal class SevenZipExtractor
		:
		Extraction.Data.Extractor
	{
		public SevenZipExtractor(IExtractorStore extractorStore)
			: base(extractorStore)
		{
			// Points the library at 7z-64.dll in a 64-bit process and 7z.dll otherwise, found
			// through PathUtil from the executing assembly's file path. The setting is static, so
			// every construction sets it again.
			SevenZipBase.SetLibraryPath(PathUtil.GetParentPath(new Uri(Assembly.GetExecutingAssembly().CodeBase).LocalPath, Environment.Is64BitProcess ? "7z-64.dll" : "7z.dll"));
		}

		protected override void Extract(ExtractorEventArgs args)
		{
			using var outputFileStr = Create(args);
			if (outputFileStr != null)
				((Extractor)args.Data).Extract(outputFileStr);
		}

		private Dictionary<String, Object> GetProperties(ArchiveFileInfo archiveFileInfo)
		{
			return new Dictionary<String, Object>()
			{
				{ Properties.origUri, archiveFileInfo.FileName },
				{ Properties.origDate, archiveFileInfo.LastWriteTime },
				{ Properties.origSize, archiveFileInfo.Size }
			};
		}

		public override Boolean Traverse(Object source, CancellationToken cancellationToken)
		{
			var path = (String)source;
			using (var extractor = new SevenZip.SevenZipExtractor(path))
				foreach (var args in extractor.ArchiveFileData.Where(d => !d.IsDirectory).Select(i =>
							new ExtractorEventArgs(
								i.FileName,
								new Extractor(i.Index, extractor),
								GetProperties(i))))
				{
					if (cancellationToken.IsCancellationRequested)
						return false;
					TryExtract(args);
				}
			return true;
		}

		private static readonly ILog log = LogManager.GetLogger(typeof(SevenZipExtractor));

		private class Extractor
		{
			private Int32 index;
			private SevenZip.SevenZipExtractor extractor;

			public Extractor(Int32 index, SevenZip.SevenZipExtractor extractor)
			{
				this.index = index;
				this.extractor = extractor;
			}

			public void Extract(Stream str)
			{
				extractor.ExtractFile(index, str);
			}
		}
	}
}
