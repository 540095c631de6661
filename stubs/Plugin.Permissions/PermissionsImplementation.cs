// Stand-in for Plugin.Permissions (James Montemagno's Permissions plugin): the activity hands it
// the answers to permission requests. Nothing in the app asks through the plugin, so no request
// waits for an answer and the answers are only taken.
using Android.Content.PM;

namespace Plugin.Permissions
{
    public class PermissionsImplementation
    {
        public static PermissionsImplementation Current { get; } = new PermissionsImplementation();

        public void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults)
        {
        }
    }
}
