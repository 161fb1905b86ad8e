/*
 * Groups tasks into sections, resolves a "section:task" index string to the task it names, and
 * holds named constants.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using Tools.Utilities;

namespace Configuration
{
	[DataContract]
	public class Processor : Configurable
	{
		public static readonly String sort = "sort";
		public static readonly String delete = "delete";
		public static readonly String extractionConfigPath = "extractionConfigPath";
		public static readonly String extractionResultsPath = "extractionResultsPath";
		public static readonly String intervalSeconds = "intervalSeconds";
		public static readonly String intervalObjectCount = "intervalObjectCount";
		public static readonly String processingType = "processingType";
		public static readonly String conversions = "conversions";

		public const string scanJob = "scanJob";
		public const string pdfDistributor = "pdfDistributor";

		[DataMember]
		public List<Section> Sections { get; set; }

		public Task GetTask(String task)
		{
			// Null or blank input gives null; GetCurrentTask passes such input once every task is
			// finished.
			if (String.IsNullOrWhiteSpace(task)) return null;
			var indices = task.Split(':');
			// Only the first two colon segments are read, so status suffixes are ignored:
			// "1:3:ok:Finished" gives Sections[1].Tasks[3]. Indices that are not numbers or are
			// out of range throw.
			return Sections[int.Parse(indices[0])].Tasks[int.Parse(indices[1])];
		}

		public new Processor Clone()
		{
			var processor = base.Clone<Processor>();
			processor.Sections = Sections?.Select(s => s.Clone()).ToList();
			return processor;
		}
	}
}
