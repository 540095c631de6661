using System;
using Xamarin.Forms;

namespace BrataTec
{
    /// <summary>
    /// A layout whose Touched event is raised by the platform when a finger taps it.
    /// </summary>
    public class TouchLayout : AbsoluteLayout
    {
        public event EventHandler Touched;
    }
}
