/*
 * Serializes objects to and from streams, strings and files, using XmlSerializer when the type
 * carries [XmlRoot] and SharpSerializer otherwise. The SharpSerializer settings leave assembly
 * version, culture and public key token out of type names. The string helpers go through UTF-8
 * memory streams, the file helpers open files through FileUtil, and the FileChecker extensions
 * hand the file-based methods to the checker as delegates.
 */
using System;
using System.Linq;
using System.IO;
using System.Text;

using Polenter.Serialization;
using System.Xml.Serialization;
using System.Xml;
using Tools.Utilities.Cache;
using Tools.Utilities.Checker;

namespace Tools.Utilities.Util
{
    public static class SerializerUtil
    {
        /// <summary>
        /// Created once in the static constructor and shared by every SharpSerializer made here.
        /// </summary>
        private static readonly SharpSerializerXmlSettings settings;

        static SerializerUtil()
        {
            settings = new SharpSerializerXmlSettings
            {
                IncludeAssemblyVersionInTypeName = false,
                IncludeCultureInTypeName = false,
                IncludePublicKeyTokenInTypeName = false,
            };
        }

        private static bool IsXObject(Type type)
        {
            // Inherit is false, so only an attribute on the type itself counts; a subclass without
            // its own [XmlRoot] goes to SharpSerializer.
            return type != null && type.GetCustomAttributes(typeof(XmlRootAttribute), false).Length > 0;
        }

        public static void Serialize<T>(T obj, Stream str, Encoding encoding)
        {
            if (IsXObject(typeof(T)))
            {
                using (var writer = new XmlTextWriter(new NonClosingStreamDecorator(str), encoding))
                {
                    writer.Formatting = Formatting.Indented;
                    // Uses the declared type T, whereas the file overload below uses the object's
                    // runtime type.
                    var xmlSerializer = new XmlSerializer(typeof(T));
                    xmlSerializer.Serialize(writer, obj);
                }
            }
            else
            {
                var serializer = new SharpSerializer(settings);
                serializer.Serialize(obj, str);
            }
        }

        public static void Serialize<T>(T obj, Stream str)
        {
            // The parameterless UTF8Encoding writes no byte order mark, so SerializeXObject's
            // string does not start with one.
            SerializerUtil.Serialize(obj, str, new UTF8Encoding());
        }

        public static string SerializeXObject<T>(T obj)
        {
            // Null gives null; types without [XmlRoot] still work, through SharpSerializer.
            if (obj == null)
            {
                return null;
            }
            using (var memStr = new MemoryStream())
            {
                Serialize(obj, memStr);
                return Encoding.UTF8.GetString(memStr.ToArray());
            }
        }

        public static object Deserialize(Stream str, Type type)
        {
            // The format is chosen from the type given, so it must be the same type that was used
            // to write the data.
            if (IsXObject(type))
            {
                using (var reader = new StreamReader(new NonClosingStreamDecorator(str)))
                {
                    var xmlSerializer = new XmlSerializer(type);
                    return xmlSerializer.Deserialize(reader);
                }
            }
            else
            {
                var serializer = new SharpSerializer(settings);
                return serializer.Deserialize(str);
            }
        }

        public static T Deserialize<T>(Stream str)
        {
            // Throws InvalidCastException if the stored object is not a T.
            return (T)Deserialize(str, typeof(T));
        }

        public static T DeserializeXObject<T>(string text)
        {
            // Empty or whitespace text gives default(T) without parsing.
            if (string.IsNullOrWhiteSpace(text)) return default(T);
            using (var memStr = new MemoryStream(Encoding.UTF8.GetBytes(text)))
            {
                return Deserialize<T>(memStr);
            }
        }

        public static void Serialize(this FileInfo file, object obj, Type type)
        {
            if (IsXObject(type))
            {
                using (var str = FileUtil.TryCreate(file))
                using (var writer = new XmlTextWriter(str, Encoding.UTF8))
                {
                    writer.Formatting = Formatting.Indented;
                    // Takes the runtime type of obj, while the choice of serializer above was made
                    // from type.
                    var xmlSerializer = new XmlSerializer(obj.GetType());
                    xmlSerializer.Serialize(writer, obj);
                }
            }
            else
            {
                var serializer = new SharpSerializer(settings);
                using (var str = FileUtil.TryCreate(file))
                {
                    serializer.Serialize(obj, str);
                }
            }
        }

        public static void Serialize<T>(this FileInfo file, T obj)
        {
            Serialize(file, obj, typeof(T));
        }

        public static void Serialize<T>(string path, T obj)
        {
            Serialize(new FileInfo(path), obj);
        }

        public static T Deserialize<T>(this FileInfo file)
        {
            using (var str = FileUtil.TryOpenRead(file))
            {
                return Deserialize<T>(str);
            }
        }

        public static T Deserialize<T>(string path)
        {
            return Deserialize<T>(new FileInfo(path));
        }

        public static void Serialize<T>(this FileChecker<T> checker, T obj)
        {
            checker.Set(Serialize<T>, obj);
        }

        public static T Deserialize<T>(this FileChecker<T> checker)
        {
            return checker.Get(Deserialize<T>);
        }
    }
}
