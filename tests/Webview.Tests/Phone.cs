using System.Collections.Concurrent;
using Android.Runtime;
using Android.Webkit;
using Microsoft.Maui.ApplicationModel;
using Device = Android.Device;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Webview.Tests;

// The app as stubs/Host starts it, on a fresh stand-in device, against the stand-in union API
// serving a copy of its data file that a test may change.
public static class Phone
{
    public const string Home = "http://127.0.0.1:5090/HBYS_WEB/Anasayfa";
    public static readonly string Folder = Directory.CreateTempSubdirectory("webview-tests-").FullName;
    public static readonly string Data = Path.Combine(Folder, "birlik.json");
    public static readonly MainActivity Activity;
    public static readonly LoginPage StartPage;

    static Phone()
    {
        File.Copy(Path.Combine(AppContext.BaseDirectory, "birlik.json"), Data);
        var server = BirlikApi.Program.Create(["--urls", "http://127.0.0.1:5181", "--data", Data]);
        server.StartAsync().Wait();
        Environment.SetEnvironmentVariable("BIRLIK_API_PATH", "http://127.0.0.1:5181/MblKlinikMuhendislikBirlik");
        Activity = (MainActivity)Host.Program.Start(Path.Combine(Folder, "device"));
        StartPage = (LoginPage)Window.Page!;
        Until(() => StartPage.Kurumlar != null);
    }

    public static Window Window => Application.Current!.Windows[0];

    public static T OnMain<T>(Func<T> action) => MainThread.InvokeOnMainThreadAsync(action).GetAwaiter().GetResult();

    public static void OnMain(Action action) => MainThread.InvokeOnMainThreadAsync(action).GetAwaiter().GetResult();

    public static T Show<T>(Func<T> page) where T : Page => OnMain(() => (T)(Window.Page = page()));

    public static (MainPage Page, Android.Webkit.WebView Web) Open(string url)
    {
        var page = Show(() => new MainPage(url));
        return (page, WebView(page));
    }

    public static Android.Webkit.WebView WebView(Page page) =>
        (Android.Webkit.WebView)Assert.IsType<MainPage>(page).FindByName<MyWebView>("Wv").Handler!.PlatformView!;

    public static void Until(Func<bool> condition)
    {
        for (var waited = DateTime.Now; !condition(); Thread.Sleep(50))
            Assert.True(DateTime.Now - waited < TimeSpan.FromSeconds(10), "timed out");
    }

    // What the screen shows from now on: a check of a line's start.
    public static Func<string, bool> Watch()
    {
        int mark = Device.Screen.Count;
        return line => Device.Screen.Skip(mark).Any(shown => shown.StartsWith(line));
    }
}

// The page's side of a file input: the URIs it is handed, or null.
sealed class PageCallback : Java.Lang.Object, IValueCallback
{
    readonly BlockingCollection<string[]?> values = [];

    public void OnReceiveValue(Java.Lang.Object? value) => values.Add((value as JavaArray)?.Items.Select(uri => uri.ToString()!).ToArray());

    public string[]? Next() => values.TryTake(out var value, 10000) ? value : throw new TimeoutException();
}
