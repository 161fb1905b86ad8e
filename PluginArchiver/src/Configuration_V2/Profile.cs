/*
 * Abstract base for archive profiles, serialized through both DataContract and XmlSerializer, with
 * Enabled kept out of XML. Initialize fills property value templates from arguments. Clone copies
 * a profile with its own property objects, so a template can be filled without changing the
 * original.
 */
using System;
using System.CodeDom;
using System.Linq;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using Archive.Data;
using Configuration;
using Tools.Utilities.Util;

namespace PluginArchiver.Configuration_V2
{
  [DataContract]
  [XmlType("BaseProfile")]
  public abstract class Profile
  {
    [DataMember]
    public string Id { get; set; }
    [DataMember]
    public string ClientId { get; set; }
    [DataMember]
    public string CreatedBy { get; set; }
    [DataMember]
    public DateTime? CreatedDate { get; set; }
    [DataMember]
    public string Caption { get; set; }
    [DataMember]
    [XmlIgnore]
    public bool? Enabled { get; set; }
    public bool ShouldSerializeEnabled() => Enabled != null;
    [DataMember]
    public string Archive { get; set; }
    [DataMember]
    public string HotFolder { get; set; }
    [DataMember]
    public string DescriptionPropertyId { get; set; }
    [DataMember]
    public System.Collections.Generic.List<Property> Properties { get; set; }

    /// <summary>
    /// Rewrites each property's ValueString in place, using it as a format string over the cleaned
    /// arguments, and returns those arguments; a second call formats text that is already
    /// formatted, so fill a Clone to keep the templates.
    /// </summary>
    public virtual object[] Initialize(params object[] args) {
      // A null argument becomes nullSlash before cleaning, so every placeholder receives a string.
      args = args.Select(a => PathUtil.ReplaceIllegalCharacters(a?.ToString() ?? global::Archive.Data.Util.nullSlash)).ToArray();
      // With args ("a", "b"), a ValueString of "{0}/{1}" becomes the two cleaned values joined by
      // a slash; a placeholder index at or past args.Length makes string.Format throw
      // FormatException.
      Properties?.ForEach(p => p.ValueString = string.Format(p.ValueString, args));
      return args;
    }
    /// <summary>
    /// A copy whose Properties list and properties are its own, so changing the copy leaves this
    /// profile as it is.
    /// </summary>
    public T Clone<T>() where T : Profile, new() {
      return new T { Id = Id, ClientId = ClientId, CreatedBy = CreatedBy, CreatedDate = CreatedDate, Caption = Caption, Enabled = Enabled, Archive = Archive,
        HotFolder = HotFolder, DescriptionPropertyId = DescriptionPropertyId, Properties = Properties?.Select(p => p.Clone()).ToList() };
    }
    public override string ToString() {
      return $"{nameof(Profile)} {{ Id = {Id}, ClientId = {ClientId}, CreatedBy = {CreatedBy}, CreatedDate = {CreatedDate}, Caption = {Caption}, Enabled = {Enabled}, " +
        $"{nameof(Profile)} = {this.Archive}, HotFolder = {this.HotFolder}, " +
        $"{nameof(this.DescriptionPropertyId)} = {this.DescriptionPropertyId} }}";
    }
  }
}
