using System;
using System.Collections.Generic;
using System.Threading;
using System.IO;

namespace Extraction.Data
{
	/// <summary>
	/// Maps upper-cased extensions to extractor types and keeps one shared extractor instance for
	/// each type.
	/// </summary>
	public class ExtractorStore : IExtractorStore
	{
		private Dictionary<string, Type>       extractionTypes = new Dictionary<string, Type>();
		private Dictionary<Type, IExtractor> extractors      = new Dictionary<Type, IExtractor>();

		#region Constructors

		private ExtractorStore(IEnumerable<KeyValuePair<string, Type>> extractionTypes)
		{
			if (extractionTypes != null)
				Register(extractionTypes);
		}

		/// <summary>
		/// Create a new extractor store.
		/// </summary>
		/// <returns>A new extractor store.</returns>
		public static IExtractorStore Create(IEnumerable<KeyValuePair<string, Type>> extractionTypes)
		{
			return new ExtractorStore(extractionTypes);
		}

		#endregion Constructors

		/// <summary>
		/// Returns the extractor of a given extractor type.
		/// </summary>
		/// <param name="extractorType">The extractor class registered for the file's extension.</param>
		/// <returns>An appropriate extractor or null if not registered.</returns>
		private IExtractor GetExtractor(Type extractorType)
		{
			if (extractors.TryGetValue(extractorType, out var extractor))
				return extractor;

			// Extractor types need a public constructor taking the store, as Extractor does.
			extractor = (IExtractor) Activator.CreateInstance(extractorType, this);
			// Events are forwarded so store listeners receive events from every extractor under
			// the extractor as sender.
			extractor.Found     += RaiseFound;
			extractor.Extracted += RaiseExtracted;
			extractors.Add(extractorType, extractor);
			return extractor;
		}

		private IExtractor GetExtractor(String extractionType)
		{
			// Keys are upper-case; callers must upper-case first.
			if (!extractionTypes.TryGetValue(extractionType, out var extractorType)) return null;
			return GetExtractor(extractorType);
		}

		#region Events

		private void RaiseFound(object sender, ExtractorEventArgs args)
		{
			if (Found != null)
			{
				Found(sender, args);
			}
		}
		private void RaiseExtracted(object sender, ExtractorEventArgs args)
		{
			if (Extracted != null)
			{
				Extracted(sender, args);
			}
		}
		public event EventHandler<ExtractorEventArgs> Found;
		public event EventHandler<ExtractorEventArgs> Extracted;

		#endregion Events

		#region IExtractorStore implementation

		/// <summary>
		/// Registers a new extractor type.
		/// </summary>
		/// <param name="extractionTypes">Collection that maps a uri type to an extractor class type.</param>
		public void Register(IEnumerable<KeyValuePair<string, Type>> extractionTypes)
		{
			// Upper-cased keys make lookups case-insensitive; a repeated key replaces the earlier
			// type.
			foreach(var extractionType in extractionTypes) 
				this.extractionTypes[extractionType.Key.ToUpperInvariant()] = extractionType.Value;
		}

		/// <summary>
		/// Checks if a given extraction type is registered.
		/// </summary>
		/// <param name="extractionType">The extraction type to check.</param>
		/// <returns>True if registered, false otherwise.</returns>
		public bool IsRegistered(string extractionType)
		{
			return extractionTypes.ContainsKey(extractionType.ToUpperInvariant());
		}

		public bool Traverse(object source, CancellationToken cancellationToken)
		{
			// Source must be a path string; for an unregistered extension GetExtractor returns
			// null and the source is not processed.
			var extractor = GetExtractor(Path.GetExtension((string) source).ToUpperInvariant());
			return extractor != null && extractor.Traverse(source, cancellationToken);
		}

		#endregion IExtractorStore implementation

		#region IDisposable Members

		public void Dispose()
		{
			// Handlers are removed before disposal so a disposed extractor no longer raises
			// through the store.
			foreach (var extractor in extractors.Values)
			{
				extractor.Extracted -= RaiseExtracted;
				extractor.Found     -= RaiseFound;
				extractor.Dispose();
			}
		}

		#endregion IDisposable Members
	}
}
