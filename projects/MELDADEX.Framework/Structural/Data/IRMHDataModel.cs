/*
 * Model contract with change tracking through HasChanged and ModelState, plus a read-only key.
 */
using Newtonsoft.Json;
using MELDADEX.Framework.Enums;

namespace MELDADEX.Framework.Structural.Data
{
    public interface IRMHDataModel
    {
        bool HasChanged { get; set; }
        MELDADEXDataModelState ModelState { get; set; }
        object Key { get; }
    }
}
