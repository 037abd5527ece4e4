/*
 * Abstract base for data models: it carries change and state flags as settable properties and
 * leaves each subclass to supply its own Key.
 */
using MELDADEX.Framework.Enums;
using MELDADEX.Framework.Structural.Data;

namespace MELDADEX.Framework.Structural.Models
{
    public abstract class MELDADEXDataModelBase : IRMHDataModel
    {
        #region Properties

        public bool HasChanged { get; set; }

        public MELDADEXDataModelState ModelState { get; set; }

        public abstract object Key { get; }

        #endregion Properties
    }
}
