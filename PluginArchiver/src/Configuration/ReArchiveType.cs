namespace PluginArchiver.Configuration
{
	/// <summary>
	/// Ignore is value zero, so it is the default for an unset field.
	/// </summary>
	public enum ReArchiveType
	{
		Ignore,
		Archive,
		Ask,
		// Other spellings of the same choices used by 013, 015 and 001 share the values, so a stored
		// ReArchiveType string means the same in every add-in.
		NO = Ignore,
		Create = Ignore,
		YES = Archive,
		EachTime = Archive,
		Replace = Archive,
		ASK = Ask,
		Option = Ask
	}
}
