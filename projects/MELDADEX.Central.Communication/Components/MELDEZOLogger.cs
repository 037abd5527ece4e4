/*
 * Shared logger: the first read of Instance creates one MELDEZOLogger, and every later read returns
 * that same object.
 */
using MELDADEX.Communication.Flash.Logger;

namespace MELDADEX.Central.Communication.Components;

public class MELDEZOLogger : MELDADEXFlashLogger
{
    private static MELDEZOLogger instance;

    public static MELDEZOLogger Instance
    {
        get
        {
            if (instance == null)
            {
                instance = new MELDEZOLogger();
            }

            return instance;
        }
    }
}
