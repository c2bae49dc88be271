// Stand-in for the Android device and its main looper. The console is the device's screen: each
// thing shown prints one line, kept in Screen. A folder holds the device's storage. The methods
// under "What a person does" stand for a person's taps and answer through Android's own path.
using System.Collections.Concurrent;
using System.Xml.Linq;
using Android.App;
using Android.Content;
using Android.Content.PM;

namespace Android
{
    public static class Device
    {
        internal static readonly XNamespace A = "http://schemas.android.com/apk/res/android";
        static (Activity Activity, string[] Permissions, int RequestCode)? pendingPermissions;

        public static string Folder { get; private set; } = "";
        public static ConcurrentQueue<string> Screen { get; } = [];
        public static ConcurrentQueue<(Activity From, Intent Intent, int RequestCode)> Started { get; } = [];
        public static HashSet<string> Granted { get; } = [];
        public static DownloadManager Downloads { get; } = new();
        internal static XElement Manifest { get; } = AppFile("AndroidManifest.xml");

        public static void Boot(string folder)
        {
            Folder = Path.GetFullPath(folder);
            // Android points TMPDIR at the app's own cache folder.
            Environment.SetEnvironmentVariable("TMPDIR", Dir("cache") + "/");
        }

        // The app's Android files (manifest, resources) as the build copies them beside the app.
        internal static XElement AppFile(string path) => XElement.Load(Path.Combine(AppContext.BaseDirectory, "Platforms", "Android", path));

        internal static string Dir(string path) => Directory.CreateDirectory(Path.Combine(Folder, path)).FullName;

        public static void Show(string line)
        {
            Screen.Enqueue(line);
            Console.WriteLine(line);
        }

        internal static void Start(Activity from, Intent intent, int requestCode)
        {
            Started.Enqueue((from, intent, requestCode));
            Show("Activity: " + intent);
        }

        internal static void RequestPermissions(Activity activity, string[] permissions, int requestCode)
        {
            pendingPermissions = (activity, permissions, requestCode);
            Show("Permission request: " + string.Join(", ", permissions));
        }

        // What a person does: the activity started last ends with this result.
        public static void Finish(Result resultCode, Intent? data = null)
        {
            var (from, _, requestCode) = Started.Last();
            from.RunOnUiThread(() => from.PerformActivityResult(requestCode, resultCode, data));
        }

        // What a person does: the permission dialog shown last is answered.
        public static void AnswerPermissions(bool grant)
        {
            var (activity, permissions, requestCode) = pendingPermissions!.Value;
            pendingPermissions = null;
            foreach (string permission in permissions)
                if (grant) Granted.Add(permission); else Granted.Remove(permission);
            var results = permissions.Select(_ => grant ? Permission.Granted : Permission.Denied).ToArray();
            activity.RunOnUiThread(() => activity.OnRequestPermissionsResult(requestCode, permissions, results));
        }
    }
}

namespace Android.OS
{
    public sealed class Looper
    {
        readonly BlockingCollection<Action> queue = [];

        public static Looper MainLooper { get; } = new();

        public Thread Thread { get; }

        Looper()
        {
            Thread = new Thread(() =>
            {
                SynchronizationContext.SetSynchronizationContext(new LooperContext(this));
                foreach (var action in queue.GetConsumingEnumerable())
                    action();
            }) { Name = "main", IsBackground = true };
            Thread.Start();
        }

        public void Post(Action action) => queue.Add(action);

        sealed class LooperContext(Looper looper) : SynchronizationContext
        {
            public override void Post(SendOrPostCallback d, object? state) => looper.Post(() => d(state));

            public override SynchronizationContext CreateCopy() => this;
        }
    }
}
