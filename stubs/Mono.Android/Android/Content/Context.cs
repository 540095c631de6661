// Stand-in for Mono.Android's Android.Content.Context: what the Droid code asks of a context.
namespace Android.Content
{
    public abstract class Context : Java.Lang.Object
    {
        public virtual Android.Content.Res.Resources Resources => Android.Content.Res.Resources.System;

        public string GetString(int resId) => Resources.GetString(resId);
    }
}
