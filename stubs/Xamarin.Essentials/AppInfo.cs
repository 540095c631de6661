// Stand-in for Xamarin.Essentials' AppInfo (the real package throws on this platform): the version
// name and code of the app's Properties/AndroidManifest.xml, as Android reads them from the package.
using System;
using System.IO;
using System.Xml.Linq;

namespace Xamarin.Essentials
{
    public static class AppInfo
    {
        public static string VersionString => Manifest("versionName");

        public static string BuildString => Manifest("versionCode");

        static string Manifest(string attribute) =>
            XDocument.Load(Path.Combine(AppContext.BaseDirectory, "Properties", "AndroidManifest.xml"))
                .Root.Attribute(XName.Get(attribute, "http://schemas.android.com/apk/res/android"))?.Value;
    }
}
