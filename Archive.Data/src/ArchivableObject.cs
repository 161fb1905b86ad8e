using System;
using System.Collections.Generic;
using System.IO;
using Configuration;
using Archive.Data.PropertyStore;
using Archive.Data.AnnotationStore;
using Ionic.Zip;
using Tools.Utilities.Util;

namespace Archive.Data
{
	/// <summary>
	/// ArchivableObjects are responsible for accessing stored file. They dynamically generate
	/// contents and interface different types of storage.
	/// </summary>
	public interface IArchivableObject : IArchivableStore, IDisposable
	{
		/// <summary>
		/// Number of numbered pages.
		/// </summary>
		int Pages { get; }

		/// <summary>
		/// Gets Pages of an ArchivableObject
		/// </summary>
		/// <param name="start">for >= 1 specifies the first page to be returned; -2 returns the page without a number -1 returns all numbered pages</param>
		/// <param name="count">for >= 1 the number of pages to be returned; 0 returns the page without a number, negative page counts count backwards.</param>
		/// <returns>List Page.</returns>
		IEnumerable<IPage> GetPages(int start = -1, int count = -1);

		/// <summary>
		/// Gets Resources of an ArchivableObject
		/// </summary>
		/// <param name="start">for >= 1 specifies the first page to be returned</param>
		/// <param name="count">for >= 1 the number of pages to be returned; 0 returns the page without a number, -1 accounts all numbered pages, negative page counts count backwards.</param>
		/// <returns>IEnumerable Resources of an ArchivableObject</returns>
		IEnumerable<IResource> GetResources(int start = -1, int count = -1);

		/// <summary>
		/// Gets the content of the ArchivableObject.
		/// </summary>
		/// <returns>Stream of the ArchivableObject.</returns>
		Stream GetContent(int start, int count, ContentType type);

		/// <summary>
		/// Gets a part of the content.
		/// </summary>
		/// <returns>Resulting Stream of the ArchivableObject.</returns>
		Stream GetContentPart(string partUri, ContentType type);

		/// <summary>
		/// Gets the size of the content of the ArchivableObject.
		/// </summary>
		/// <returns>Size of the content.</returns>
		long GetContentSize(ContentSizeType type);
	}

	/// <summary>
	/// Gives access to the stores kept beside a document; by default they are requested read-only.
	/// </summary>
	public interface IArchivableStore : IDisposable
	{
		IAnnotationStore GetAnnotationStore(bool readOnly = true);

		IPropertyStore GetPropertyStore(bool readOnly = true);

		ITextStore GetTextStore(bool readOnly = true);
	}

	/// <summary>
	/// Common contract for stores that report edits through a Changed event.
	/// </summary>
	public interface IStore
	{
		event EventHandler<ChangedEventArgs> Changed;
	}
}
