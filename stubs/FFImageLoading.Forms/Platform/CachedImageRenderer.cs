// Stand-in for FFImageLoading.Forms.Platform's CachedImageRenderer: nothing draws here, so Init
// registers nothing.
namespace FFImageLoading.Forms.Platform
{
    public class CachedImageRenderer
    {
        public static void Init(bool? enableFastRenderer) { }
    }
}
