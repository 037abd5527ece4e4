/*
 * Provides one lazily created, shared MELDEZOStoreLicense; both store gateways initialize and read
 * this same instance through Instance.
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
                if (instance == null)
                {
                    instance = new MELDEZOStoreLicense();
                }

                return instance;
            }
        }
    }
}
