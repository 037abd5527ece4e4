/*
 * Exposes an overridable, read-only Description that stays null in this class.
 */
namespace MELDADEX.Communication.Core.Models
{
    public class BusinessCommandParameter
    {
        public virtual string Description
        {
            get;
        }
    }
}
