/*
 * Describes one configured entity by id, type, description, path and threshold, adds a Scale
 * derived from them and a typed view of Type. Clone starts from the base Configurable copy and
 * then copies each own member.
 */
using System;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using Tools.Utilities;

namespace Configuration
{
	[DataContract]
	public class Entity : Configurable
	{
		public static readonly String tablePageBoosts = "tablePageBoosts";
		public static readonly String tableFilterBoost = "tableFilterBoost";
		public static readonly String tableSingleResultBoost = "tableSingleResultBoost";
		public static readonly String tableStopOnThreshold = "tableStopOnThreshold";

		public static readonly String profilingSchedule = "profilingSchedule";
		public static readonly String profilingSourceTokenPath = "profilingSourceTokenPath";

		[DataMember]
		public String Id { get; set; }

		[DataMember]
		public String Type { get; set; }

		[DataMember]
		public String Description { get; set; }

		[DataMember]
		public String Path { get; set; }

		[DataMember]
		public Single Threshold { get; set; }

		/// <summary>
		/// -1 means "not set"; any value at or below zero makes Scale report Threshold instead.
		/// </summary>
		private Double scale = -1;
		[XmlIgnore]
		public Double Scale
		{
			// Example: with scale left at -1 and Threshold 0.8, Scale reads 0.8; after Scale = 1.5
			// it reads 1.5.
			get { return scale > 0 ? scale : Threshold; }
			set { scale = value; }
		}

		public EntityType GetEntityType()
		{
			EntityType entityType;
			// A null or unrecognized Type falls back to EntityType.List.
			return Enum.TryParse(Type, out entityType) ? entityType : EntityType.List;
		}

		public new Entity Clone()
		{
			var entity = base.Clone<Entity>();
			entity.Id = Id;
			entity.Type = Type;
			entity.Description = Description;
			entity.Path = Path;
			entity.Threshold = Threshold;
			// The backing field is copied, so an unset scale stays unset and keeps following the
			// clone's Threshold.
			entity.scale = scale;
			return entity;
		}

		public override string ToString()
		{
			return $"Id: {Id}, Type: {Type}, Description: {Description}, Path: {Path}, Threshold: {Threshold}, Scale: {Scale}";
		}
	}
}
