/*
 * Carries one found item through Found handlers, extraction and Extracted; Uri and Data are fixed
 * when built, while DestinationPath, Type and Exception are filled in along the way.
 */
using System;
using System.Collections.Generic;
using System.Resources;
using Tools.Utilities.FileHandling;

namespace Extraction.Data
{
	public class ExtractorEventArgs : EventArgs
	{
		#region Properties

		public string                          Uri            { get; private set; }
		public object                          Data           { get; private set; }
		public Dictionary<string, object>      Properties     { get; set; }
		/// <summary>
		/// If every Found handler leaves this null or blank, the item is skipped; Create may
		/// replace a folder path with the created file's path.
		/// </summary>
		public string                          DestinationPath{ get; set; }
		public AddType                         Type           { get; set; }
		public Exception                       Exception      { get; set; }

		#endregion Properties

		public ExtractorEventArgs(string uri, object data = null, Dictionary<string, object> properties = null)
		{
			Uri        = uri;
			Data       = data;
			Properties = properties;

			Type       = AddType.DEFAULT;
		}

		public override string ToString()
		{
			return $"Uri: {Uri}, Data: {Data}, DestinationPath: {DestinationPath}, Type: {Type}";
		}
	}
}
