/*
 * Groups a list of filters with a list of tasks; Clone clones each into new lists and keeps null
 * lists null.
 */
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace Configuration
{
	[DataContract]
	public class Section
	{
		[DataMember]
		public List<Filter> Filters { get; set; }

		[DataMember]
		public List<Task> Tasks { get; set; }

		public Section Clone()
		{
			return new Section
			{
				Filters = Filters?.Select(f => f.Clone()).ToList(),
				Tasks = Tasks?.Select(t => t.Clone()).ToList()
			};
		}
	}
}
