using System;
using System.IO;
using System.Resources;
using System.Threading;
using log4net;
using Tools.Utilities.FileHandling;
using Tools.Utilities.Util;

namespace Extraction.Data
{
	/// <summary>
	/// Base for extractors; subclasses walk a source in Traverse and call TryExtract for each item,
	/// then write it in Extract.
	/// </summary>
	public abstract class Extractor : IExtractor
	{
		private static readonly ILog log = LogManager.GetLogger(typeof(Extractor));
		protected IExtractorStore extractorStore;
		private   bool            disposed;

		public Extractor(IExtractorStore extractorStore)
		{
			this.extractorStore = extractorStore;
		}

		public event EventHandler<ExtractorEventArgs> Found;
		public event EventHandler<ExtractorEventArgs> Extracted;

		#region Helpers

		/// <summary>
		/// Creates a file with default suffix in the given destination path.
		/// </summary>
		/// <param name="args"> Contains, besides the uri, the path of the file (not the containing folder) to be created.</param>
		/// <returns>The file handle if file creation succeeded, null if unsuccessful.</returns>
		protected static FileStream Create(ExtractorEventArgs args)
		{
			// When the destination is an existing folder, the file is named after the last part of
			// the uri with illegal characters replaced; otherwise the path itself names the file.
			var destinationPath = Directory.Exists(args.DestinationPath)
				? PathUtil.GetChildPath(args.DestinationPath, PathUtil.ReplaceIllegalCharacters(PathUtil.GetFile(args.Uri)))
				: args.DestinationPath;
			var stream = FileHandler.Create(ref destinationPath, args.Type);
			// Handed back by ref, so listeners see the path of the file actually created.
			args.DestinationPath = destinationPath;
			return stream;
		}

		protected bool TryExtract(ExtractorEventArgs args)
		{
			// With no Found listener nothing can choose a destination, so nothing is extracted.
			if (Found != null)
			{
				try
				{
					Found(this, args);
					// A listener skips an item by leaving DestinationPath empty or whitespace; the
					// result is then false with no error set.
					if (!string.IsNullOrWhiteSpace(args.DestinationPath))
					{
						Extract(args);
						if (Extracted != null)
							Extracted(this, args);
						return true;
					}
				}
				catch (Exception exception)
				{
					// Any failure in a listener or in Extract is logged and kept on args instead
					// of stopping the traversal; the result is false.
					log.Error(string.Format("Extraction error (args: {0})", args), exception);
					args.Exception = exception;
				}
			}
			return false;
		}

		#endregion

		#region IExtractor Members

		/// <summary>
		/// Extract method that needs to be overwritten by all extractors.
		/// </summary>
		/// <param name="args">The args and all the associated data.</param>
		protected abstract void Extract(ExtractorEventArgs args);

		public abstract bool Traverse(object source, CancellationToken cancellationToken);

		#endregion IExtractor Members

		#region IDisposable Members

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Sets only the flag, so repeated calls do nothing.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
			if (!disposed)
			{
				// There are no unmanaged resources to release, but
				// if we add them, they need to be released here.
				disposed = true;
			}
		}

		~Extractor()
		{
			Dispose(false);
		}
		#endregion IDisposable Members
	}
}
