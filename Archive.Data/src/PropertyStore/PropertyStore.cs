/*
 * Keeps a document's properties in a dictionary keyed by id, deserialized from a PropertySection
 * held in a BinarySection or the base stream on first use. Updates arrive as EditableProperty
 * values that the static SetProperty merges with the stored property according to their edit type;
 * SetProperties applies a batch and saves only if something changed. Callers of Properties and
 * GetProperty get clones.
 */
using System;
using System.Collections.Generic;
using Configuration;
using System.Linq;
using System.IO;
using System.Text;
using Tools.Utilities.BinaryStore;
using Tools.Utilities.Util;
using static Configuration.EditType;

namespace Archive.Data.PropertyStore
{
	public class PropertyStore : Store, IPropertyStore
	{
		/// <summary>
		/// Set only by the section constructor, which passes a null stream; Save and the loader
		/// then use the section, not str.
		/// </summary>
		private BinarySection section;

		public PropertyStore(BinarySection section) : base(null)
		{
			this.section = section;
		}

		public PropertyStore(Stream str) : base(str) { }

		private Dictionary<string, Configuration.Property> PropertyDict => propertyDict ?? (propertyDict = GetPropertyDictionary());

		private Dictionary<string, Configuration.Property> propertyDict;

		private void Save()
		{
			if (section != null)
			{ // temporary section suppport
				if (PropertyDict.Count > 0)
				{
					var propertySection = new PropertySection();
					propertySection.Properties = PropertyDict.Values.ToList();
					section.Set(propertySection);
				}
				else
					section.SetBytes(new byte[] { });
			}
			else
			{
				str.Seek(0, SeekOrigin.Begin);
				if (PropertyDict.Count > 0)
				{
					var propertySection = new PropertySection();
					propertySection.Properties = PropertyDict.Values.ToList();
					SerializerUtil.Serialize(propertySection, str, Encoding.UTF8);
				}
				// Truncates any tail left from longer earlier content; with no properties the
				// stream becomes empty. Changed is raised only here, not for sections.
				str.SetLength(str.Position);
				RaiseChanged();
			}
		}

		/// <summary>
		/// Returns the property to store, or null meaning remove or do not add; a null Value always
		/// yields null, so it drops an existing property.
		/// </summary>
		public static Configuration.Property SetProperty(Configuration.Property property, EditableProperty editableProperty)
		{
			if (editableProperty.Value != null)
			{
				if (property != null)
				{
					switch (editableProperty.GetEditType())
					{
						// ReadOnly and unchanged cases return the same instance, so SetProperties
						// sees it as equal and skips it.
						case ReadOnly:
							return property;
						case Value:
							if (property.GetPropertyType() != editableProperty.GetPropertyType() || property.ValueString != editableProperty.ValueString)
								return editableProperty.Clone<Configuration.Property>();
							else
								return property;
						case MultiValue:
							// Merges semicolon lists, dropping blanks and duplicates and sorting;
							// for example stored "b;a" plus "c;a" gives "a;b;c".
							if (string.IsNullOrWhiteSpace(editableProperty.ValueString))
								return property;
							var valueString = string.Join(";", property.GetValueString().Split(';').Concat(editableProperty.ValueString.Split(';')).Where(v => !string.IsNullOrWhiteSpace(v)).Distinct().OrderBy(v => v));
							if (property.ValueString != valueString)
								return new Configuration.Property(property.Id, valueString);
							else
								return property;
					}
				}
				else if (editableProperty.GetEditType() != Remove)
					return editableProperty.Clone<Configuration.Property>();
			}
			// Also reached for edit types the switch does not list, which for an existing property
			// means removal.
			return null;
		}

		public List<Configuration.Property> Properties
		{
			get => PropertyDict.Values.Select(p => p.Clone()).ToList();

			set
			{
				// Null entries are dropped and for duplicate ids the first wins; the store is
				// saved even if nothing differs.
				propertyDict = value.Where(p => p != null)
					.GroupBy(p => p.Id)
					.Select(g => g.First())
					.ToDictionary(p => p.Id, p => p.Clone());
				Save();
			}
		}

		public Configuration.Property GetProperty(string propertyId) => PropertyDict.ContainsKey(propertyId) ? PropertyDict[propertyId].Clone() : null;

		public static bool SetProperties(IDictionary<string, Configuration.Property> propertyDict, params EditableProperty[] editableProperties)
		{
			var changed = false;
			foreach (var editableProperty in editableProperties)
			{
				// None edits are skipped outright and never mark a change.
				if (editableProperty.GetEditType() != None)
				{
					Configuration.Property newProperty;
					if (propertyDict.ContainsKey(editableProperty.Id))
					{
						newProperty = SetProperty(propertyDict[editableProperty.Id], editableProperty);
						if (newProperty != null)
						{
							// An equal result is not a change, so no save follows from it.
							if (propertyDict[editableProperty.Id].Equals(newProperty))
								continue;
							else
								propertyDict[editableProperty.Id] = newProperty;
						}
						else
							propertyDict.Remove(editableProperty.Id);
					}
					else
					{
						newProperty = SetProperty(null, editableProperty);
						if (newProperty != null)
							propertyDict[editableProperty.Id] = newProperty;
						else
							continue;
					}
					changed = true;
				}
			}
			return changed;
		}

		public bool SetProperties(params EditableProperty[] editableProperties)
		{
			if (SetProperties(PropertyDict, editableProperties))
			{
				Save();
				return true;
			}
			else
				return false;
		}

		/// <summary>
		/// Unlike GetProperty, the property is not cloned first.
		/// </summary>
		public object GetPropertyValue(string propertyId) => PropertyDict.ContainsKey(propertyId) ? PropertyDict[propertyId].Value : null;

		public bool SetPropertyValue(string propertyId, object propertyValue) => this.SetProperties(new EditableProperty(propertyId, propertyValue));

		[Obsolete]
		public Dictionary<string, Configuration.Property> GetPropertyDictionary()
		{
			// Once loaded, the cached dictionary itself is returned, so edits made to it bypass
			// Save.
			if (propertyDict != null)
				return propertyDict;
			else if (section != null)
			{
				if (section.Length > 0)
					return section.Get<PropertySection>().GetPropertyDictionary();
				else
					return new Dictionary<string, Configuration.Property>();
			}
			else if (str.Length > 0)
			{
				str.Seek(0, SeekOrigin.Begin);
				return SerializerUtil.Deserialize<PropertySection>(str).GetPropertyDictionary();
			}
			else
				return new Dictionary<string, Configuration.Property>();
		}
	}
}
