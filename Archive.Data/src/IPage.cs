using System.Collections.Generic;

namespace Archive.Data
{
	/// <summary>
	/// A page of an ArchivableObject with its text and resources.
	/// </summary>
	public interface IPage
	{
		/// <summary>
		/// Text of this page.
		/// </summary>
		string GetText();

		IEnumerable<IResource> GetResources();
	}
}
