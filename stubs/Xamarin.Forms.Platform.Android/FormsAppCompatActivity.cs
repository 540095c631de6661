// Stand-in for Xamarin.Forms.Platform.Android's FormsAppCompatActivity: the activity that loads
// a Forms application and shows its pages.
namespace Xamarin.Forms.Platform.Android
{
    public class FormsAppCompatActivity : global::Android.App.Activity
    {
        public static int TabLayoutResource { get; set; }
        public static int ToolbarResource { get; set; }

        protected void LoadApplication(Application application) => Platform.Load(this, application);
    }
}
