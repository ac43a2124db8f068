// Stand-in for Mono.Android's Java.Lang, Java.Lang.Reflect, Java.Util, Java.IO and Java.Interop types the app uses.
using System;
using System.Globalization;
using System.Linq;
using Android.Runtime;

namespace Java.Lang
{
    public class Object : IJavaObject, IDisposable
    {
        public Object()
        {
        }

        public Class Class => new Class(GetType());

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
        }
    }

    public interface IRunnable : IJavaObject
    {
        void Run();
    }

    public class Runnable : Object, IRunnable
    {
        private readonly Action action;

        public Runnable(Action action)
        {
            this.action = action;
        }

        public void Run() => action?.Invoke();
    }

    public interface ICharSequence : IJavaObject
    {
    }

    public class Throwable : System.Exception
    {
        public Throwable(string message = null) : base(message)
        {
        }
    }

    public class RuntimeException : Throwable
    {
        public RuntimeException(string message = null) : base(message)
        {
        }
    }

    public class IndexOutOfBoundsException : RuntimeException
    {
        public IndexOutOfBoundsException(string message = null) : base(message)
        {
        }
    }

    public class NoSuchMethodError : Throwable
    {
        public NoSuchMethodError(string message = null) : base(message)
        {
        }
    }

    /// <summary>A Java class: its methods are the C# type's public methods, matched by name without case (null when none).</summary>
    public class Class : Object
    {
        public Class(Type type)
        {
            Type = type;
        }

        public Type Type { get; }

        public Reflect.Method GetMethod(string name, params Class[] parameterTypes)
        {
            // Only the count of parameters is compared, not their types; Java's getMethod compares
            // types and throws NoSuchMethodException instead of returning null.
            var method = Type.GetMethods().FirstOrDefault(m => string.Equals(m.Name, name, StringComparison.OrdinalIgnoreCase)
                                                              && m.GetParameters().Length == parameterTypes.Length);
            return method == null ? null : new Reflect.Method(method);
        }
    }
}

namespace Java.Lang.Reflect
{
    public class Method : Object
    {
        private readonly System.Reflection.MethodInfo method;

        public Method(System.Reflection.MethodInfo method)
        {
            this.method = method;
        }

        /// <summary>
        /// A result that is not a Java.Lang.Object, such as a string or int, comes back null, while
        /// Java returns it boxed.
        /// </summary>
        public Object Invoke(Object receiver, params Object[] args) => method.Invoke(receiver, args) as Object;
    }
}

namespace Java.Util
{
    public class UUID : Lang.Object
    {
        private readonly Guid value;

        private UUID(Guid value)
        {
            this.value = value;
        }

        /// <summary>
        /// Guid.Parse also takes forms Java rejects, such as braces or no hyphens, and throws
        /// FormatException where Java throws IllegalArgumentException.
        /// </summary>
        public static UUID FromString(string name) => new UUID(Guid.Parse(name));

        public override bool Equals(object obj) => obj is UUID other && other.value == value;

        public override int GetHashCode() => value.GetHashCode();

        public override string ToString() => value.ToString("D");
    }

    public class Date : Lang.Object
    {
        public Date(long time)
        {
            Time = time;
        }

        /// <summary>Milliseconds since 1970-01-01 UTC.</summary>
        public long Time { get; set; }
    }

    /// <summary>The default locale is the current culture (en-US when it is the invariant one).</summary>
    public class Locale : Lang.Object
    {
        private readonly CultureInfo culture;

        private Locale(CultureInfo culture)
        {
            this.culture = culture;
        }

        public static Locale Default => new Locale(CultureInfo.CurrentCulture.Equals(CultureInfo.InvariantCulture)
            ? new CultureInfo("en-US") : CultureInfo.CurrentCulture);

        public string Language => culture.TwoLetterISOLanguageName;

        public string ISO3Language => culture.ThreeLetterISOLanguageName;

        public string Country => culture.Name.Contains('-') ? new RegionInfo(culture.Name).TwoLetterISORegionName : "";

        public override string ToString() => culture.Name.Replace('-', '_');
    }
}

namespace Java.IO
{
    public class File : Lang.Object
    {
        public File(string path)
        {
            Path = path;
        }

        public string Path { get; }

        /// <summary>
        /// GetFullPath resolves . and .. segments, which Java's getAbsolutePath keeps.
        /// </summary>
        public string AbsolutePath => System.IO.Path.GetFullPath(Path);

        public File AbsoluteFile => new File(AbsolutePath);

        public override string ToString() => Path;
    }
}

namespace Java.Interop
{
    /// <summary>Exposes a method to Java by name (e.g. an android:onClick handler of a layout).</summary>
    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Constructor)]
    public sealed class ExportAttribute : Attribute
    {
        public ExportAttribute(string name = null)
        {
            Name = name;
        }

        public string Name { get; }
    }
}
