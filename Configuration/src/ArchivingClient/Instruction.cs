/*
 * Holds a URI and a path read from XML whose root element is "configuration", and prints both on
 * one line.
 */
using System;
using System.Xml.Serialization;

namespace Configuration.ArchivingClient {
    [XmlRoot("configuration")]
    public class Instruction {
        public String Uri { get; set; }

        public String Path { get; set; }

        public override string ToString() {
            return $"Uri: {Uri}, Path: {Path}";
        }
    }
}
