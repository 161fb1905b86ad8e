/*
 * Adds a list of schedules to the base Configurable settings; Clone copies the base state, then
 * clones each schedule into a new list.
 */
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace Configuration
{
	[DataContract]
	public class IndexConfiguration : Configurable
	{
		public List<Schedule> Schedules { get; set; }

		public new IndexConfiguration Clone()
		{
			var indexConfiguration = base.Clone<IndexConfiguration>();
			indexConfiguration.Schedules = Schedules?.Select(s => s.Clone()).ToList();
			return indexConfiguration;
		}
	}
}
