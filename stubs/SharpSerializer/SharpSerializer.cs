// Stand-in for SharpSerializer (Polenter.Serialization), which no registry here serves.
// Only the members that Tools.Utilities calls; it hands the work on to Newtonsoft.Json and
// writes each object with its type name, so that Deserialize(stream) gives back the same type.
using System.IO;
using System.Text;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace Polenter.Serialization
{
    public class SharpSerializerXmlSettings
    {
        public bool IncludeAssemblyVersionInTypeName { get; set; } = true;
        public bool IncludeCultureInTypeName { get; set; } = true;
        public bool IncludePublicKeyTokenInTypeName { get; set; } = true;
    }

    public class SharpSerializer
    {
        private readonly JsonSerializer serializer;

        /// <summary>
        /// Any one of the three settings left true gives full assembly names here, while
        /// SharpSerializer applies each one on its own.
        /// </summary>
        public SharpSerializer(SharpSerializerXmlSettings settings)
        {
            var full = settings.IncludeAssemblyVersionInTypeName || settings.IncludeCultureInTypeName || settings.IncludePublicKeyTokenInTypeName;
            serializer = JsonSerializer.Create(new JsonSerializerSettings
            {
                TypeNameHandling = TypeNameHandling.All,
                TypeNameAssemblyFormatHandling = full ? TypeNameAssemblyFormatHandling.Full : TypeNameAssemblyFormatHandling.Simple,
                Formatting = Formatting.Indented,
                NullValueHandling = NullValueHandling.Ignore,
                ContractResolver = new Resolver(),
            });
        }

        /// <summary>
        /// Writes indented JSON with type names, while SharpSerializer given XML settings writes
        /// XML.
        /// </summary>
        public void Serialize(object obj, Stream stream)
        {
            using (var writer = new StreamWriter(stream, new UTF8Encoding(false), 4096, true))
            {
                serializer.Serialize(writer, obj);
            }
        }

        public object Deserialize(Stream stream)
        {
            using (var reader = new StreamReader(stream, Encoding.UTF8, true, 4096, true))
            using (var json = new JsonTextReader(reader))
            {
                return serializer.Deserialize(json);
            }
        }
    }

    class Resolver : DefaultContractResolver
    {
        protected override IList<JsonProperty> CreateProperties(Type type, MemberSerialization memberSerialization)
            => base.CreateProperties(type, MemberSerialization.OptOut).Where(p => p.Writable && p.Readable && !p.AttributeProvider.GetAttributes(typeof(XmlIgnoreAttribute), true).Any()).ToList();
    }
}
