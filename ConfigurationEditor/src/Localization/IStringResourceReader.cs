/*
 * A resource reader that can also return all its strings as a key-to-value dictionary.
 */
using System.Collections;
using System.Collections.Generic;
using System.Resources;

namespace ConfigurationEditor.Localization
{
    internal interface IStringResourceReader : IResourceReader, IEnumerable
    {
        Dictionary<string, string> GetResourceDict();
    }
}
