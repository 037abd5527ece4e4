/*
 * Row model for the Store table, keyed by ID, with a name and an inactive flag.
 */
namespace MELDADEX.Central.Data.Models
{
    using MELDADEX.Framework.Structural.Models;

    public class StoreModel : MELDADEXDataModelBase
    {
        public int ID { get; set; }

        public string Name { get; set; }

        public bool Inactive { get; set; }

        public override object Key => this.ID;
    }
}
