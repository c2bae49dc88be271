// Stand-in for the AndroidX bindings (Activity Result API, AppCompat, Core's permissions and
// FileProvider), Plugin.CurrentActivity, and the namespaces of CommunityToolkit.Maui that the
// app names. Called members only.
using Device = Android.Device;
using Android.App;
using Android.Content;
using Android.Content.PM;
using AndroidX.Activity.Result;

namespace AndroidX.Activity.Result
{
    public interface IActivityResultCallback
    {
        void OnActivityResult(Java.Lang.Object result);
    }

    public class ActivityResult(int resultCode, Intent? data) : Java.Lang.Object
    {
        public int ResultCode { get; } = resultCode;
        public Intent? Data { get; } = data;
    }

    public class ActivityResultLauncher(Android.App.Activity activity, int requestCode) : Java.Lang.Object
    {
        public void Launch(Intent input) => activity.StartActivityForResult(input, requestCode);
    }
}

namespace AndroidX.Activity.Result.Contract
{
    public static class ActivityResultContracts
    {
        public class StartActivityForResult : Java.Lang.Object { }
    }
}

namespace AndroidX.AppCompat.App
{
    public class AppCompatActivity : Android.App.Activity
    {
        readonly List<(int RequestCode, IActivityResultCallback Callback)> registered = [];

        public ActivityResultLauncher RegisterForActivityResult(Java.Lang.Object contract, IActivityResultCallback callback)
        {
            int requestCode = 0x10000 + registered.Count;
            registered.Add((requestCode, callback));
            return new(this, requestCode);
        }

        // The registry hands a launcher's result to its callback.
        protected override void OnActivityResult(int requestCode, Result resultCode, Intent? data)
        {
            foreach (var (code, callback) in registered)
                if (code == requestCode)
                    callback.OnActivityResult(new ActivityResult((int)resultCode, data));
        }
    }
}

namespace AndroidX.Core.App
{
    public static class ActivityCompat
    {
        public static void RequestPermissions(Android.App.Activity activity, string[] permissions, int requestCode) =>
            Device.RequestPermissions(activity, permissions, requestCode);
    }
}

namespace AndroidX.Core.Content
{
    public static class ContextCompat
    {
        public static Permission CheckSelfPermission(Context context, string permission) =>
            Device.Granted.Contains(permission) ? Permission.Granted : Permission.Denied;
    }

    public static class FileProvider
    {
        // Maps a file under one of the roots of the provider's paths file to its content:// address.
        public static Android.Net.Uri GetUriForFile(Context context, string authority, Java.IO.File file)
        {
            var provider = Device.Manifest.Descendants("provider").SingleOrDefault(p => (string?)p.Attribute(Device.A + "authorities") == authority)
                ?? throw new ArgumentException("Couldn't find meta-data for provider with authority " + authority);
            string paths = ((string)provider.Element("meta-data")!.Attribute(Device.A + "resource")!).Replace("@xml/", "");
            foreach (var root in Device.AppFile(Path.Combine("Resources", "xml", paths + ".xml")).Elements())
            {
                string? folder = root.Name.LocalName switch
                {
                    "external-cache-path" => context.GetExternalCacheDirs()[0].AbsolutePath,
                    "external-files-path" => context.GetExternalFilesDir(null).AbsolutePath,
                    _ => null,
                };
                if (folder == null)
                    continue;
                string relative = Path.GetRelativePath(Path.Combine(folder, (string)root.Attribute("path")!), file.AbsolutePath);
                if (!relative.StartsWith(".."))
                    return Android.Net.Uri.Parse($"content://{authority}/{root.Attribute("name")!.Value}/{relative}");
            }
            throw new ArgumentException("Failed to find configured root that contains " + file.AbsolutePath);
        }
    }
}

namespace AndroidX.Browser.CustomTabs
{
    // The app names this namespace but uses none of its types.
    internal static class Placeholder { }
}

namespace Plugin.CurrentActivity
{
    public class CrossCurrentActivity
    {
        public static CrossCurrentActivity Current { get; } = new();

        public Android.App.Activity? Activity { get; set; }

        public void Init(Android.App.Activity activity, Android.OS.Bundle? bundle) => Activity = activity;
    }
}

namespace CommunityToolkit.Maui
{
    // The app names this namespace and the two below but uses none of their types.
    internal static class Placeholder { }
}

namespace CommunityToolkit.Maui.Core
{
    internal static class Placeholder { }
}

namespace CommunityToolkit.Maui.Views
{
    internal static class Placeholder { }
}

namespace _Microsoft.Android.Resource.Designer
{
    // The resource designer class that the Android build generates; the app's Resource derives from it.
    public class ResourceConstant { }
}
