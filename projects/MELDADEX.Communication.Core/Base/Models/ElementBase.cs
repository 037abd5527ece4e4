/*
 * Gives every rule-model element a shared IsMandatory flag and a Clone that hands off to the
 * subclass's OnClone, both for single elements and for List-based collections of them.
 */
using System.ComponentModel;
using System.Xml.Serialization;

namespace MELDADEX.Communication.Base.Models
{
    public abstract class ElementBase : System.ICloneable
    {
        [XmlAttribute]
        [DefaultValue(false)]
        public bool IsMandatory { get; set; } = false;

        /// <summary>
        /// Each subclass builds and returns a fresh instance of its own type here.
        /// </summary>
        protected abstract object OnClone();
        public object Clone()
        {
            return OnClone();
        }
    }

    public abstract class ElementCollectionBase<T> : System.Collections.Generic.List<T>, System.ICloneable where T : ElementBase
    {
        protected abstract object OnClone();

        public ElementCollectionBase() { }
        public ElementCollectionBase(System.Collections.Generic.IEnumerable<T> source) : base(source)
        {
        }

        public object Clone()
        {
            return OnClone();
        }
    }
}
