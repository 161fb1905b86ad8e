/*
 * Adds two named constants to the base Configurable settings and has no other members of its own.
 */
using System.Runtime.Serialization;
using System.Xml.Serialization;
using Tools.Utilities;

namespace Configuration
{
	[DataContract]
	[XmlRoot("configuration")]
	public class ScanProfile : Configurable
	{
		public static readonly string id = "id";
		public static readonly string destination = "destination";
	}
}
