/*
 * Describes a search: type, free text, per-field queries, paging by Start and Count, a sort
 * expression and the property ids to return. Clone copies the field queries and ids into new
 * lists, and GetHashCode combines the same values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace Configuration
{
	[DataContract]
	[XmlRoot("configuration")]
	public class Query
	{
		[DataMember]
		public String Type { get; set; }

		[DataMember]
		public String Text { get; set; }

		[DataMember]
		[XmlArrayItem("FieldQuery")]
		public List<FieldQuery> FieldQueries { get; set; }

		[DataMember]
		public int Start { get; set; }

		[DataMember]
		public int Count { get; set; }

		[DataMember]
		public String Sort { get; set; }

		[DataMember]
		public List<String> PropertyIds { get; set; }

		public QueryType GetQueryType()
		{
			QueryType type;
			// A null or unknown Type counts as QueryType.Query.
			return Enum.TryParse(Type, out type) ? type : QueryType.Query;
		}

		public String GetSort(out Boolean ascending)
		{
			// Sort must be set. It is read as a name and an optional direction: "Name DESC" gives
			// "Name" with ascending false, while "Name" or "Name asc" give ascending true.
			var sort = Sort.Split(' ');
			ascending = sort.Length < 2 || sort[1].ToUpper() != "DESC";
			return sort[0];
		}

		public Query Clone()
		{
			return new Query
			{
				Type = Type,
				Text = Text,
				FieldQueries = FieldQueries?.Select(q => q.Clone()).ToList(),
				Start = Start,
				Count = Count,
				Sort = Sort,
				PropertyIds = PropertyIds?.ToList()
			};
		}

		public override int GetHashCode()
		{
			// Values are combined by XOR, so the order of FieldQueries and PropertyIds does not
			// change the result, and Type takes no part in it.
			var hashCode = Text != null ? Text.GetHashCode() : 0;
			if (FieldQueries != null)
			{
				foreach (var q in FieldQueries.OrderBy(q => q.Id))
				{
					hashCode ^= q.GetHashCode();
				}
			}
			hashCode ^= Start.GetHashCode() ^ Count.GetHashCode();
			if (Sort != null) hashCode ^= Sort.GetHashCode();
			if (PropertyIds != null) PropertyIds.ForEach(i => hashCode ^= i.GetHashCode());
			return hashCode;
		}

		public override string ToString()
		{
			return $"Type: {Type}, Text: {Text}, FieldQueries: {(FieldQueries != null ? String.Join(";", FieldQueries.Cast<Object>().ToArray()) : null)}, Start: {Start}, Count: {Count}, Sort: {Sort}, PropertyIds: {(PropertyIds != null ? String.Join(";", PropertyIds) : null)}";
		}
	}
}
