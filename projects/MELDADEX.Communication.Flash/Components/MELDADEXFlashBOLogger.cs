/*
 * Supplies one lazily created MELDADEXFlashBOLogger through the static Instance property: the
 * first read builds it and later reads return that same object.
 */
using MELDADEX.Communication.Flash.Logger;

namespace MELDADEX.Communication.Flash.Components
{
    public class MELDADEXFlashBOLogger : MELDADEXFlashLogger
    {
        static MELDADEXFlashBOLogger instance;
        public static MELDADEXFlashBOLogger Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new MELDADEXFlashBOLogger();
                }

                return instance;
            }
        }

    }
}
