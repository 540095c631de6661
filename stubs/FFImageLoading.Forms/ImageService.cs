// Stand-in for FFImageLoading's ImageService: loads image files for downsampling and encoding.
using FFImageLoading.Work;

namespace FFImageLoading
{
    public interface IImageService
    {
        TaskParameter LoadFile(string filepath);
    }

    public class ImageService : IImageService
    {
        public static IImageService Instance { get; } = new ImageService();

        public TaskParameter LoadFile(string filepath) => new TaskParameter(filepath);
    }
}
