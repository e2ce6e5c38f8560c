// Stand-in for Windows.ApplicationModel.Store.CurrentApp: the store knows the app by the product id
// in its manifest (WMAppManifest.xml, read where the app reads it).
using System;
using System.Xml.Linq;

namespace Windows.ApplicationModel.Store
{
    public static class CurrentApp
    {
        public static Guid AppId
        {
            get
            {
                XDocument manifest = XDocument.Load("WMAppManifest.xml");
                return new Guid(manifest.Root.Element("App").Attribute("ProductID").Value);
            }
        }
    }
}
