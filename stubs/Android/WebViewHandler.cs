// Stand-in for MAUI's Android WebViewHandler. It is compiled into the app (see Webview.csproj), where
// it takes the place of the package's net10.0 handler, as the Android build's handler would.
using Android.Webkit;

namespace Microsoft.Maui.Handlers
{
    public class WebViewHandler : ViewHandler<IWebView, Android.Webkit.WebView>, IWebViewDelegate
    {
        public static PropertyMapper<IWebView, WebViewHandler> Mapper = new(ViewMapper)
        {
            [nameof(WebViewClient)] = (handler, view) => handler.PlatformView.SetWebViewClient(new MauiWebViewClient(handler)),
            [nameof(WebChromeClient)] = (handler, view) => handler.PlatformView.SetWebChromeClient(new WebChromeClient()),
            [nameof(IWebView.Source)] = (handler, view) => view.Source?.Load(handler),
        };

        public static CommandMapper<IWebView, WebViewHandler> CommandMapper = new(ViewCommandMapper)
        {
            [nameof(IWebView.EvaluateJavaScriptAsync)] = (handler, view, request) =>
                handler.PlatformView.EvaluateJavascript(((EvaluateJavaScriptAsyncRequest)request!).Script, new JavascriptResult((EvaluateJavaScriptAsyncRequest)request)),
        };

        public WebViewHandler() : base(Mapper, CommandMapper) { }

        protected override Android.Webkit.WebView CreatePlatformView()
        {
            var platformView = new Android.Webkit.WebView(ApplicationModel.Platform.CurrentActivity!);
            platformView.Settings.JavaScriptEnabled = true;
            platformView.Settings.DomStorageEnabled = true;
            platformView.Settings.SetSupportMultipleWindows(true);
            return platformView;
        }

        void IWebViewDelegate.LoadUrl(string? url) => PlatformView.LoadUrl(url!);

        /// <summary>
        /// Unlike MAUI's Android handler, which loads the HTML string into the view, this stub
        /// throws NotSupportedException, so an HTML source can't be shown here.
        /// </summary>
        void IWebViewDelegate.LoadHtml(string? html, string? baseUrl) => throw new NotSupportedException();

        // MAUI's own client: it tells the view of each page that starts and ends.
        class MauiWebViewClient(WebViewHandler handler) : WebViewClient
        {
            public override void OnPageStarted(Android.Webkit.WebView view, string url, Android.Graphics.Bitmap favicon)
            {
                if (handler.VirtualView.Navigating(WebNavigationEvent.NewPage, url))
                    view.StopLoading();
            }

            public override void OnPageFinished(Android.Webkit.WebView view, string url) =>
                handler.VirtualView.Navigated(WebNavigationEvent.NewPage, url, WebNavigationResult.Success);
        }

        class JavascriptResult(EvaluateJavaScriptAsyncRequest request) : Java.Lang.Object, IValueCallback
        {
            public void OnReceiveValue(Java.Lang.Object value) => request.TrySetResult(value?.ToString());
        }
    }
}
