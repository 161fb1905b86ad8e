/*
 * Describes one field: its identity, data type, default value, where it is shown and with which
 * controls, plus indexing and processing settings. Typed views parse the Type and EditControl
 * strings into enums. Clone copies the base Configurable state, then each own member.
 */
using System;
using System.Runtime.Serialization;
using Tools.Utilities;
using Tools.Utilities.Util;

namespace Configuration
{
	[DataContract]
	public class Field : Configurable
	{
		public static readonly String onExport = "onExport";
		public static readonly String onSave = "onSave";
		public static readonly String isSync = "isSync";
		public static readonly String valueFile = "valueFile";
		public static readonly String colType = "colType";

		public static readonly String colType_Key = "Key";
		public static readonly String colType_Value = "Value";

		[DataMember]
		public String Id { get; set; }

		[DataMember]
		public String Caption { get; set; }

		[DataMember]
		public String Type { get; set; }

		[DataMember]
		public Object DefaultValue { get; set; }

		[DataMember]
		public Boolean ResultVisible { get; set; }
		[DataMember]
		public Boolean EditVisible { get; set; }
		[DataMember]
		public String EditControl { get; set; }
		[DataMember]
		public Boolean DisplayVisible { get; set; }
		[DataMember]
		public String DisplayControl { get; set; }
		[DataMember]
		public Boolean SearchVisible { get; set; }
		[DataMember]
		public String SearchControl { get; set; }

		[DataMember]
		public Indexing Indexing { get; set; }

		[DataMember]
		public Processing Processing { get; set; }

		/// <summary>
		/// New fields are visible in results, editing, display and search until configured
		/// otherwise.
		/// </summary>
		public Field()
		{
			ResultVisible = true;
			EditVisible = true;
			DisplayVisible = true;
			SearchVisible = true;
		}

		public String GetTypeId()
		{
			// Joins type and id with an underscore, e.g. Type "Value" and Id "title" give
			// "Value_title".
			return Type + '_' + Id;
		}

		public PropertyType GetPropertyType()
		{
			PropertyType propertyType;
			// A null or unknown Type counts as PropertyType.Value.
			return Enum.TryParse(Type, out propertyType) ? propertyType : PropertyType.Value;
		}

		public ControlType? GetEditControlType()
		{
			ControlType controlType;
			// Gives null instead of a default when EditControl names no ControlType, so callers
			// can tell that case apart.
			return Enum.TryParse(EditControl, out controlType) ? (ControlType?)controlType : null;
		}

		public Field Clone()
		{
			var field = base.Clone<Field>();
			field.Id = Id;
			field.Caption = Caption;
			field.Type = Type;
			// DefaultValue is a reference copy, so the clone shares the same object, while
			// Indexing and Processing get their own clones.
			field.DefaultValue = DefaultValue;
			field.ResultVisible = ResultVisible;
			field.EditVisible = EditVisible;
			field.EditControl = EditControl;
			field.DisplayVisible = DisplayVisible;
			field.DisplayControl = DisplayControl;
			field.SearchVisible = SearchVisible;
			field.SearchControl = SearchControl;
			field.Indexing = Indexing?.Clone();
			field.Processing = Processing?.Clone();
			return field;
		}
	}
}
