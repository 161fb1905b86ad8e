/*
 * Pairs a tagged folder with a query and a processor, and derives its filters from the processor's
 * sections.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace Configuration
{
	[DataContract]
	public class HotFolder
	{
		[DataMember]
		public String Tag { get; set; }

		[DataMember]
		public String Path { get; set; }

		[DataMember]
		public Query Query { get; set; }

		[DataMember]
		public Processor Processor { get; set; }

		public List<Filter> GetFilters()
		{
			// Tag "KC" bypasses the processor and yields one XML filter.
			if (Tag == "KC") return new List<Filter> { new Filter { Type = "XML" } };
			// Otherwise collects the filters of each section that has some, dropping Types that
			// start with "!"; a null Type counts as empty and is kept.
			return Processor.Sections.Where(s => s.Filters != null).SelectMany(s => s.Filters.Where(f => !(f.Type ?? "").StartsWith("!"))).ToList();
		}

		public HotFolder Clone()
		{
			return new HotFolder
			{
				Tag = Tag,
				Path = Path,
				Query = Query?.Clone(),
				Processor = Processor?.Clone(),
			};
		}

		public override String ToString()
		{
			return $"Tag: {Tag}, Path: {Path}";
		}
	}
}
