using System.Collections.Generic;
using System.Runtime.CompilerServices;


namespace Archive.Data
{
	/// <summary>
	/// A searchable interface to query Repositories and Folders.
	/// </summary>
	public interface ISearchable
	{
		/// <summary>
		/// Each result row is a list of values; the total number of matches is returned separately.
		/// </summary>
		IEnumerable<List<object>> GetResults(IDictionary<string, Configuration.Query> queries, out int totalResults);

		IEnumerable<List<object>> GetResults(IList<string> folderIds, Configuration.Query query, out int totalResults);

	}






}
