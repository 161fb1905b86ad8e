/*
 * Describes one comparison on a field: an id, an operator name and one or two values, with helpers
 * to read the operator and to copy, hash and print the query.
 */
using System;
using System.Runtime.Serialization;

namespace Configuration
{
    [DataContract]
    public class FieldQuery
    {
        [DataMember]
        public string Id { get; set; }

        [DataMember]
        public object Value1 { get; set; }

        [DataMember]
        public string Operator { get; set; }

        [DataMember]
        public object Value2 { get; set; }

        public OperatorType GetOperatorType()
        {
            // Missing or unrecognised operator names fall back to Equal.
            if (!Enum.TryParse<OperatorType>(this.Operator, out var type))
            {
                return OperatorType.Equal;
            }
            else
            {
                return type;
            }
        }

        public FieldQuery Clone()
        {
            // Value1 and Value2 are object references and are copied as they are.
            return new FieldQuery
            {
                Id = this.Id,
                Value1 = this.Value1,
                Operator = this.Operator,
                Value2 = this.Value2
            };
        }

        public override int GetHashCode()
        {
            // Hashes the parsed operator rather than the raw string, so a missing operator hashes
            // like Equal. Value2 joins the XOR only when it is set.
            int hash = Id.GetHashCode() ^ Value1.GetHashCode() ^ GetOperatorType().GetHashCode();

            if (Value2 != null)
            {
                hash ^= Value2.GetHashCode();
            }

            return hash;
        }

        public override string ToString()
        {
            return $"Id: {Id}, Value1: {Value1}, Operator: {Operator}, Value2: {Value2}";
        }
    }
}
