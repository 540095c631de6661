// Stand-in for Mono.Android's Java.Util.HashMap and IIterator: a map of Java objects, and the
// iterator over a Java collection.
using System.Collections.Generic;

namespace Java.Util
{
    public class HashMap : Java.Lang.Object
    {
        readonly Dictionary<Java.Lang.Object, Java.Lang.Object> map = new Dictionary<Java.Lang.Object, Java.Lang.Object>();

        public Java.Lang.Object Put(Java.Lang.Object key, Java.Lang.Object value)
        {
            map.TryGetValue(key, out var old);
            map[key] = value;
            return old;
        }

        public Java.Lang.Object Get(Java.Lang.Object key) => map.TryGetValue(key, out var v) ? v : null;

        public ICollection<Java.Lang.Object> KeySet() => map.Keys;
    }

    public interface IIterator
    {
        bool HasNext { get; }
        Java.Lang.Object Next();
    }
}
