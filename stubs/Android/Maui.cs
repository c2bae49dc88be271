// Stand-in for MAUI's Android layer: MauiApplication and MauiAppCompatActivity, the main-thread
// dispatcher on the looper, plain window and page handlers, alerts shown on the device, and the
// Android implementations of Preferences, SecureStorage, Launcher and DeviceInfo that MAUI's Android
// build has.
using System.Globalization;
using System.Reflection;
using System.Text.Json;
#pragma warning disable CS0612, CS0618 // the named font sizes are obsolete in MAUI, not yet gone
using Device = Android.Device;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Internals;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Dispatching;
using Microsoft.Maui.Handlers;
using Microsoft.Maui.Hosting;
using Microsoft.Maui.Platform;
using Microsoft.Maui.Storage;

namespace Microsoft.Maui
{
    public abstract class MauiApplication : Java.Lang.Object
    {
        protected MauiApplication(IntPtr handle, JniHandleOwnership ownership) => Current = this;

        public static MauiApplication Current { get; private set; } = null!;

        public IServiceProvider Services { get; private set; } = null!;

        public IApplication Application { get; private set; } = null!;

        protected abstract MauiApp CreateMauiApp();

        public virtual void OnCreate()
        {
            DispatcherProvider.SetCurrent(new LooperDispatcher());
            Install(typeof(Preferences), "SetDefault", new DevicePreferences());
            Install(typeof(SecureStorage), "SetDefault", new DeviceSecureStorage());
            Install(typeof(Launcher), "SetDefault", new DeviceLauncher());
            Install(typeof(DeviceInfo), "SetCurrent", new AndroidDeviceInfo());
            DependencyService.Register<IFontNamedSizeService, AndroidFontNamedSizeService>();
            Services = CreateMauiApp().Services;
            Application = Services.GetRequiredService<IApplication>();
        }

        static void Install(Type api, string setter, object implementation) =>
            api.GetMethod(setter, BindingFlags.Static | BindingFlags.NonPublic)!.Invoke(null, [implementation]);
    }

    public class MauiAppCompatActivity : AndroidX.AppCompat.App.AppCompatActivity
    {
        internal static MauiAppCompatActivity? Current { get; private set; }

        protected override void OnCreate(Bundle? savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            Current = this;
            var window = MauiApplication.Current.Application.CreateWindow(null);
            var handler = new WindowHandler();
            handler.SetMauiContext(new MauiContext(new DeviceServices(MauiApplication.Current.Services)));
            window.Handler = handler;
        }
    }

    sealed class LooperDispatcher : IDispatcher, IDispatcherProvider
    {
        public bool IsDispatchRequired => Thread.CurrentThread != Looper.MainLooper.Thread;

        public bool Dispatch(Action action)
        {
            Looper.MainLooper.Post(action);
            return true;
        }

        public bool DispatchDelayed(TimeSpan delay, Action action)
        {
            Task.Delay(delay).ContinueWith(_ => Dispatch(action));
            return true;
        }

        /// <summary>
        /// Timers are not supported in this stub and creating one throws, while MAUI's Android
        /// dispatcher returns a working timer.
        /// </summary>
        public IDispatcherTimer CreateTimer() => throw new NotSupportedException();

        public IDispatcher? GetForCurrentThread() => IsDispatchRequired ? null : this;
    }

    // Shows the window's page; the app's own views get their registered handlers.
    sealed class WindowHandler() : ElementHandler<IWindow, object>(new PropertyMapper<IWindow, WindowHandler>(ElementMapper) { [nameof(IWindow.Content)] = MapContent })
    {
        protected override object CreatePlatformElement() => new();

        static void MapContent(WindowHandler handler, IWindow window)
        {
            if (window.Content is not Page page)
                return;
            var context = handler.MauiContext!;
            if (page.Handler == null)
            {
                var pageHandler = new PageHandler();
                pageHandler.SetMauiContext(context);
                page.Handler = pageHandler;
            }
            foreach (var view in page.GetVisualTreeDescendants().OfType<IView>())
                if (view.Handler == null && context.Handlers.GetHandlerType(view.GetType())?.Assembly == page.GetType().Assembly)
                    view.ToHandler(context);
            Device.Show("Page: " + page.GetType().Name);
        }
    }

    sealed class PageHandler() : ViewHandler<IView, object>(new PropertyMapper<IView, PageHandler>())
    {
        protected override object CreatePlatformView() => new();
    }

    // The app's services, plus the device's alert.
    sealed class DeviceServices(IServiceProvider services) : IKeyedServiceProvider
    {
        static readonly Func<Page, AlertArguments, Task<bool>> Alert = (page, alert) =>
        {
            Device.Show($"Alert: {alert.Title}: {alert.Message}");
            return new TaskCompletionSource<bool>().Task; // pending until a person presses a button
        };

        public object? GetService(Type serviceType) => services.GetService(serviceType);

        public object? GetKeyedService(Type serviceType, object? serviceKey) =>
            serviceKey is "Microsoft.Maui.Controls.DisplayAlert" ? Alert : ((IKeyedServiceProvider)services).GetKeyedService(serviceType, serviceKey);

        public object GetRequiredKeyedService(Type serviceType, object? serviceKey) =>
            GetKeyedService(serviceType, serviceKey) ?? throw new InvalidOperationException($"No service for {serviceType} under {serviceKey}.");
    }

    // Shared preferences: one JSON file a name in the device's folder.
    sealed class DevicePreferences : IPreferences
    {
        static string File(string? sharedName) => Path.Combine(Device.Dir("shared_prefs"), (sharedName ?? "default") + ".json");

        static Dictionary<string, string> Load(string? sharedName) =>
            System.IO.File.Exists(File(sharedName)) ? JsonSerializer.Deserialize<Dictionary<string, string>>(System.IO.File.ReadAllText(File(sharedName)))! : [];

        static void Change(string? sharedName, Action<Dictionary<string, string>> change)
        {
            var values = Load(sharedName);
            change(values);
            System.IO.File.WriteAllText(File(sharedName), JsonSerializer.Serialize(values));
        }

        public bool ContainsKey(string key, string? sharedName = null) => Load(sharedName).ContainsKey(key);

        public void Remove(string key, string? sharedName = null) => Change(sharedName, values => values.Remove(key));

        public void Clear(string? sharedName = null) => Change(sharedName, values => values.Clear());

        public void Set<T>(string key, T value, string? sharedName = null) =>
            Change(sharedName, values => values[key] = Convert.ToString(value, CultureInfo.InvariantCulture)!);

        public T Get<T>(string key, T defaultValue, string? sharedName = null) =>
            Load(sharedName).TryGetValue(key, out string? value) ? (T)Convert.ChangeType(value, typeof(T), CultureInfo.InvariantCulture) : defaultValue;
    }

    // Android keeps these in shared preferences of their own that its keystore encrypts; the keystore
    // is the device's and isn't rebuilt, so the stand-in keeps them apart from the app's preferences.
    sealed class DeviceSecureStorage : ISecureStorage
    {
        const string Name = "secure_storage";
        readonly DevicePreferences store = new();

        public Task<string?> GetAsync(string key) => Task.FromResult(store.Get<string?>(key, null, Name));

        public Task SetAsync(string key, string value)
        {
            store.Set(key, value, Name);
            return Task.CompletedTask;
        }

        public bool Remove(string key)
        {
            bool had = store.ContainsKey(key, Name);
            store.Remove(key, Name);
            return had;
        }

        /// <summary>
        /// This throws in this stub, whereas MAUI's Android SecureStorage removes every stored
        /// entry.
        /// </summary>
        public void RemoveAll() => throw new NotSupportedException();
    }

    // Opens an address in the phone's browser.
    sealed class DeviceLauncher : ILauncher
    {
        public Task<bool> OpenAsync(Uri uri)
        {
            var intent = new Intent(Intent.ActionView, Android.Net.Uri.Parse(uri.OriginalString));
            intent.AddFlags(ActivityFlags.NewTask);
            MauiAppCompatActivity.Current!.StartActivity(intent);
            return Task.FromResult(true);
        }

        /// <summary>
        /// These three throw NotSupportedException in this stub, while MAUI's Android launcher
        /// checks whether an app can handle the address, opens a file, or tries the address and
        /// reports whether that worked.
        /// </summary>
        public Task<bool> CanOpenAsync(Uri uri) => throw new NotSupportedException();

        public Task<bool> OpenAsync(OpenFileRequest request) => throw new NotSupportedException();

        public Task<bool> TryOpenAsync(Uri uri) => throw new NotSupportedException();
    }

    // Android's sizes for the named font sizes (Small, Medium, ...) that the pages use.
    sealed class AndroidFontNamedSizeService : IFontNamedSizeService
    {
        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes) => size switch
        {
            NamedSize.Micro => 10,
            NamedSize.Medium => 17,
            NamedSize.Large => 22,
            NamedSize.Body or NamedSize.Subtitle => 16,
            NamedSize.Caption => 12,
            NamedSize.Header => 96,
            NamedSize.Title => 24,
            _ => 14,
        };
    }

    sealed class AndroidDeviceInfo : IDeviceInfo
    {
        /// <summary>
        /// These are fixed values in this stub, while MAUI's Android DeviceInfo reads the model,
        /// maker, name and version from the device.
        /// </summary>
        public string Model => "stand-in";
        public string Manufacturer => "stand-in";
        public string Name => "stand-in";
        public string VersionString => Version.ToString();
        public Version Version { get; } = new(14, 0);
        public DevicePlatform Platform => DevicePlatform.Android;
        public DeviceIdiom Idiom => DeviceIdiom.Phone;
        public DeviceType DeviceType => DeviceType.Virtual;
    }
}

namespace Microsoft.Maui.ApplicationModel
{
    public static class PlatformExtensions
    {
        extension(Platform)
        {
            // Only the activity whose OnCreate ran last is returned here, whereas MAUI tracks the
            // current activity through the activity lifecycle.
            public static Android.App.Activity? CurrentActivity => MauiAppCompatActivity.Current;
        }
    }
}
