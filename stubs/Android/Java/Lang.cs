// Stand-in for the Java runtime types of Xamarin.Android (Java.Lang, Java.IO, Java.Util), which
// exist only on a phone. Called members only.
using System;

namespace Java.Lang
{
    public class Object
    {
    }

    public interface ICharSequence
    {
    }

    public sealed class String : Object, ICharSequence
    {
        readonly string value;

        public String(string value)
        {
            this.value = value;
        }

        public override string ToString() => value;
    }

    public class Exception : System.Exception
    {
        public Exception(string message = null) : base(message)
        {
        }
    }

    public sealed class Runtime : Object
    {
        public static Runtime GetRuntime() => new Runtime();

        /// <summary>The phone has no su and no shell for the app, as an unrooted phone.</summary>
        public Object Exec(string command) => throw new Java.IO.IOException("Cannot run program \"" + command + "\": error=2, No such file or directory");
    }
}

namespace Java.IO
{
    public class IOException : Java.Lang.Exception
    {
        public IOException(string message) : base(message)
        {
        }
    }

    public sealed class File : Java.Lang.Object
    {
        readonly string path;

        public File(string path)
        {
            this.path = path;
        }

        public bool Exists() => System.IO.File.Exists(path);
    }
}

namespace Java.Util
{
    public sealed class Locale : Java.Lang.Object
    {
        readonly System.Globalization.CultureInfo culture;

        public Locale(System.Globalization.CultureInfo culture)
        {
            this.culture = culture;
        }

        public override string ToString() => culture.Name.Replace('-', '_');
    }
}

namespace Java.Util.Concurrent
{
    public interface IExecutor
    {
        void Execute(Action command);
    }
}
