/*
 * Adds tag and pattern strings and two named constants to the base Configurable settings; Clone
 * copies the base state, then both strings.
 */
using System;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using Tools.Utilities;

namespace Configuration
{
	[DataContract]
	[XmlRoot("configuration")]
	public class LocationConfiguration : Configurable
	{
		public static readonly String ntfsSecurity = "ntfsSecurity";
		public static readonly String dropLevel = "dropLevel";

		[DataMember]
		public String Tags { get; set; }

		[DataMember]
		public String Pattern { get; set; }

		public new LocationConfiguration Clone()
		{
			var locationConfiguration = base.Clone<LocationConfiguration>();
			locationConfiguration.Tags = Tags;
			locationConfiguration.Pattern = Pattern;
			return locationConfiguration;
		}
	}
}
