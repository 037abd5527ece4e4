/*
 * Row model for the Configuration table, keyed by its ID, which the base class reads through Key.
 */
namespace MELDADEX.Central.Data.Models
{
    using MELDADEX.Framework.Structural.Models;

    public class ConfigurationModel : MELDADEXDataModelBase
    {
        public int ID { get; set; }

        public int StoreID { get; set; }

        public override object Key
        {
            get
            {
                return this.ID;
            }
        }
    }
}
