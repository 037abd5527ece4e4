/*
 * Lists destinations that serialize as short codes instead of member names: EnumMember values
 * drive the Newtonsoft string converter for JSON, and XmlEnum maps XML.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace MELDADEX.Communication.Core.Models.Enums
{
    [JsonConverter(typeof(StringEnumConverter))]
    public enum DestinationEnum
    {
        [EnumMember(Value = "GC")]
        [XmlEnum("GC")]
        GlobalCatalog,
        [EnumMember(Value = "0")]
        [XmlEnum("0")]
        Central,
        [EnumMember(Value = "*")]
        [XmlEnum("*")]
        Stores
    }
}
