/*
 * Holds a list of entities under the configuration XML root; Clone builds a new list of per-entity
 * clones, or null when there is none.
 */
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace Configuration
{
	[DataContract]
	[XmlRoot("configuration")]
	public class ExtractionConfiguration
	{
		public List<Entity> Entities { get; set; }

		public ExtractionConfiguration Clone()
		{
			return new ExtractionConfiguration
			{
				Entities = Entities?.Select(e => e.Clone()).ToList()
			};
		}
	}
}
