/*
 * Holds the archive settings under the configuration XML root; Clone copies them through
 * ArchiveConfiguration.Clone and keeps null as null.
 */
using Tools.Utilities;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace Configuration
{
	[DataContract]
	[XmlRoot("configuration")]
	public class DesignConfiguration
	{
		[DataMember]
		public ArchiveConfiguration ArchiveConfiguration { get; set; }

		public DesignConfiguration Clone()
		{
			return new DesignConfiguration
			{
				ArchiveConfiguration = ArchiveConfiguration?.Clone()
			};
		}
	}
}
