/*
 * Content forms a caller can request; SourceAndText and TextPdf are obsolete.
 */
namespace Archive.Data
{
	public enum ContentType
	{
		Source,
		[System.Obsolete]
		SourceAndText,
		[System.Obsolete]
		TextPdf,
		Pdf,
		Original,
		TxStore,
		Zip,
	}
}
