/*
 * Matches paths against a folder and a type expression, and keeps pipe-separated type lists for
 * conversion, OCR, extraction and zip handling.
 */
using System;
using System.Runtime.Serialization;
using Tools.Utilities.Util;

namespace Configuration
{
	[DataContract]
	public class Filter
	{
		public static readonly String pdfConversionTypes = "CSV|ODS|XLS|XLSB|XLSM|XLSX|EML|MSG|ODP|PPT|PPTM|PPTX|DOC|DOCM|DOCX|HTM|HTML|MHT|ODT|RTF|TXT|WPD|WPS|XML|XPS|PDF|TIF|TIFF|BMP|GIF|JPEG|JPG|PNG";
		/// <summary>
		/// Refers to the same string as pdfConversionTypes, so both lists hold the same types.
		/// </summary>
		public static readonly String xpsConversionTypes = pdfConversionTypes;
		public static readonly String entityExtractionTypes = "!ZIP|ZI_";
		public static readonly String ocrTypes = "TIF|TIFF|BMP|GIF|JPEG|JPG|PNG|PDF:ocr";
		public static readonly String pdfExtractionTypes = "";
		public static readonly String originalTypes = "!XPS|PDF|TIF|TIFF|BMP|GIF|JPEG|JPG|PNG";
		public static readonly String zipTypes = "___ZIP___|ZI_";

		[DataMember]
		public String Path { get; set; }

		[DataMember]
		public Query Query { get; set; }

		[DataMember]
		public String Type { get; set; }

		public bool ContainsType(String path, Func<String, String, bool> subFilter = null)
		{
			// Both tests must pass; an empty or whitespace Path skips the folder test and leaves
			// only the type test, which receives subFilter.
			return (String.IsNullOrWhiteSpace(Path) || path.IsChildPath(Path)) && path.ContainsType(Type, subFilter);
		}

		public Filter Clone()
		{
			return new Filter
			{
				Path = Path,
				Type = Type
			};
		}
	}
}
