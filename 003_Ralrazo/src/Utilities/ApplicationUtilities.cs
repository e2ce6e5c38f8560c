/*
 * Reads the app version from the Version attribute of the App element in WMAppManifest.xml on the
 * first call and caches it in a static field for every later call.
 */
using System.Xml.Linq;

namespace Ralrazo.Utilities
{
    public class ApplicationUtilities
    {
        private static string version =  null;
        /// <summary>
        /// Parse WMAppManifest.
        /// </summary>
        public static string GetApplicationVersion()
        {
            if (version == null)
            {
                // Set before loading, so a manifest lacking the root, App element or Version
                // attribute leaves "Unknown" cached; if Load throws, the field still holds
                // "Unknown" and later calls return it without retrying.
                version = "Unknown";

                XDocument xDocument = XDocument.Load("WMAppManifest.xml");

                XElement root = xDocument.Root;
                if (root != null)
                {
                    XElement app = root.Element("App");
                    if (app != null)
                    {
                        XAttribute xAttribute = app.Attribute("Version");
                        if (xAttribute != null)
                        {
                            version = xAttribute.Value;
                        }
                    }
                }
            }

            return version;
        }

        public static string GetApplicationVersionString()
        {
            return "Ralrazo: v" + GetApplicationVersion();
        }
    }
}
