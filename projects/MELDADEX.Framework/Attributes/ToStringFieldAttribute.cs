using System;

namespace MELDADEX.Framework.Attributes
{
    /// <summary>
    /// With this attribute you can mark a model property and then define a 
    /// specific manner in which it should display when an instance of the 
    /// model is called.  Example: ip.ToString(Prop) will call the properties 
    /// value and then pass its value into a generic ToString();
    /// </summary>
    public class ToStringFieldAttribute : Attribute
    {/// <summary>
     /// Display Name property.
     /// </summary>
        /// <value>
        /// The name of the display.
        /// </value>
        public string DisplayName { get; set; }

    }
}
