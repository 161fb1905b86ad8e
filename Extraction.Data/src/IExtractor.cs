/*
 * Contract for walking a source and reporting each item through Found, then Extracted, events.
 */
using System;
using System.Threading;

namespace Extraction.Data
{
	public interface IExtractor : IDisposable
	{
		bool Traverse(object source, CancellationToken cancellationToken);

		event EventHandler<ExtractorEventArgs> Found;
		event EventHandler<ExtractorEventArgs> Extracted;
	}
}
