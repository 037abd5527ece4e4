/*
 * Supplies one lazily created MELDEZOStoreLicense, derived from MELDEZOLicense, shared by all callers
 * through the static Instance property.
 */
using MELDADEX.Central.Communication.Components;

namespace MELDADEX.Central.Communication.Store.Components
{
    public class MELDEZOStoreLicense : MELDEZOLicense
    {
        private static MELDEZOStoreLicense instance;
        public static MELDEZOStoreLicense Instance
        {
            get
            {
                // The first read creates the object, and every later read returns that same
                // instance.
                if (instance == null)
                {
                    instance = new MELDEZOStoreLicense();
                }

                return instance;
            }
        }
    }
}
