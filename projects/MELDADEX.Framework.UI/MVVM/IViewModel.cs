/*
 * A view model bound to one view through SetView, with a settable region context.
 */
using System.ComponentModel;

namespace MELDADEX.Framework.UI.MVVM
{
    public interface IViewModel : INotifyPropertyChanged
    {
        IView View { get; }
        object RegionContext { get; set; }

        void SetView(IView view);
    }
}
