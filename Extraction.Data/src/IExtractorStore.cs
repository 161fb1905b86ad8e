/*
 * Extractor dispatching each source to a class registered under a case-insensitive key.
 */
using System;
using System.Collections.Generic;

namespace Extraction.Data
{
	public interface IExtractorStore : IExtractor
	{
		void Register(IEnumerable<KeyValuePair<string, Type>> extractionTypes);
		bool IsRegistered(string extractionType);
	}
}
