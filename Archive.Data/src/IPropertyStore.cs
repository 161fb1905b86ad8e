using System;
using System.Collections.Generic;
using Configuration;

namespace Archive.Data
{
	/// <summary>
	/// Stores the named properties of a document.
	/// </summary>
	public interface IPropertyStore : IStore
	{
		/// <summary>
		/// Gets Properties of an ArchivableObject including IndexerProperties.
		/// </summary>
		/// <returns>Properties.</returns>
		List<Property> Properties { get; set; }

		/// <summary>
		/// Gets Property of an ArchivableObject.
		/// </summary>
		/// <param name="propertyId">The propertyId.</param>
		/// <returns>Property.</returns>
		Property GetProperty(string propertyId);

		/// <summary>
		/// Appends new Property or overwrites Property for given Property id.
		/// </summary>
		/// <param name="editableProperties">The EditableProperties.</param>
		bool SetProperties(params EditableProperty[] editableProperties); // overrides IndexerProperties

		/// <summary>
		/// Returns the raw value, or null when the Id is not present.
		/// </summary>
		object GetPropertyValue(string propertyId);

		/// <summary>
		/// Sets one value as a single edit and reports whether the set changed.
		/// </summary>
		bool SetPropertyValue(string propertyId, object propertyValue);

		[Obsolete]
		Dictionary<string, Property> GetPropertyDictionary();
	}
}
