/*
 * Subclasses the service context with no added state; construction runs only the base
 * parameterless constructor.
 */
namespace MELDADEX.Communication.Flash.Components
{
    using MELDADEX.Communication.Flash.Components.BaseClasses;

    public class MELDADEXFlashHubContext: MELDADEXFlashServiceContext
    {
        public MELDADEXFlashHubContext()
        {
        }
    }
}
