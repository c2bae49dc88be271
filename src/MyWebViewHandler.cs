using Android.Widget;
using Microsoft.Maui.Storage;
using Android.Provider;
using CommunityToolkit.Mvvm.DependencyInjection;
using CommunityToolkit.Maui;
using Android.Webkit;
using System.Net.Http;
using System;
using Microsoft.Maui;
using Microsoft.Maui.Handlers;

using Microsoft.Maui.Controls;

namespace Webview
{
    public class MyWebViewHandler : WebViewHandler
    {
        private MyWebViewClient _client;

        protected override Android.Webkit.WebView CreatePlatformView()
        {
            return base.CreatePlatformView();
        }


        protected override void ConnectHandler(global::Android.Webkit.WebView platformView)
        {
            base.ConnectHandler(platformView);


            var activity = platformView.Context as MainActivity;



            if (_client == null)
                _client = new MyWebViewClient();

            platformView.SetWebViewClient(_client);



            platformView.SetWebChromeClient(new MyWebChromeClient(activity));



            ConfigureWebView(platformView);
        }






        private void ConfigureWebView(Android.Webkit.WebView view)
        {
            try
            {


                var activity = view.Context as MainActivity;

#if DEBUG
                Android.Webkit.WebView.SetWebContentsDebuggingEnabled(true);
#endif



                view.SetLayerType(Android.Views.LayerType.Hardware, null);




                var webSettings = view.Settings;

                webSettings.JavaScriptEnabled = true;
               

                webSettings.LoadsImagesAutomatically = true;
                webSettings.AllowFileAccess = true;

                webSettings.CacheMode = CacheModes.Normal;

                if (Android.OS.Build.VERSION.SdkInt < Android.OS.BuildVersionCodes.Tiramisu)
                    webSettings.SetAppCacheEnabled(true);
                webSettings.DomStorageEnabled = true;
                webSettings.JavaScriptCanOpenWindowsAutomatically = true;
                webSettings.AllowUniversalAccessFromFileURLs = false;
                webSettings.MediaPlaybackRequiresUserGesture = false;

                webSettings.SetSupportZoom(true);
                webSettings.BuiltInZoomControls = true;
                webSettings.DisplayZoomControls = true;
                webSettings.AllowFileAccessFromFileURLs = false;


                webSettings.SetSupportMultipleWindows(true);
                webSettings.LoadWithOverviewMode = true;

                webSettings.AllowContentAccess = true;

                view.ClearCache(true);  // Cache'i temizle
                view.ClearHistory();     // Geçmişi temizle



                view.SetDownloadListener(new MyDownloadListener(activity));


                view.AddJavascriptInterface(new MyJSInterface(activity), "wx");


                
            }
            catch (Exception ex)
            {
                Android.Util.Log.Error("MyWebViewHandler", "WebView ayarlanamadı: " + ex.Message);
            }



        }


        string Base64Encode(string plainText)
        {
            return Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(plainText));
        }





    }

    class MyWebViewClient : WebViewClient
    {
        public MyWebViewClient()
        {

        }



        public override void OnPageStarted(Android.Webkit.WebView view, string url, Android.Graphics.Bitmap favicon)
        {
            base.OnPageStarted(view, url, favicon);
        }

        string Base64Encode(string plainText)
        {
            return Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(plainText));
        }




    }
}
