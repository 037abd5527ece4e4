/*
 * Contract a wizard page implements: title and description text, plus checks and actions for
 * moving next, moving back and validating.
 */
using System.ComponentModel;
using MELDADEX.Framework.UI.MVVM;

namespace MELDADEX.Central.Communication.Assistant.Base
{
  public interface IRMHCWizardContentViewModel : IViewModel, INotifyPropertyChanged
  {
    string Title { get; }

    string Description { get; }

    bool CanMoveNext();

    bool CanMoveBack();

    bool MoveNext();

    bool MoveBack();

    bool Validate();
  }
}
