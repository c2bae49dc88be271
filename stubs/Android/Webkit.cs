// Stand-in for Android.Webkit: a WebView with no JavaScript engine that fetches nothing. A load runs
// the client's page-started and page-finished calls; a script is kept and answered with null.
using System.Collections.Concurrent;
using System.Text.RegularExpressions;
using Android.Content;

namespace Android.Webkit
{
    public interface IValueCallback
    {
        void OnReceiveValue(Java.Lang.Object? value);
    }

    public interface IDownloadListener
    {
        void OnDownloadStart(string url, string userAgent, string contentDisposition, string mimetype, long contentLength);
    }

    [AttributeUsage(AttributeTargets.Method)]
    public sealed class JavascriptInterfaceAttribute : Attribute { }

    public enum CacheModes { Default = -1, Normal = 0 }

    public enum ChromeFileChooserMode { Open = 0, OpenMultiple = 1 }

    public class WebView(Context context) : Views.View
    {
        bool stopped;

        public Context Context { get; } = context;
        public WebSettings Settings { get; } = new();
        public WebViewClient? WebViewClient { get; private set; }
        public WebChromeClient? WebChromeClient { get; private set; }
        public IDownloadListener? DownloadListener { get; private set; }
        public Dictionary<string, Java.Lang.Object> JavascriptInterfaces { get; } = [];
        public ConcurrentQueue<string> Scripts { get; } = [];
        public string? Url { get; private set; }

        public static void SetWebContentsDebuggingEnabled(bool enabled) { }

        public void SetWebViewClient(WebViewClient client) => WebViewClient = client;

        public void SetWebChromeClient(WebChromeClient? client) => WebChromeClient = client;

        public void SetDownloadListener(IDownloadListener? listener) => DownloadListener = listener;

        public void AddJavascriptInterface(Java.Lang.Object obj, string name) => JavascriptInterfaces[name] = obj;

        public void SetLayerType(Views.LayerType layerType, object? paint) { }

        public void ClearCache(bool includeDiskFiles) { }

        public void ClearHistory() { }

        public void LoadUrl(string url)
        {
            Device.Show("WebView: " + url);
            stopped = false;
            WebViewClient?.OnPageStarted(this, url, null);
            // Unlike Android, where LoadUrl returns at once and the client is called later as the
            // page loads, both client calls run here before LoadUrl returns; a StopLoading from
            // OnPageStarted skips OnPageFinished and leaves Url as it was.
            if (stopped)
                return;
            Url = url;
            WebViewClient?.OnPageFinished(this, url);
        }

        public void StopLoading() => stopped = true;

        public void EvaluateJavascript(string script, IValueCallback? resultCallback)
        {
            Scripts.Enqueue(script);
            OS.Looper.MainLooper.Post(() => resultCallback?.OnReceiveValue(null));
        }

        public class WebViewTransport : Java.Lang.Object
        {
            public WebView? WebView { get; set; }
        }
    }

    public class WebSettings : Java.Lang.Object
    {
        bool supportZoom, supportMultipleWindows;

        public bool JavaScriptEnabled { get; set; }
        public bool DomStorageEnabled { get; set; }
        public bool LoadsImagesAutomatically { get; set; }
        public bool BlockNetworkImage { get; set; }
        public bool AllowFileAccess { get; set; }
        public bool AllowContentAccess { get; set; }
        public bool AllowFileAccessFromFileURLs { get; set; }
        public bool AllowUniversalAccessFromFileURLs { get; set; }
        public bool JavaScriptCanOpenWindowsAutomatically { get; set; }
        public bool MediaPlaybackRequiresUserGesture { get; set; }
        public bool BuiltInZoomControls { get; set; }
        public bool DisplayZoomControls { get; set; }
        public bool LoadWithOverviewMode { get; set; }
        public CacheModes CacheMode { get; set; }

        // Android 13 took this method out of WebSettings.
        public void SetAppCacheEnabled(bool flag)
        {
            if (OS.Build.VERSION.SdkInt >= OS.BuildVersionCodes.Tiramisu)
                throw new Java.Lang.NoSuchMethodError("no non-static method \"Landroid/webkit/WebSettings;.setAppCacheEnabled(Z)V\"");
        }

        public void SetSupportZoom(bool support) => supportZoom = support;

        public bool SupportZoom() => supportZoom;

        public void SetSupportMultipleWindows(bool support) => supportMultipleWindows = support;

        public bool SupportMultipleWindows() => supportMultipleWindows;
    }

    public class WebViewClient : Java.Lang.Object
    {
        public virtual void OnPageStarted(WebView view, string url, Graphics.Bitmap? favicon) { }

        public virtual void OnPageFinished(WebView view, string url) { }
    }

    public class WebChromeClient : Java.Lang.Object
    {
        public virtual bool OnCreateWindow(WebView view, bool isDialog, bool isUserGesture, OS.Message resultMsg) => false;

        public virtual void OnProgressChanged(WebView view, int newProgress) { }

        public virtual bool OnShowFileChooser(WebView webView, IValueCallback filePathCallback, FileChooserParams fileChooserParams) => false;

        public virtual void OnPermissionRequest(PermissionRequest request) { }

        // What the page's file input asks for.
        public class FileChooserParams : Java.Lang.Object
        {
            public ChromeFileChooserMode Mode { get; init; }
            public bool IsCaptureEnabled { get; init; }
        }
    }

    // What a page of an origin asks to use (camera, microphone).
    public class PermissionRequest(Net.Uri origin, string[] resources) : Java.Lang.Object
    {
        public Net.Uri Origin { get; } = origin;
        public string[]? Granted { get; private set; }
        public bool Denied { get; private set; }

        public string[] GetResources() => resources;

        public void Deny()
        {
            Denied = true;
            Device.Show("WebView permission denied: " + Origin);
        }

        public void Grant(string[] grantedResources)
        {
            Granted = grantedResources;
            Device.Show("WebView permission granted: " + string.Join(", ", grantedResources));
        }
    }

    // The WebView's cookies as the web sites set them, by host.
    public sealed class CookieManager : Java.Lang.Object
    {
        readonly ConcurrentDictionary<string, ConcurrentDictionary<string, string>> hosts = [];

        public static CookieManager Instance { get; } = new();

        public void SetCookie(string url, string value)
        {
            // Unlike Android's CookieManager, everything after the first ';' (path, domain,
            // expiry, Secure) is dropped and cookies are filed by host alone, so GetCookie returns
            // every cookie of a host whatever the URL's path, port or scheme.
            string cookie = value.Split(';')[0].Trim();
            hosts.GetOrAdd(new Uri(url).Host, _ => [])[cookie.Split('=')[0]] = cookie;
        }

        public string? GetCookie(string url) =>
            hosts.TryGetValue(new Uri(url).Host, out var cookies) && !cookies.IsEmpty ? string.Join("; ", cookies.Values) : null;
    }

    public static class URLUtil
    {
        public static string GuessFileName(string url, string? contentDisposition, string? mimeType)
        {
            var disposition = Regex.Match(contentDisposition ?? "", "filename\\s*=\\s*\"?([^\";]+)\"?", RegexOptions.IgnoreCase);
            string name = disposition.Success
                ? Path.GetFileName(disposition.Groups[1].Value.Trim())
                : Uri.TryCreate(url, UriKind.Absolute, out var uri) ? Path.GetFileName(Uri.UnescapeDataString(uri.AbsolutePath)) : "";
            if (name == "")
                name = "downloadfile";
            if (name.Contains('.'))
                return name;
            // Android looks the extension up in its MIME type table, while this stub takes the
            // subtype as it stands, so image/jpeg gives .jpeg here where Android gives .jpg.
            return name + (mimeType switch
            {
                null or "" or "application/octet-stream" => ".bin",
                "text/html" => ".html",
                _ when mimeType.StartsWith("text/") => ".txt",
                _ => "." + mimeType[(mimeType.IndexOf('/') + 1)..],
            });
        }
    }
}
