/*
 * Base init argument; the logger it carries is what initialized components expose as Logger.
 */
using MELDADEX.Framework.Logger;

namespace MELDADEX.Framework.Arguments
{
    public class MELDADEXInitArgument : MELDADEXArgument
    {
        public IRMHLogger Logger { get; set; }
    }
}
