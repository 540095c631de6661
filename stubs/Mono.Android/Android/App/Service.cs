// Stand-in for Mono.Android's Android.App.Service: an application component that is a context.
namespace Android.App
{
    public abstract class Service : Android.Content.Context
    {
    }
}
