namespace PluginArchiver.Configuration
{
	/// <summary>
	/// Ignore is value zero, so it is the default for an unset field.
	/// </summary>
	public enum ReArchiveType
	{
		Ignore,
		Archive,
		Ask
	}
}
