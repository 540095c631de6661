// Stand-in for Plugin.Media.Abstractions' options of the gallery and the camera.
namespace Plugin.Media.Abstractions
{
    public enum CameraDevice { Rear, Front }

    public class PickMediaOptions
    {
        public int? MaxWidthHeight { get; set; }
        public bool SaveMetaData { get; set; }
    }

    public class StoreCameraMediaOptions
    {
        public int? MaxWidthHeight { get; set; }
        public string Directory { get; set; }
        public string Name { get; set; }
        public CameraDevice DefaultCamera { get; set; }
        public bool SaveMetaData { get; set; }
    }
}
