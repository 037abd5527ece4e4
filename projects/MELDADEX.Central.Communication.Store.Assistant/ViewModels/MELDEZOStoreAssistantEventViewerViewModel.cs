/*
 * Store-side event viewer that reuses the shared event viewer unchanged, except that IsClientApp
 * reports true.
 */
using MELDADEX.Central.Communication.Assistant.ViewModels.Event_Viewer;

namespace MELDADEX.Central.Communication.Store.Assistant.ViewModels
{
    public class MELDEZOStoreAssistantEventViewerViewModel : MELDEZOAssistantEventViewerViewModel
    {
        public MELDEZOStoreAssistantEventViewerViewModel() : base()
        {
        }

        public override bool IsClientApp => true;
    }
}
