/*
 * Localized strings and embedded images are read from an assembly's manifest resources.
 * Resources.Get goes through a lazily built StringResourceManager, which caches one ResourceSet
 * per three-letter language name, each backed by a StringResourceReader that parses an XML stream
 * of "string" elements keyed by their "id" attribute. ResourcesConverter lets bindings fetch a
 * string or, for keys ending in ".png", an image.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Resources;
using System.Windows.Data;

namespace ConfigurationEditor.Localization
{
	internal static class Resources
	{
		#region Data members

		static Assembly assembly = null;
		static StringResourceManager stringResources = null;

		#endregion

		#region Helper properties

		static StringResourceManager StringResources => stringResources ?? (stringResources = new StringResourceManager(assembly));

		#endregion

		/// <summary>
		/// Initialize must run before the first Get, because StringResources captures the assembly
		/// only once, when it is first built.
		/// </summary>
		public static void Initialize(Assembly assembly = null)
		{
			Resources.assembly = assembly ?? Assembly.GetCallingAssembly();
		}

		public static string Get(string resourceKey, params object[] args)
		{
			var resource = StringResources.GetString(resourceKey);
			// A null lookup result yields the key itself, so untranslated keys show as their key.
			if (resource == null) return resourceKey;
			// With no arguments string.Format is skipped, so braces in the text stay literal.
			if (args.Length == 0) return resource;

			return string.Format(resource, args);
		}

		public static Stream GetStream(string fileName)
		{
			// For an assembly named App and "x.png", the name is "App.Resources.x.png".
			return assembly.GetManifestResourceStream(string.Format("{0}.Resources.{1}", assembly.GetName().Name, fileName));
		}

		public static System.Drawing.Bitmap GetBitmap(string imageName)
		{
			return new System.Drawing.Bitmap(GetStream(imageName));
		}
	}

	internal class ResourcesConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			// The key comes from the converter parameter; the bound value is ignored.
			var key = (string)parameter;
			try
			{
				if (key.EndsWith(".png"))
					return IconUtil.ToImageSource(Resources.GetBitmap(key));
				else
					return Resources.Get(key);
			}
			catch
			{
				throw;
			}
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			throw new NotSupportedException();
		}
	}

	internal class StringResourceManager : ResourceManager
	{
		public StringResourceManager(Assembly assembly) => MainAssembly = assembly;

		private Dictionary<string, System.Resources.ResourceSet> resourceSets = new Dictionary<string, System.Resources.ResourceSet>();

		protected override System.Resources.ResourceSet InternalGetResourceSet(CultureInfo culture, bool createIfNotExists, bool tryParents)
		{
			// Cultures sharing a language, such as en-US and en-GB (both "eng"), share one cached
			// set.
			if (!resourceSets.TryGetValue(culture.ThreeLetterISOLanguageName, out System.Resources.ResourceSet resourceSet))
			{
				resourceSet = new System.Resources.ResourceSet(new StringResourceReader(MainAssembly, culture));
				resourceSets.Add(culture.ThreeLetterISOLanguageName, resourceSet);
			}

			return resourceSet;
		}
	}

	internal class StringResourceReader : IStringResourceReader
	{
		Stream defaultResourceStream;
		Stream resourceStream;
		Dictionary<string, string> resourceDict = null;

		public StringResourceReader(Assembly assembly, CultureInfo culture) => InitializeStream(assembly, culture);

		public Dictionary<string, string> GetResourceDict()
		{
			if (resourceDict != null) return resourceDict;
			// The dictionary is parsed on first enumeration and then reused.
			resourceDict = System.Xml.Linq.XDocument.Load(resourceStream).Descendants("string").ToDictionary(e => e.Attribute("id").Value, e => e.Value);
			if (resourceStream != defaultResourceStream)
			{
				var defaultResourceDict = System.Xml.Linq.XDocument.Load(defaultResourceStream).Descendants("string").ToDictionary(e => e.Attribute("id").Value, e => e.Value);
				resourceDict.Where(k => k.Value.StartsWith("TODO:")).Select(k => k.Key).ToList().ForEach(k => resourceDict[k] = defaultResourceDict[k]);
				foreach (var key in defaultResourceDict.Keys.Where(k => !resourceDict.ContainsKey(k)))
					resourceDict.Add(key, defaultResourceDict[key]);
			}

			return resourceDict;
		}

		public System.Collections.IDictionaryEnumerator GetEnumerator() => GetResourceDict().GetEnumerator();
		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetResourceDict().GetEnumerator();
		public void Close() { resourceStream.Close(); defaultResourceStream.Close(); }
		public void Dispose() { resourceStream.Dispose(); defaultResourceStream.Dispose(); }

		private void InitializeStream(Assembly assembly, CultureInfo culture)
		{
			defaultResourceStream = assembly.GetManifestResourceStream(string.Format("{0}.Resources.eng.config", assembly.GetName().Name));
			// When no file exists for the culture, the "eng" stream is used alone and the merge
			// step is skipped.
			resourceStream = assembly.GetManifestResourceStream(string.Format("{0}.Resources.{1}.config", assembly.GetName().Name, culture.ThreeLetterISOLanguageName)) ?? defaultResourceStream;
		}
	}
}
