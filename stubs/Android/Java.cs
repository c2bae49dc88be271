// Stand-in for the Java bindings of Xamarin.Android (Mono.Android): Java.Lang.Object, Java.IO.File,
// Java.Interop and Android.Runtime, with only the members that the app calls.
namespace Java.Lang
{
    public class Object : IDisposable
    {
        public Object() { }

        public Object(IntPtr handle, Android.Runtime.JniHandleOwnership transfer) { }

        public virtual void Dispose() { }

        // Xamarin turns a managed array into a Java array where a Java object is expected.
        public static implicit operator Object(Object[] value) => new Android.Runtime.JavaArray(value);
    }

    // What a binding throws when the device's Android lacks the Java method that it calls.
    public class NoSuchMethodError(string message) : Exception(message) { }
}

namespace Java.IO
{
    public class File(string path) : Java.Lang.Object
    {
        public string AbsolutePath { get; } = System.IO.Path.GetFullPath(path);

        public static File CreateTempFile(string prefix, string suffix, File? directory)
        {
            string name = System.IO.Path.Combine(directory?.AbsolutePath ?? System.IO.Path.GetTempPath(), prefix + Random.Shared.NextInt64() + suffix);
            System.IO.File.Create(name).Dispose();
            return new File(name);
        }

        public override string ToString() => AbsolutePath;
    }
}

namespace Java.Interop
{
    [AttributeUsage(AttributeTargets.Method)]
    public class ExportAttribute : Attribute { }
}

namespace Android.Runtime
{
    public enum JniHandleOwnership { DoNotTransfer = 0 }

    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue)]
    public class GeneratedEnumAttribute : Attribute { }

    public sealed class JavaArray(Java.Lang.Object[] items) : Java.Lang.Object
    {
        public Java.Lang.Object[] Items { get; } = items;
    }

    public static class Extensions
    {
        public static T JavaCast<T>(this Java.Lang.Object instance) where T : Java.Lang.Object => (T)instance;
    }
}
