/*
 * Lists entity ids for a field's processing; Clone copies them into a new list and keeps null as
 * null.
 */
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using Tools.Utilities;

namespace Configuration
{
	[DataContract]
	public class Processing
	{
		[DataMember]
		public List<string> EntityIds { get; set; }

		public Processing Clone()
		{
			return new Processing
			{
				EntityIds = EntityIds?.ToList()
			};
		}
	}
}
