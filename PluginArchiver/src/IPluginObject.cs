/*
 * Contract for a disposable object with string-keyed property get and set, a Uri, a Saved flag,
 * and Export and Save operations.
 */
using Configuration;

using System;
using System.Collections.Generic;

namespace PluginArchiver
{
	public interface IPluginObject : IDisposable
	{
		List<Property> GetProperties();
		object GetPropertyValue(string propertyId);
		void SetPropertyValue(string propertyId, object propertyValue);

		string Uri { get; }

		bool Saved { get; }

		void Export(object path, string extension = null);
		bool Save();
	}
}
