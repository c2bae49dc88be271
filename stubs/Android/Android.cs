// Stand-in for the Android SDK bindings (Mono.Android) that the app calls: activities, intents,
// dialogs, toasts, downloads, settings, bitmaps. What a device would show goes to Device.Show.
using System.Collections.Concurrent;
using System.Security.Cryptography;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using SkiaSharp;

namespace Android
{
    public static class Manifest
    {
        public static class Permission
        {
            public const string Camera = "android.permission.CAMERA";
            public const string CaptureVideoOutput = "android.permission.CAPTURE_VIDEO_OUTPUT";
        }
    }

    public static class Resource
    {
        public static class Drawable
        {
            public const int AlertLightFrame = 0x01080001;
        }
    }
}

namespace Android.App
{
    public enum Result { Canceled = 0, Ok = -1 }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ApplicationAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string? Theme { get; set; }
        public bool MainLauncher { get; set; }
        public ConfigChanges ConfigurationChanges { get; set; }
        public bool Exported { get; set; }
        public LaunchMode LaunchMode { get; set; }
    }

    public class Activity : Context
    {
        public Views.Window Window { get; } = new();

        // Android's part: the host drives the lifecycle through these.
        public void PerformCreate(Bundle? savedInstanceState) => OnCreate(savedInstanceState);

        public void PerformResume() => OnResume();

        internal void PerformActivityResult(int requestCode, Result resultCode, Intent? data) => OnActivityResult(requestCode, resultCode, data);

        protected virtual void OnCreate(Bundle? savedInstanceState) { }

        protected virtual void OnResume() { }

        protected virtual void OnNewIntent(Intent? intent) { }

        protected virtual void OnActivityResult(int requestCode, Result resultCode, Intent? data) { }

        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults) { }

        public void RunOnUiThread(Action action)
        {
            if (Thread.CurrentThread == Looper.MainLooper.Thread)
                action();
            else
                Looper.MainLooper.Post(action);
        }

        /// <summary>
        /// In this stub no activity is launched: the intent is only recorded in Device.Started and
        /// shown, and a result comes back only when Device.Finish is called, while Android starts
        /// the matching activity.
        /// </summary>
        public void StartActivityForResult(Intent intent, int requestCode) => Device.Start(this, intent, requestCode);
    }

    public class AlertDialog(Context context) : Java.Lang.Object
    {
        public Context Context { get; } = context;
        public string? Title { get; private set; }
        public string? Message { get; private set; }
        public Views.View? View { get; private set; }
        public bool IsShowing { get; private set; }

        public void SetTitle(string title) => Title = title;

        public void SetMessage(string message) => Message = message;

        /// <summary>
        /// SetIcon, SetButton and SetCancelable have empty bodies in this stub, so a SetButton
        /// handler never runs, while Android sets the icon, adds a button whose handler runs on
        /// tap, and controls whether back dismisses the dialog.
        /// </summary>
        public void SetIcon(int iconId) { }

        public void SetButton(string text, EventHandler handler) { }

        public void SetCancelable(bool flag) { }

        public void Show()
        {
            IsShowing = true;
            Device.Show($"{GetType().Name}: {(Title == null ? "" : Title + ": ")}{Message ?? View?.GetType().Name}");
        }

        public void Dismiss()
        {
            IsShowing = false;
            Device.Show(GetType().Name + " dismissed");
        }

        public class Builder(Context context)
        {
            Views.View? view;

            public AlertDialog Create() => new(context) { View = view };

            public Builder SetView(Views.View view)
            {
                this.view = view;
                return this;
            }

            public AlertDialog Show()
            {
                var dialog = Create();
                dialog.Show();
                return dialog;
            }
        }
    }

    public class ProgressDialog(Context context) : AlertDialog(context) { }

    public enum DownloadVisibility { Visible = 0, VisibleNotifyCompleted = 1 }

    public class DownloadManager : Java.Lang.Object
    {
        public ConcurrentQueue<Request> Queue { get; } = [];

        /// <summary>
        /// This stub downloads nothing: it queues and shows the request and returns the queue's new
        /// length as the id, where Android starts the download and returns a unique id.
        /// </summary>
        public long Enqueue(Request request)
        {
            Queue.Enqueue(request);
            Device.Show($"Download: {request.Uri} -> {request.Destination}");
            return Queue.Count;
        }

        public class Request(Net.Uri uri) : Java.Lang.Object
        {
            public Net.Uri Uri { get; } = uri;
            public string? MimeType { get; private set; }
            public string? Title { get; private set; }
            public string? Destination { get; private set; }
            public Dictionary<string, string> Headers { get; } = [];

            public void SetMimeType(string? mimeType) => MimeType = mimeType;

            public void AddRequestHeader(string header, string? value) => Headers[header] = value ?? "";

            /// <summary>
            /// SetDescription, AllowScanningByMediaScanner and SetNotificationVisibility do nothing
            /// in this stub, while Android applies them to the download's notification and media
            /// scan.
            /// </summary>
            public void SetDescription(string description) { }

            public void SetTitle(string title) => Title = title;

            public void AllowScanningByMediaScanner() { }

            public void SetNotificationVisibility(DownloadVisibility visibility) { }

            public void SetDestinationInExternalPublicDir(string dirType, string subPath) =>
                Destination = Path.Combine(Device.Dir(Path.Combine("sdcard", dirType)), subPath);
        }
    }
}

namespace Android.Content
{
    [Flags]
    public enum ActivityFlags { GrantReadUriPermission = 1, NewTask = 0x10000000 }

    public class ContentResolver : Java.Lang.Object { }

    public class Context : Java.Lang.Object
    {
        public const string DownloadService = "download";

        public string PackageName => (string)Device.Manifest.Attribute("package")!;
        public ContentResolver ContentResolver { get; } = new();
        public Res.Resources Resources { get; } = new();

        public Java.IO.File GetExternalFilesDir(string? type) => External(Path.Combine("files", type ?? ""));

        public Java.IO.File[] GetExternalCacheDirs() => [External("cache")];

        Java.IO.File External(string path) => new(Device.Dir(Path.Combine("sdcard/Android/data", PackageName, path)));

        /// <summary>
        /// Only the download service is known here, and any other name gives null in this stub,
        /// unlike Android, which returns the matching system service.
        /// </summary>
        public Java.Lang.Object? GetSystemService(string name) => name == DownloadService ? Device.Downloads : null;

        public void StartActivity(Intent intent) => Device.Start((App.Activity)this, intent, -1);
    }

    public class Intent : Java.Lang.Object
    {
        public const string ActionGetContent = "android.intent.action.GET_CONTENT";
        public const string ActionView = "android.intent.action.VIEW";
        public const string ActionChooser = "android.intent.action.CHOOSER";
        public const string CategoryOpenable = "android.intent.category.OPENABLE";
        public const string ExtraAllowMultiple = "android.intent.extra.ALLOW_MULTIPLE";
        public const string ExtraIntent = "android.intent.extra.INTENT";
        public const string ExtraTitle = "android.intent.extra.TITLE";

        public Intent() { }

        public Intent(string? action, Net.Uri? uri = null)
        {
            Action = action;
            Data = uri;
        }

        public string? Action { get; }
        public Net.Uri? Data { get; set; }
        public ClipData? ClipData { get; set; }
        public string? Type { get; private set; }
        public ActivityFlags Flags { get; private set; }
        public List<string> Categories { get; } = [];
        public Dictionary<string, object> Extras { get; } = [];

        public Intent PutExtra(string name, object value)
        {
            Extras[name] = value;
            return this;
        }

        public void AddFlags(ActivityFlags flags) => Flags |= flags;

        public void AddCategory(string category) => Categories.Add(category);

        public void SetType(string type) => Type = type;

        public static Intent CreateChooser(Intent target, string title) =>
            new Intent(ActionChooser).PutExtra(ExtraIntent, target).PutExtra(ExtraTitle, title);

        public override string ToString() => Data == null ? Action ?? "" : $"{Action} {Data}";
    }

    public class ClipData(params Net.Uri[] uris) : Java.Lang.Object
    {
        public int ItemCount => uris.Length;

        public Item GetItemAt(int index) => new(uris[index]);

        public class Item(Net.Uri uri) : Java.Lang.Object
        {
            public Net.Uri Uri { get; } = uri;
        }
    }
}

namespace Android.Content.PM
{
    [Flags]
    public enum ConfigChanges { Orientation = 0x80, ScreenLayout = 0x100, UiMode = 0x200, ScreenSize = 0x400, SmallestScreenSize = 0x800, Density = 0x1000 }

    public enum LaunchMode { Multiple = 0, SingleTop = 1, SingleTask = 2 }

    public enum Permission { Granted = 0, Denied = -1 }
}

namespace Android.Content.Res
{
    public class Resources
    {
        public Util.DisplayMetrics DisplayMetrics { get; } = new();
    }
}

namespace Android.Net
{
    public sealed class Uri(string uriString) : Java.Lang.Object
    {
        public string? Host => System.Uri.TryCreate(uriString, UriKind.Absolute, out var uri) ? uri.Host : null;

        public static Uri Parse(string uriString) => new(uriString);

        public override string ToString() => uriString;
    }
}

namespace Android.OS
{
    public class Bundle : Java.Lang.Object { }

    public enum BuildVersionCodes { Tiramisu = 33, UpsideDownCake = 34 }

    public static class Build
    {
        public static class VERSION
        {
            // Android 14, as the device's DeviceInfo tells.
            public static BuildVersionCodes SdkInt => BuildVersionCodes.UpsideDownCake;
        }
    }

    public static class Environment
    {
        public const string DirectoryPictures = "Pictures";
        public const string DirectoryDownloads = "Download";
    }

    public class Message : Java.Lang.Object
    {
        public Java.Lang.Object? Obj { get; set; }

        /// <summary>
        /// This stub only shows the payload's type name, while Android delivers the message to its
        /// target Handler.
        /// </summary>
        public void SendToTarget() => Device.Show("Message sent: " + Obj?.GetType().Name);
    }
}

namespace Android.Provider
{
    public static class Settings
    {
        public static class Secure
        {
            public const string AndroidId = "android_id";

            public static string? GetString(ContentResolver resolver, string name)
            {
                // Any setting other than the Android ID gives null in this stub, while Android
                // returns that setting's stored value.
                if (name != AndroidId)
                    return null;
                // Each device makes its own id once and keeps it.
                string file = Path.Combine(Device.Folder, name);
                if (!File.Exists(file))
                    File.WriteAllText(file, Convert.ToHexStringLower(RandomNumberGenerator.GetBytes(8)));
                return File.ReadAllText(file);
            }
        }
    }

    public static class MediaStore
    {
        public const string ActionImageCapture = "android.media.action.IMAGE_CAPTURE";
        public const string ExtraOutput = "output";
    }
}

namespace Android.Views
{
    [Flags]
    public enum WindowManagerFlags { Fullscreen = 0x400 }

    [Flags]
    public enum SystemUiFlags { HideNavigation = 2, Fullscreen = 4, LayoutStable = 0x100, LayoutHideNavigation = 0x200, LayoutFullscreen = 0x400, ImmersiveSticky = 0x1000 }

    [Flags]
    public enum StatusBarVisibility { Visible = 0 }

    public enum LayerType { None = 0, Software = 1, Hardware = 2 }

    public class View : Java.Lang.Object
    {
        public StatusBarVisibility SystemUiVisibility { get; set; }
    }

    public class Window : Java.Lang.Object
    {
        public WindowManagerFlags Flags { get; private set; }
        public View DecorView { get; } = new();

        public void AddFlags(WindowManagerFlags flags) => Flags |= flags;
    }
}

namespace Android.Widget
{
    public enum ToastLength { Short = 0, Long = 1 }

    public class Toast(string text) : Java.Lang.Object
    {
        /// <summary>
        /// The context and duration are ignored in this stub, so each toast only prints its text.
        /// </summary>
        public static Toast MakeText(Context context, string text, ToastLength duration) => new(text);

        public void Show() => Device.Show("Toast: " + text);
    }

    public class ProgressBar : Java.Lang.Object { }
}

namespace Android.Util
{
    public class DisplayMetrics
    {
        public int WidthPixels { get; } = 1080;
        public int HeightPixels { get; } = 2400;
    }

    public static class Log
    {
        /// <summary>
        /// These write to standard error in this stub, not to logcat as on Android.
        /// </summary>
        public static void Info(string tag, string message) => Console.Error.WriteLine($"I {tag}: {message}");

        public static void Warn(string tag, string message) => Console.Error.WriteLine($"W {tag}: {message}");

        public static void Error(string tag, string message) => Console.Error.WriteLine($"E {tag}: {message}");
    }
}

namespace Android.Annotation
{
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class TargetApiAttribute : Attribute
    {
        public int Value { get; set; }
    }
}

namespace Android.Text
{
    // The app names this namespace but uses none of its types.
    internal static class Placeholder { }
}

namespace Android.Graphics
{
    public sealed class Bitmap(SKBitmap bitmap) : Java.Lang.Object
    {
        public bool Compress(CompressFormat format, int quality, Stream stream) => bitmap.Encode(stream, format.Format, quality);

        public override void Dispose() => bitmap.Dispose();

        public sealed class CompressFormat(SKEncodedImageFormat format)
        {
            public static readonly CompressFormat Png = new(SKEncodedImageFormat.Png);

            internal SKEncodedImageFormat Format { get; } = format;
        }
    }

    public static class BitmapFactory
    {
        public class Options : Java.Lang.Object
        {
            public bool InJustDecodeBounds { get; set; }
            public int InSampleSize { get; set; }
            public int OutWidth { get; set; }
            public int OutHeight { get; set; }
        }

        public static Bitmap? DecodeFile(string pathName, Options? opts)
        {
            try
            {
                using var stream = File.OpenRead(pathName);
                return DecodeStream(stream, null, opts);
            }
            catch (Exception)
            {
                return null;
            }
        }

        public static Bitmap? DecodeStream(Stream stream, object? outPadding, Options? opts)
        {
            using var codec = SKCodec.Create(stream);
            if (codec == null)
                return null;
            if (opts != null)
                (opts.OutWidth, opts.OutHeight) = (codec.Info.Width, codec.Info.Height);
            if (opts?.InJustDecodeBounds == true)
                return null;
            var full = SKBitmap.Decode(codec);
            // This stub divides by the exact sample size, so 3 gives a third of each side, while
            // Android rounds the sample size down to a power of two and gives half.
            int sample = Math.Max(1, opts?.InSampleSize ?? 1);
            if (sample == 1)
                return new(full);
            using (full)
                return new(full.Resize(new SKImageInfo(Math.Max(1, full.Width / sample), Math.Max(1, full.Height / sample)), SKSamplingOptions.Default));
        }
    }
}
