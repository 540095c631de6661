// Stand-in for Plugin.Media.Abstractions' MediaFile: the stored picture file.
using System.IO;

namespace Plugin.Media.Abstractions
{
    public class MediaFile
    {
        public MediaFile(string path) { Path = path; }

        public string Path { get; }

        public Stream GetStream() => File.OpenRead(Path);

        /// <summary>The stored picture is kept as it is, so it is read unrotated.</summary>
        public Stream GetStreamWithImageRotatedForExternalStorage() => GetStream();
    }
}
