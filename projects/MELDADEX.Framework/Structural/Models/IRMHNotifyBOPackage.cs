/*
 * Declares a component contract whose only member is a total notification count.
 */
namespace MELDADEX.Framework.Structural.Models
{
    public interface IRMHNotifyBOPackage : IRMHComponent
    {

        int TotalNotification { get; set; }
       
    }
}
