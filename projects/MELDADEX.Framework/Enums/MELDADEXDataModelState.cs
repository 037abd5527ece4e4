/*
 * Kind of change recorded on a data model; None is the default value.
 */
namespace MELDADEX.Framework.Enums
{
    public enum MELDADEXDataModelState
    {
        None,
        Inserted,
        Updated,
        Deleted
    }
}
