// Stand-in for Mono.Android's Android.Content.Res.Resources: one phone screen, and string values
// read from the app's Resources/values/strings.xml through the ids of its Resource class.
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace Android.Content.Res
{
    public class Resources : Java.Lang.Object
    {
        public static Resources System { get; } = new Resources();

        public Android.Util.DisplayMetrics DisplayMetrics { get; } = new Android.Util.DisplayMetrics();

        public string GetString(int id)
        {
            // Unlike Android, the id's name is found by reflection on Resource.String and looked
            // up in strings.xml.
            var name = AppDomain.CurrentDomain.GetAssemblies()
                .SelectMany(a => { try { return a.GetTypes(); } catch { return new Type[0]; } })
                .Where(t => t.Name == "String" && t.DeclaringType?.Name == "Resource")
                .SelectMany(t => t.GetFields())
                .FirstOrDefault(f => f.IsLiteral && f.GetRawConstantValue() is int v && v == id)?.Name;
            var file = Path.Combine(AppContext.BaseDirectory, "Resources", "values", "strings.xml");
            var value = name == null || !File.Exists(file) ? null
                : XDocument.Load(file).Root.Elements("string").FirstOrDefault(e => (string)e.Attribute("name") == name)?.Value;
            return value ?? throw new NotFoundException($"String resource ID #0x{id:x}");
        }

        public class NotFoundException : Exception
        {
            public NotFoundException(string message) : base(message) { }
        }
    }
}

namespace Android.Util
{
    /// <summary>A 1080 x 1920 phone at density 3.</summary>
    public class DisplayMetrics : Java.Lang.Object
    {
        /// <summary>
        /// Fixed here; Android reports the device's screen.
        /// </summary>
        public int WidthPixels { get; } = 1080;
        public int HeightPixels { get; } = 1920;
        public float Density { get; } = 3f;
    }
}
