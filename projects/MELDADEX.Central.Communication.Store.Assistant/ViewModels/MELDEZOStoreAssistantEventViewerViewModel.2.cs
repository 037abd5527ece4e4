/*
 * Event viewer view model for the store assistant that differs from its base only by reporting
 * itself as a client app.
 */
using MELDADEX.Central.Communication.Assistant.ViewModels;

namespace MELDADEX.Central.Communication.Store.Assistant.ViewModels
{
    public class MELDEZOStoreAssistantEventViewerViewModel : MELDEZOAssistantEventViewerViewModel
    {
        public MELDEZOStoreAssistantEventViewerViewModel()
        {

        }

        public override bool IsClientApp => true;
    }
}
