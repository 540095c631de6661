// Stand-in for FFImageLoading.Forms' CachedImage: a Xamarin.Forms Image with the properties the
// app's XAML sets, raising Finish once a new Source has been taken (there is no screen to draw on).
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using FFImageLoading.Work;
using Xamarin.Forms;

namespace FFImageLoading.Forms
{
    public class CachedImage : Image
    {
        public event EventHandler<CachedImageEvents.FinishEventArgs> Finish;

        public double DownsampleWidth { get; set; }

        public ImageSource LoadingPlaceholder { get; set; }

        public int LoadingPriority { get; set; }

        public List<ITransformation> Transformations { get; } = new List<ITransformation>();

        protected override void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);
            if (propertyName == SourceProperty.PropertyName && Source != null)
                Finish?.Invoke(this, new CachedImageEvents.FinishEventArgs());
        }
    }

    public static class CachedImageEvents
    {
        public class FinishEventArgs : EventArgs
        {
        }
    }
}
