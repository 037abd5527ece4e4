/*
 * Tells a head-office installation from a store; Central is 0 and Store is 1.
 */
namespace MELDADEX.Central.Communication.Components;

public enum MELDEZOCentralType
{
    Central,
    Store
}
