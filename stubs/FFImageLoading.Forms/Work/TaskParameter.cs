// Stand-in for FFImageLoading.Work's TaskParameter: a load of one file, downsampled and encoded by
// SkiaSharp.
using System.IO;
using System.Threading.Tasks;
using SkiaSharp;

namespace FFImageLoading.Work
{
    public class TaskParameter
    {
        readonly string path;
        int downSampleWidth;

        public TaskParameter(string path) { this.path = path; }

        /// <summary>Narrows the image to this width, keeping its aspect ratio; a narrower image is kept.</summary>
        public TaskParameter DownSample(int width)
        {
            downSampleWidth = width;
            return this;
        }

        public Task<Stream> AsJPGStreamAsync(int quality) => Task.Run<Stream>(() =>
        {
            using (var bitmap = SKBitmap.Decode(path) ?? throw new InvalidDataException("Cannot decode the image " + path))
            {
                var image = bitmap;
                if (downSampleWidth > 0 && bitmap.Width > downSampleWidth)
                    image = bitmap.Resize(new SKImageInfo(downSampleWidth, (int)System.Math.Round((double)bitmap.Height * downSampleWidth / bitmap.Width)), SKSamplingOptions.Default);
                using (var data = image.Encode(SKEncodedImageFormat.Jpeg, quality))
                {
                    if (image != bitmap)
                        image.Dispose();
                    return new MemoryStream(data.ToArray());
                }
            }
        });
    }
}
