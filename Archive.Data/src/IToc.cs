using System;
using System.Collections.Generic;
using Configuration;

namespace Archive.Data
{
	/// <summary>
	/// Folder tree that can also be searched.
	/// </summary>
	public interface IToc : ISearchable
	{
		/// <summary>
		/// Gets direct children of the folder.
		/// </summary>
		/// <param name="folderId">The folder.</param>
		/// <param name="depth">Levels of subfolders to return</param>
		/// <returns>List of subFolders.</returns>
		List<Folder> GetSubFolders(string folderId, int depth = 1);

		/// <summary>
		/// Gets the complete subtree starting below <paramref name="folderId"/> and above the <paramref name="folderIds"/>.
		/// </summary>
		/// <param name="folderId">The path folder.</param>
		/// <param name="folderIds">The folderIds.</param>
		/// <returns>List of SubFolders.</returns>
		List<Folder> GetSubFolderTree(string folderId, IList<string> folderIds);

		/// <summary>
		/// Adds or copies objects into a folder; the callback receives pairs of string values while
		/// doing so.
		/// </summary>
		List<string> Add(string folderId, IList<string> objectIds, bool copy, Action<string, string> addToDirectoryCallback = null);

		/// <summary>
		/// Creates a Folder.
		/// </summary>
		/// <param name="folderId">The folder</param>
		/// <param name="folder">The Folder.</param>
		/// <returns>The created Folder.</returns>

		Folder Create(string folderId, Folder folder);

		/// <summary>
		/// Deletes objects, optionally through a recycle bin path, and returns a list of ids.
		/// </summary>
		List<string> Delete(IList<string> objectIds, string recycleBinPath = null, Action<string, string> callback = null);

	}





}
