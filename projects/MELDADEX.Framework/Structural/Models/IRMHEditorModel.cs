/*
 * Declares a cloneable editor model with a key, a change flag and a state, which copies from
 * another model and reports or clears its errors.
 */
using System;
using MELDADEX.Framework.Enums;

namespace MELDADEX.Framework.Structural.Models
{
    public interface IRMHEditorModel : IRMHComponent, ICloneable
    {
        bool HasChanged { get; set; }
        MELDADEXDataModelState ModelState { get; set; }
        object Key { get; set; }
        void CloneFrom(IRMHEditorModel source);
        bool HasError();
        void ClearErrorStatus();
    }
}
