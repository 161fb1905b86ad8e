using System;
using System.Collections.Generic;

namespace Archive.Data
{
	/// <summary>
	/// Flags that can be combined to choose which kinds of text are gathered.
	/// </summary>
	[Flags]
	public enum TextType
	{
		Content = 1,
		Properties = 2,
		Annotations = 4,
		/// <summary>
		/// Text used by the indexer: content plus notes.
		/// </summary>
		Indexer = TextType.Content | TextType.Annotations,
		Processor = TextType.Content,
		PropertySection = 8,
		/// <summary>
		/// Every kind of text.
		/// </summary>
		All = TextType.Content | TextType.Properties | TextType.Annotations | TextType.PropertySection
	}


	public interface ITextStore : IStore
	{
		/// <summary>
		/// Number of numbered text pages.
		/// </summary>
		int Pages { get; }

		/// <summary>
		/// Replaces the text of the page range given by start and count, one string per page.
		/// </summary>
		void SetText(IList<string> text, int start = -1, int count = -1);

		/// <param name="start">for >= 1 specifies the first page to be returned</param>
		/// <param name="count">for >= 1 the number of pages to be returned; 0 returns the page without a number, -1 accounts all numbered pages, negative page counts count backwards.</param>
		List<string> GetText(int start = -1, int count = -1);

		/// <summary>
		/// Gets Text of an ArchivableObject.
		/// </summary>
		/// <param name="start">for >= 1 specifies the first page to be returned</param>
		/// <param name="count">for >= 1 the number of pages to be returned; 0 returns the page without a number, -1 accounts all numbered pages, negative page counts count backwards.</param>
		/// <param name="pages">returns number of available pages according to the range requested by <paramref name="start"/> and <paramref name="count"/>.</param>
		/// <returns>Full Text of the ArchivableObject.</returns>
		string GetText(int start, int count, out int pages);

		/// <summary>
		/// Gets the offsets of pages.
		/// </summary>
		/// <param name="start">for >= 1 specifies the first page to be returned</param>
		/// <param name="count">for >= 1 the number of pages to be returned; 0 returns the page without a number, -1 accounts all numbered pages, negative page counts count backwards.</param>
		/// <returns>The offsets of the pages.</returns>
		int[] GetOffsets(int start = -1, int count = -1);
	}





}
