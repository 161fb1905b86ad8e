/*
 * Entry points for unpacking an archive file. Every public Extract overload funnels into one
 * private method, which builds an extractor from ZipExtractor's extension table, forwards its
 * Found and Extracted events to the caller's callbacks and runs Traverse on the path. The
 * overloads that take an output directory write that directory and type into every found entry,
 * and those without a token pass CancellationToken.None.
 */
using Extraction.Data;
using System;
using System.Threading;
using Tools.Utilities.FileHandling;

namespace Extraction.Zip
{
	public static class Util
	{
		/// <summary>
		/// Upper-cases the input because the table keys are upper-case and the lookup is
		/// case-sensitive, so ".zip" becomes ".ZIP" and matches. A null argument throws.
		/// </summary>
		public static Boolean IsZip(String extractionType)
		{
			return ZipExtractor.extractionTypes.ContainsKey(extractionType.ToUpperInvariant());
		}

		private static Boolean Extract(String path, AddType type, Action<ExtractorEventArgs> found, Action<ExtractorEventArgs> extracted, CancellationToken cancellationToken)
		{
			using var extractor = ExtractorStore.Create(ZipExtractor.extractionTypes);

			extractor.Found += (_, e) => found(e);
			if (extracted != null)
				extractor.Extracted += (_, e) => extracted(e);

			try
			{
				// The result is whatever Traverse reports; the shown extractors return false when
				// cancellation stops them.
				return extractor.Traverse(path, cancellationToken);
			}
			finally
			{
				if (extracted != null)
					extractor.Extracted -= (_, e) => extracted(e);
				extractor.Found -= (_, e) => found(e);
			}
		}

		public static Boolean Extract(String path, Action<ExtractorEventArgs> found, CancellationToken cancellationToken, AddType type = AddType.None, Action<ExtractorEventArgs> extracted = null)
		{
			return Extract(path, type, found, extracted, cancellationToken);
		}

		public static Boolean Extract(String path, Action<ExtractorEventArgs> found, AddType type = AddType.None, Action<ExtractorEventArgs> extracted = null)
		{
			return Extract(path, found, CancellationToken.None, type, extracted);
		}

		public static Boolean Extract(String path, String outputDirectory, CancellationToken cancellationToken, AddType type = AddType.None, Action<ExtractorEventArgs> extracted = null)
		{
			return Extract(path, e => { e.DestinationPath = outputDirectory; e.Type = type; }, cancellationToken, type, extracted);
		}

		public static Boolean Extract(String path, String outputDirectory, AddType type = AddType.None, Action<ExtractorEventArgs> extracted = null)
		{
			return Extract(path, outputDirectory, CancellationToken.None, type, extracted);
		}
	}
}
