/*
 * Has no members besides Clone, which returns a new empty instance.
 */
using System.Runtime.Serialization;
using System.Xml.Serialization;
using Tools.Utilities;

namespace Configuration
{
	[DataContract]
	[XmlRoot("configuration")]
	public class LocationSecurity
	{
		public LocationSecurity Clone()
		{
			return new LocationSecurity();
		}
	}
}
