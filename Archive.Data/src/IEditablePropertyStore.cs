/*
 * Editable-property store: whole list, lookup by property id, batch updates returning a bool, plus
 * IStore's Changed event.
 */
using System.Collections.Generic;
using Configuration;

namespace Archive.Data
{
	public interface IEditablePropertyStore : IStore
	{
		List<EditableProperty> EditableProperties { get; set; }

		IEnumerable<EditableProperty> GetEditableProperties(string propertyId);

		bool SetEditableProperties(params EditableProperty[] editableProperties);
	}
}
