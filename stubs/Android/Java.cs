// Stand-in for the Java runtime types of Xamarin.Android (Java.Lang, Java.IO, Java.Interop) as the Droid files use them.
using System;

namespace Java.Lang
{
    public interface ICharSequence
    {
    }

    // Base of every Java-side object; also wraps the primitive values that Android keeps as objects (tags).
    public class Object : IDisposable
    {
        private object _value;

        /// <summary>
        /// Does nothing here, whereas Xamarin's Java.Lang.Object.Dispose releases its reference to
        /// the Java peer.
        /// </summary>
        public void Dispose() { }

        public override string ToString() => _value != null ? _value.ToString() : base.ToString();

        public static implicit operator Object(int value) => new Object { _value = value };
        public static implicit operator Object(string value) => value == null ? null : new Object { _value = value };
        public static explicit operator int(Object value) => (int)value._value;
        public static explicit operator string(Object value) => value == null ? null : (string)value._value;
    }

    public class Exception : System.Exception
    {
        public Exception() { }
        public Exception(string message) : base(message) { }
    }

    public class IllegalStateException : Exception
    {
        public IllegalStateException(string message) : base(message) { }
    }
}

namespace Java.IO
{
    public class IOException : Java.Lang.Exception
    {
        public IOException(string message) : base(message) { }
    }

    public class File : Java.Lang.Object
    {
        public File(string pathname)
        {
            AbsolutePath = System.IO.Path.GetFullPath(pathname);
        }

        public string AbsolutePath { get; }

        public bool Exists() => System.IO.File.Exists(AbsolutePath) || System.IO.Directory.Exists(AbsolutePath);

        /// <summary>
        /// Only checks that the path exists, whereas java.io.File.canRead is also false when the
        /// process may not read it.
        /// </summary>
        public bool CanRead() => Exists();

        public override string ToString() => AbsolutePath;
    }
}

namespace Java.Interop
{
    [AttributeUsage(AttributeTargets.Method)]
    public class ExportAttribute : Attribute
    {
    }
}
