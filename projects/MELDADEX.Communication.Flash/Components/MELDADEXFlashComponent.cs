/*
 * Flash components add one step to the initializable-component lifecycle: on dispose they
 * unsubscribe from the event aggregator before the base disposal runs. The non-generic variant
 * fixes the init argument to the plain component argument.
 */
using MELDADEX.Communication.Flash.Arguments;
using MELDADEX.Framework.MVVM;
using MELDADEX.Framework.Structural;

namespace MELDADEX.Communication.Flash.Components
{
    public abstract class MELDADEXFlashComponent<T> : MELDADEXInitializableComponent<T>, IRMHFlashComponent<T>  where T: MELDADEXFlashComponentInitArgument
    {
        protected override void OnDispose()
        {
            EventAggregator.Unsubscribe(this);
            base.OnDispose();
        }
    }
    public abstract class MELDADEXFlashComponent : MELDADEXFlashComponent<MELDADEXFlashComponentInitArgument>
    {
    }
}
