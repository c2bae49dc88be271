/*
 * Handles WebView chrome events for MainActivity. A window.open popup opens in a new WebView shown
 * in a dialog. Images are unblocked once loading reaches 100. File choosers go to the camera or
 * the picker through MainActivity, and the callback and parameters are parked on the activity
 * while camera permission is requested. Web permission requests are granted only for the host of
 * the configured URL.
 */
using System.Diagnostics;
using Android.Annotation;
using Android.Content.PM;
using Android.Webkit;

namespace Webview;

public class MyWebChromeClient : WebChromeClient
{
    private readonly MainActivity _activity;
    /// <summary>
    /// When left null, every web permission request is denied.
    /// </summary>
    private readonly string _url;


    public MyWebChromeClient(MainActivity activity, string url = null) { _activity = activity; _url = url; }

    string Base64Encode(string plainText)
    {
        return System.Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(plainText));
    }


    /*
    JavaScript'te yeni bir pencere için tetiklenir 
    Örneğin JavaScript ile window.open()  
    */
    public override bool OnCreateWindow(Android.Webkit.WebView view, bool isDialog, bool isUserGesture, Android.OS.Message resultMsg)
    {
        Android.Webkit.WebView newWebView = new(view.Context);
        newWebView.Settings.JavaScriptEnabled = true;
        // The popup gets its own MyWebViewClient, so links in it load inside the dialog.
        newWebView.SetWebViewClient(new MyWebViewClient());
        new Android.App.AlertDialog.Builder(view.Context).SetView(newWebView).Show();


        // New WebView'yi hazırla   
        ((Android.Webkit.WebView.WebViewTransport)resultMsg.Obj).WebView = newWebView;
        resultMsg.SendToTarget();

        return true; // true, yeni WebView'nin oluşturulduğunu belirtir
    }

    public override void OnProgressChanged(Android.Webkit.WebView view, int newProgress)
    {
        base.OnProgressChanged(view, newProgress);
        // Network images are allowed again only after the page has fully loaded.
        if (newProgress == 100)
        {
            view.Settings.BlockNetworkImage = false; // Sayfa yüklendiğinde tekrar açın
        }

    }

    /// <summary>
    /// Creates an empty .jpg in the app's own external Pictures folder. The name is "JPEG_", a
    /// yyyyMMdd_HHmmss timestamp and an underscore, and CreateTempFile adds random characters, so
    /// two captures in the same second still get different files.
    /// </summary>
    private Java.IO.File CreateImageFile()
    {
        

        // Benzersiz dosya adı
        string timestamp = DateTime.Now.ToString("yyyyMMdd_HHmmss");
        string imageFileName = "JPEG_" + timestamp + "_";

        // App'in özel fotoğraf dizini (ÇOK ÖNEMLİ)
        Java.IO.File storageDir = _activity.GetExternalFilesDir(Android.OS.Environment.DirectoryPictures);

        // Geçici ama geçerli bir JPEG oluştur
        return Java.IO.File.CreateTempFile(imageFileName, ".jpg", storageDir);
    }



  

    public override bool OnShowFileChooser(Android.Webkit.WebView webView, IValueCallback filePathCallback, FileChooserParams fileChooserParams)
    {
        try
        {
            // Önceki callback varsa temizle
            _activity.PendingFilePathCallback?.OnReceiveValue(null);
            _activity.PendingFilePathCallback = null;

            // Kamera intent'i oluştur 
            if (fileChooserParams.IsCaptureEnabled)
            {
                var cameraCheck = AndroidX.Core.Content.ContextCompat.CheckSelfPermission(_activity, Android.Manifest.Permission.Camera);

                if (cameraCheck != Android.Content.PM.Permission.Granted)
                {
                    // Kamera izin isteğini kaydet
                    _activity.PendingWebView = webView;
                    // While permission is pending, the callback, WebView and parameters live on
                    // the activity, which can answer the callback once the result for code 1001
                    // arrives.
                    _activity.PendingFilePathCallback = filePathCallback;
                    _activity.PendingFileChooserParams = fileChooserParams;

                    // İsteği yap
                    AndroidX.Core.App.ActivityCompat.RequestPermissions(_activity,
                        new string[] { Android.Manifest.Permission.Camera }, 1001);

            
                    // Returning true tells the WebView the callback will be answered later.
                    return true;
                }
                else
                {
               
                    return _activity.LaunchCamera(filePathCallback);
                }
            }

            // Without a capture request, or after the camera branch, the ordinary picker handles
            // it.
            return _activity.LaunchFileChooser(filePathCallback, fileChooserParams);
        }
        catch (System.Exception ex)
        {
            // On any failure the callback gets null and false is returned, so the page's file
            // input is not left waiting.
            Android.Util.Log.Error("WebChromeClient", "OnShowFileChooser hatası: " + ex.Message);
            filePathCallback?.OnReceiveValue(null);
            return false;
        }
    }

    [TargetApi(Value = 21)]
    public override void OnPermissionRequest(PermissionRequest request)
    {
        // Yalnızca kurumun kendi adresi izin alır
        if (_url == null || request.Origin?.Host != new System.Uri(_url).Host)
        {
            request.Deny();
            return;
        }

        var webViewPermissions = request.GetResources();

        // Grant runs on the UI thread and grants every resource the page asked for.
        _activity.RunOnUiThread(() => request.Grant(webViewPermissions));
        int camerapermissiongranted = 0;
        if (Permission.Granted == AndroidX.Core.Content.ContextCompat.CheckSelfPermission(_activity, Android.Manifest.Permission.Camera))
        {
            camerapermissiongranted = 1;
        }

        // Asks Android for the first requested web resource, the camera and video capture under
        // request code 1, whatever the earlier check found.
        AndroidX.Core.App.ActivityCompat.RequestPermissions(_activity, new string[] { webViewPermissions[0], Android.Manifest.Permission.Camera, Android.Manifest.Permission.CaptureVideoOutput }, 1);

        // If the camera had not been granted before this request, the user is offered to close the
        // app, and OK ends the process.
        if (camerapermissiongranted == 0)
        {
            Android.App.AlertDialog dialog = new Android.App.AlertDialog.Builder(_activity).Create();
            dialog.SetTitle("Uyarı");
            dialog.SetMessage("Kameranın devreye girmesi için uygulama kapanacaktır.Onaylıyor musunuz?");
            dialog.SetIcon(Android.Resource.Drawable.AlertLightFrame);
            dialog.SetButton("Tamam", (c, ev) =>
            {

                Process.GetCurrentProcess().Kill();

            });
            dialog.Show();
        }



    }

}
