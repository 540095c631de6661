// Stand-in for Mono.Android's Java.Lang.Object and Java.Lang.String: the root of every Java-bound
// type, with the conversions from .NET values that the Droid code relies on.
namespace Java.Lang
{
    public class Object : System.IDisposable
    {
        public void Dispose() => Dispose(true);

        protected virtual void Dispose(bool disposing)
        {
        }

        public static implicit operator Object(string value) => value == null ? null : new String(value);
        public static implicit operator Object(int value) => new Boxed(value);
    }

    /// <summary>A .NET value seen from Java: ToString gives the value's text.</summary>
    public class Boxed : Object
    {
        public object Value { get; }
        public Boxed(object value) { Value = value; }
        public override string ToString() => Value is bool b ? (b ? "true" : "false") : System.Convert.ToString(Value, System.Globalization.CultureInfo.InvariantCulture);
    }

    public sealed class String : Object
    {
        readonly string value;
        public String(string value) { this.value = value ?? ""; }
        public override string ToString() => value;
        public override bool Equals(object obj) => obj is String s ? s.value == value : obj is string t && t == value;
        public override int GetHashCode() => value.GetHashCode();
        public static implicit operator string(String s) => s?.value;
    }
}
