/*
 * Maps archive file extensions to the extractor class that handles them: .ZI_ and .ZIP go to
 * IonicZipExtractor, and every other listed extension goes to SevenZipExtractor.
 */
using Extraction.Zip.Zip;
using System;
using System.Collections.Generic;

namespace Extraction.Zip
{
	public static class ZipExtractor
	{
		/// <summary>
		/// Keys are upper-case with a leading dot, and the dictionary uses the default ordinal
		/// comparer, so callers must upper-case first as Util.IsZip does: ".tar" misses and ".TAR"
		/// hits. Util passes this table to ExtractorStore.Create to build the extractor.
		/// </summary>
		public static readonly Dictionary<String, Type>
			extractionTypes
			= new Dictionary<String, Type>
			{
				{ ".ZI_", typeof(IonicZipExtractor) },
				{ ".ZIP", typeof(IonicZipExtractor) },
				{ ".001", typeof(SevenZipExtractor) }, { ".7Z", typeof(SevenZipExtractor) }, { ".ARJ", typeof(SevenZipExtractor) }, { ".BZ2", typeof(SevenZipExtractor) }, { ".BZIP2", typeof(SevenZipExtractor) },
				{ ".CAB", typeof(SevenZipExtractor) }, { ".CPIO", typeof(SevenZipExtractor) }, { ".DEB", typeof(SevenZipExtractor) }, { ".DMG", typeof(SevenZipExtractor) }, { ".FAT", typeof(SevenZipExtractor) },
				{ ".GZ", typeof(SevenZipExtractor) }, { ".GZIP", typeof(SevenZipExtractor) }, { ".HFS", typeof(SevenZipExtractor) }, { ".ISO", typeof(SevenZipExtractor) }, { ".LHA", typeof(SevenZipExtractor) },
				{ ".LZH", typeof(SevenZipExtractor) }, { ".LZMA", typeof(SevenZipExtractor) }, { ".NTFS", typeof(SevenZipExtractor) }, { ".RAR", typeof(SevenZipExtractor) }, { ".RPM", typeof(SevenZipExtractor) },
				{ ".SWM", typeof(SevenZipExtractor) }, { ".TAR", typeof(SevenZipExtractor) }, { ".TAZ", typeof(SevenZipExtractor) }, { ".TBZ", typeof(SevenZipExtractor) }, { ".TBZ2", typeof(SevenZipExtractor) },
				{ ".TGZ", typeof(SevenZipExtractor) }, { ".TPZ", typeof(SevenZipExtractor) }, { ".TXZ", typeof(SevenZipExtractor) }, { ".VHD", typeof(SevenZipExtractor) }, { ".WIM", typeof(SevenZipExtractor) },
				{ ".XAR", typeof(SevenZipExtractor) }, { ".XZ", typeof(SevenZipExtractor) }, { ".Z", typeof(SevenZipExtractor) }
			}
			;
	}
}
