/*
 * Base for serialized component settings: only attributed members go to JSON, and an empty
 * ComponentID is left out of the output.
 */
using Newtonsoft.Json;
using MELDADEX.Framework.Structural.BaseClasses;
using System;

namespace MELDADEX.Framework.Structural.Models
{
    [JsonObject(MemberSerialization.OptIn)]
    public class MELDADEXComponentConfig : MELDADEXPocoComponent
    {
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        public Guid ComponentID { get; set; }
    }
}
