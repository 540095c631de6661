// Stand-in for FFImageLoading.Transformations' RoundedTransformation: the corner radius the XAML
// sets on a CachedImage.
using FFImageLoading.Work;

namespace FFImageLoading.Transformations
{
    public class RoundedTransformation : ITransformation
    {
        public double Radius { get; set; }
    }
}
