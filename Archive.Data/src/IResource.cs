namespace Archive.Data
{
	/// <summary>
	/// Resources are attached to pages. They allow the headless player to render pages.
	/// </summary>
	public interface IResource
	{
		/// <summary>
		/// Kind of resource; the bytes are its content.
		/// </summary>
		string Type { get; }

		byte[] Bytes { get; }
	}
}
