// Stand-in for Android's start of the app: it boots the stand-in device, starts the [Application]
// class and the MainLauncher activity on the main looper, as Android would, and runs until stopped.
// ANDROID_DEVICE_DIR names the device's folder (default: ./device).
using System.Reflection;
using Device = Android.Device;
using Android.App;
using Android.Runtime;
using Microsoft.Maui;

namespace Host;

public static class Program
{
    public static Activity Start(string deviceFolder)
    {
        Device.Boot(deviceFolder);
        var types = Assembly.Load("Webview").GetTypes();
        var started = new TaskCompletionSource<Activity>();
        Android.OS.Looper.MainLooper.Post(() =>
        {
            var application = (MauiApplication)Activator.CreateInstance(types.Single(t => t.IsDefined(typeof(ApplicationAttribute))), IntPtr.Zero, JniHandleOwnership.DoNotTransfer)!;
            application.OnCreate();
            var activity = (Activity)Activator.CreateInstance(types.Single(t => t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true))!;
            activity.PerformCreate(null);
            activity.PerformResume();
            started.SetResult(activity);
        });
        return started.Task.Result;
    }

    public static void Main()
    {
        Start(Environment.GetEnvironmentVariable("ANDROID_DEVICE_DIR") ?? "device");
        Thread.Sleep(Timeout.Infinite);
    }
}
