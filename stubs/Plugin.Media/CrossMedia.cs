// Stand-in for Plugin.Media's CrossMedia and its Android implementation: gallery and camera give the
// picture named by MEDIA_STUB_PICTURE, copied into the Pictures folder ($HOME/Pictures) as the plugin
// stores it; unset means the user cancels (null).
using System;
using System.IO;
using System.Threading.Tasks;
using Plugin.Media.Abstractions;

namespace Plugin.Media
{
    public static class CrossMedia
    {
        public static MediaImplementation Current { get; } = new MediaImplementation();
    }

    public class MediaImplementation
    {
        public Task<bool> Initialize() => Task.FromResult(true);

        public bool IsPickPhotoSupported => true;

        public bool IsTakePhotoSupported => true;

        public bool IsCameraAvailable => true;

        public Task<MediaFile> PickPhotoAsync(PickMediaOptions options) =>
            Task.FromResult(Store("temp", Path.GetFileName(Environment.GetEnvironmentVariable("MEDIA_STUB_PICTURE") ?? "")));

        public Task<MediaFile> TakePhotoAsync(StoreCameraMediaOptions options) =>
            Task.FromResult(Store(options.Directory, options.Name));

        /// <summary>Copies the picture to Pictures/directory/name, numbering the name when it is taken.</summary>
        static MediaFile Store(string directory, string name)
        {
            var picture = Environment.GetEnvironmentVariable("MEDIA_STUB_PICTURE");
            if (string.IsNullOrEmpty(picture))
                return null;
            var folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyPictures, Environment.SpecialFolderOption.Create), directory);
            Directory.CreateDirectory(folder);
            var path = Path.Combine(folder, name);
            for (int i = 1; File.Exists(path); i++)
                path = Path.Combine(folder, Path.GetFileNameWithoutExtension(name) + "_" + i + Path.GetExtension(name));
            File.Copy(picture, path);
            return new MediaFile(path);
        }
    }
}
