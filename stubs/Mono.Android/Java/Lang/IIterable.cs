// Stand-in for Mono.Android's Java.Lang.IIterable: what a Java collection hands out to walk it.
namespace Java.Lang
{
    public interface IIterable
    {
        Java.Util.IIterator Iterator();
    }
}
