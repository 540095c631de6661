using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BrataTec
{
    /// <summary>
    /// {local:ImageResource BrataTec.Images.name.png}: an image embedded in this assembly.
    /// </summary>
    [ContentProperty(nameof(Source))]
    public class ImageResourceExtension : IMarkupExtension
    {
        public string Source { get; set; }

        public object ProvideValue(IServiceProvider serviceProvider)
        {
            return ImageSource.FromResource(Source, typeof(ImageResourceExtension).Assembly);
        }
    }
}
