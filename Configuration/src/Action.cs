/*
 * Serializable description of one action, made of an id, a required flag, a type and a value. It
 * carries string constants for the type names and a Clone that copies all four properties into a
 * new instance.
 */
using System.Runtime.Serialization;

namespace Configuration
{
    [DataContract]
    public class Action
    {
        [DataMember]
        public string Id { get; set; }
        [DataMember]
        public bool Required { get; set; }
        [DataMember]
        public string Type { get; set; }
        [DataMember]
        public string Value { get; set; }

        /// <summary>
        /// Upper-case names available for the Type property.
        /// </summary>
        public const string SetTextString = "TEXT";
        public const string AuthorizeString = "AUTHORIZE";
        public const string LinkDataString = "LINKDATA";
        public const string SetUserString = "SETUSER";
        public const string SetDelayString = "SETDELAY";
        public const string SetDueDateString = "SETDUEDATE";
        public const string SetPriority = "SETPRIORITY";

        public Action Clone()
        {
            return new Action
            {
                Id = Id,
                Required = Required,
                Type = Type,
                Value = Value
            };
        }
    }
}
