namespace MELDADEX.Communication.Flash.Models.Utilities
{
    using MELDADEX.Communication.Flash.Models.DTOPackages;
    using System.Linq;

    /// <summary>
    /// Represents http response from http Gateway
    /// </summary>
    public class MELDADEXHttpResponse : MELDADEXFlashDTOPackageBase
    {

        /// <summary>
        /// The result json data. <br/>.
        /// </summary>
        public string Result { get; set; }

        /// <summary>
        /// Http status code.
        /// </summary>
        public int HttpStatusCode { get; set; }

    }
}
