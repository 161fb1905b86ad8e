using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Resources;

namespace PluginArchiverUI.Localization
{
  /// <summary>
  /// Texts and images embedded as "{assembly name}.Resources.{file name}": texts in
  /// "{three-letter language}.config" files of &lt;string id="KEY"&gt;text&lt;/string&gt; elements, with
  /// "eng.config" as the fallback, images as PNG files.
  /// </summary>
  public static class Resources
  {
    private static Assembly assembly = null;
    private static CultureInfo culture = null;
    private static StringResourceManager stringResources = null;

    private static StringResourceManager StringResources => stringResources ?? (stringResources = new StringResourceManager());

    /// <summary>
    /// A null culture follows the current UI culture. Files in the given assembly come before this
    /// assembly's own, which ship the English texts and the images.
    /// </summary>
    public static void Initialize(Assembly assembly, CultureInfo culture)
    {
      Resources.assembly = assembly;
      Resources.culture = culture;
      Resources.stringResources = null;
    }

    public static string Get(string resourceKey, params object[] args)
    {
      // A missing key returns the key itself, which ProfileDialog relies on to drop options
      // without text.
      string resource = StringResources.GetString(resourceKey, culture);
      if (resource == null) return resourceKey;
      if (args.Length == 0) return resource;
      return string.Format(resource, args);
    }

    /// <summary>
    /// Null when neither the given assembly nor this one embeds the file.
    /// </summary>
    public static Stream GetStream(string fileName)
    {
      return new[] { assembly, typeof(Resources).Assembly }.Where(a => a != null).Select(a => a.GetManifestResourceStream(string.Format("{0}.Resources.{1}", a.GetName().Name, fileName))).FirstOrDefault(s => s != null);
    }

    public static System.Drawing.Bitmap GetBitmap(string imageName)
    {
      return new System.Drawing.Bitmap(GetStream(imageName));
    }

    public static stdole.IPictureDisp GetPicture(string imageName)
    {
      return PictureConverter.ImageToPictureDisp(GetBitmap(imageName));
    }
  }

  internal class StringResourceManager : ResourceManager
  {
    private Dictionary<string, ResourceSet> resourceSets = new Dictionary<string, ResourceSet>();

    /// <summary>
    /// Cached by three-letter language code, so cultures that share a language share one set.
    /// </summary>
    protected override ResourceSet InternalGetResourceSet(CultureInfo culture, bool createIfNotExists, bool tryParents)
    {
      if (!resourceSets.TryGetValue(culture.ThreeLetterISOLanguageName, out ResourceSet resourceSet))
      {
        resourceSet = new ResourceSet(new StringResourceReader(culture));
        resourceSets.Add(culture.ThreeLetterISOLanguageName, resourceSet);
      }
      return resourceSet;
    }
  }

  internal class StringResourceReader : IResourceReader
  {
    private Stream defaultResourceStream;
    private Stream resourceStream;
    private Dictionary<string, string> resourceDict = null;

    public StringResourceReader(CultureInfo culture)
    {
      defaultResourceStream = Resources.GetStream("eng.config");
      // Without a file for the language the English one is read and the merge below is skipped.
      resourceStream = Resources.GetStream(culture.ThreeLetterISOLanguageName + ".config") ?? defaultResourceStream;
    }

    public Dictionary<string, string> GetResourceDict()
    {
      if (resourceDict != null) return resourceDict;
      // A repeated id makes ToDictionary throw.
      resourceDict = System.Xml.Linq.XDocument.Load(resourceStream).Descendants("string").ToDictionary(e => e.Attribute("id").Value, e => e.Value);
      if (resourceStream != defaultResourceStream)
      {
        // Texts marked "TODO:" and ids missing from the translation are taken from English.
        var defaultResourceDict = System.Xml.Linq.XDocument.Load(defaultResourceStream).Descendants("string").ToDictionary(e => e.Attribute("id").Value, e => e.Value);
        resourceDict.Where(k => k.Value.StartsWith("TODO:")).Select(k => k.Key).ToList().ForEach(k => resourceDict[k] = defaultResourceDict[k]);
        foreach (var kv in defaultResourceDict.Keys.Where(k => !resourceDict.ContainsKey(k)))
          resourceDict.Add(kv, defaultResourceDict[kv]);
      }
      return resourceDict;
    }

    public System.Collections.IDictionaryEnumerator GetEnumerator() => GetResourceDict().GetEnumerator();
    System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetResourceDict().GetEnumerator();
    public void Close() => resourceStream.Close();
    public void Dispose() => resourceStream.Dispose();
  }
}
