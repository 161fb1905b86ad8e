using System;

namespace PluginArchiver.Configuration
{
	[Flags]
	public enum ArchivingOptions
	{
		/// <summary>
		/// Each output format owns one bit, so formats combine, e.g. Original | PDF = 0b011.
		/// </summary>
		Original = 0b001,
		PDF = 0b010,
		XPS = 0b100,
		/// <summary>
		/// Masks the three format bits; options &amp; ExportTypes drops Editable (0b1000).
		/// </summary>
		ExportTypes = 0b111,
		Editable = 0b1000,
		// Other spellings used by 015, 001 and this part share the values of the same choices.
		None = 0,
		MSG = Original,
		Copy = Original,
		Both = Original | PDF,
		// Choices that exist nowhere else get their own bits.
		RE_ARCHIVE = 0b10000,
		Move = 0b100000
	}
}
