using System;

namespace BrataTec
{
    /// <summary>
    /// The service provider handed to ImageResourceExtension from code; the extension asks it for
    /// nothing.
    /// </summary>
    public class ServiceProvider : IServiceProvider
    {
        public object GetService(Type serviceType)
        {
            return null;
        }
    }
}
