/*
 * Contract for a string-keyed dictionary that also carries a DxObject, adds files and child
 * creators, and can export or delete itself.
 */
using Archive.Data;

using System;
using System.Collections.Generic;

namespace PluginArchiver
{
	public interface IZipStoreCreator : IDictionary<string, object>
	{
		DxObject DxObject { get; set; }

		string AddFile(string uri, Action<string> saveFile);
		IZipStoreCreator AddChild(string id, string extension, string description = null);

		void Export();
		void Delete();
	}
}
