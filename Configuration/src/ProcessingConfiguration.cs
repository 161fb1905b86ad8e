/*
 * Holds one processing job: its hot folder, files, a task list that tracks progress and a set of
 * properties. Task entries index into HotFolder.Processor, and the current task is always the
 * first entry whose last segment is not Finished. Properties can be looked up, merged or returned
 * as dictionaries.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using System.IO;
using Tools.Utilities;
using Tools.Utilities.Util;
using static Tools.Utilities.Util.SerializerUtil;

namespace Configuration
{
	[XmlRoot("configuration")]
	public class ProcessingConfiguration
	{
		public HotFolder HotFolder { get; set; }

		public String ClientId { get; set; }

		public String ArchiveId { get; set; }

		public String Path { get; set; }

		[XmlArrayItem("File")]
		public List<String> Files { get; set; }

		/// <summary>
		/// Entries look like "section:task" with "[:text]:status" suffixes appended as processing
		/// moves on; the last colon segment is the current status.
		/// </summary>
		[XmlArrayItem("Task")]
		public List<String> Tasks { get; set; }

		public String Text { get; set; }

		public List<Property> Properties { get; set; }

		public void Serialize(FileInfo file)
		{
			// Writes only while the SysLock reports the file locked; otherwise throws
			// InvalidOperationException and the file is not written.
			using (var sysLock = new SysLock(new FileSystemInfo[] { file }))
			{
				if (!sysLock.IsLocked) throw new InvalidOperationException("File is locked");
				file.Serialize<ProcessingConfiguration>(this);
			}
		}

		public void Serialize(String path)
		{
			Serialize(new FileInfo(path));
		}

		public Task GetCurrentTask()
		{
			// Example: with Tasks "0:0:Finished" and "0:1", "0:1" is current and resolves to
			// Sections[0].Tasks[1]; when every entry is finished, the null entry yields a null
			// task.
			return HotFolder.Processor.GetTask(Tasks.FirstOrDefault(t => t.Split(':').Last() != TaskStatusType.Finished.ToString()));
		}

		public Boolean SetCurrentTaskStatus(TaskStatusType taskStatus, String text = null)
		{
			int index = Tasks.FindIndex(t => t.Split(':').Last() != TaskStatusType.Finished.ToString());
			if (index > -1)
			{
				// Appends rather than replaces: "0:1" with text "ok" and Finished becomes
				// "0:1:ok:Finished", which moves the current task on to the next entry.
				Tasks[index] = Tasks[index] + (String.IsNullOrWhiteSpace(text) ? "" : ':' + text) + ':' + taskStatus;
				return true;
			}
			return false;
		}

		public Property GetProperty(String id)
		{
			if (Properties == null) return null;
			return Properties.FirstOrDefault(p => p.Id == id);
		}

		public Object GetPropertyValue(String id)
		{
			var property = GetProperty(id);
			if (property == null) return null;
			return property.Value;
		}

		public Dictionary<String, Object> GetPropertyValues()
		{
			if (Properties == null) return new Dictionary<String, Object>();
			// On a duplicate id the first property wins, so ToDictionary never sees the same key
			// twice.
			return Properties.GroupBy(p => p.Id, (_, g) => g.First()).ToDictionary(p => p.Id, p => p.Value);
		}

		public Dictionary<String, Property> GetPropertyDictionary()
		{
			if (Properties == null) return new Dictionary<String, Property>();
			return Properties.GroupBy(p => p.Id, (_, g) => g.First()).ToDictionary(p => p.Id);
		}

		public void TryAdd(IList<Property> properties)
		{
			if (Properties != null)
			{
				var ids = new HashSet<String>(Properties.Select(p => p.Id));
				// ids.Add is false for ids already present, so existing properties stay unchanged
				// and duplicates within the new list are dropped.
				Properties.AddRange(properties.Where(p => ids.Add(p.Id)));
			}
			else this.Properties = properties.ToList();
		}

		public void AddOrUpdate(IList<Property> properties)
		{
			var ids = new HashSet<String>(properties.Select(p => p.Id));
			// Incoming properties go first, and old ones are kept only for ids not among them, so
			// new values replace old ones with the same id.
			this.Properties = (Properties == null ? properties : properties.Concat(Properties.Where(p => ids.Add(p.Id)))).ToList();
		}

		public ProcessingConfiguration Clone()
		{
			return new ProcessingConfiguration
			{
				HotFolder = HotFolder?.Clone(),
				ClientId = ClientId,
				ArchiveId = ArchiveId,
				Path = Path,
				Files = Files?.ToList(),
				Tasks = Tasks?.ToList(),
				Text = Text,
				Properties = Properties?.Select(p => p.Clone()).ToList()
			};
		}
	}
}
