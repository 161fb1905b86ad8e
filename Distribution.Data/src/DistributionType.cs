/*
 * Describes one distribution type: a settings container keyed by an integer Type, with free text
 * that XML-serializes as a CDATA section. It also holds a set of string constants and a copy
 * method that carries over Type and Text.
 */
using System.Runtime.Serialization;
using System.Xml;
using System.Xml.Serialization;

using Settings = Configuration.Configurable;

namespace Distribution.Data
{
    [DataContract]
    public class DistributionType : Settings
    {
        /// <summary>
        /// Each constant's value is its own field name, through nameof, so renaming a field also
        /// changes the string it yields.
        /// </summary>
        public static readonly string id = nameof(id);
        public static readonly string rootPath = nameof(rootPath);
        public static readonly string paths = nameof(paths);
        public static readonly string copies = nameof(copies);
        public static readonly string cachePath = nameof(cachePath);
        public static readonly string data = nameof(data);
        public static readonly string distLogRoot = nameof(distLogRoot);
        public static readonly string distLogPath = nameof(distLogPath);
        public static readonly string hostConfig = nameof(hostConfig);
        public static readonly string senderAddress = nameof(senderAddress);
        public static readonly string senderDisplay = nameof(senderDisplay);
        public static readonly string sentByAddress = nameof(sentByAddress);
        public static readonly string sentByDisplay = nameof(sentByDisplay);
        public static readonly string tos = nameof(tos);
        public static readonly string ccs = nameof(ccs);
        public static readonly string bccs = nameof(bccs);
        public static readonly string distribution_TEST_To = nameof(distribution_TEST_To);
        public static readonly string distribution_TEST_Cc = nameof(distribution_TEST_Cc);
        public static readonly string distribution_TEST_Bcc = nameof(distribution_TEST_Bcc);
        public static readonly string replyTos = nameof(replyTos);
        public static readonly string subject = nameof(subject);
        public static readonly string processPath = nameof(processPath);
        public static readonly string processArgs = nameof(processArgs);
        public static readonly string processLogArgs = nameof(processLogArgs);
        public static readonly string text = nameof(text);
        public static readonly string exitCode = nameof(exitCode);
        public static readonly string outputPath = nameof(outputPath);
        public static readonly string options = nameof(options);
        public static readonly string contentType = nameof(contentType);

        [DataMember]
        public int Type { get; set; }
        /// <summary>
        /// Text is left out of XML serialization and written through TextCDATA instead, while data
        /// contract serialization still uses this property.
        /// </summary>
        [DataMember, XmlIgnore]
        public string Text { get; set; }
        /// <summary>
        /// Writes Text under the element name Text as a CDATA section, so markup characters are not
        /// escaped. Each read builds a new XmlDocument only to create the node, and assigning
        /// copies the section's Value back into Text.
        /// </summary>
        [XmlElement("Text")]
        public XmlCDataSection TextCDATA { get { return new XmlDocument().CreateCDataSection(Text); } set { Text = value.Value; } }

        public DistributionType Clone()
        {
            // The base class's generic clone creates the copy, and Type and Text are then assigned
            // from this instance.
            var clone = Clone<DistributionType>();
            clone.Type = Type;
            clone.Text = Text;
            return clone;
        }
    }
}
