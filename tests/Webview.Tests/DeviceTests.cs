using Android.App;
using Android.Content;
using Android.OS;
using Android.Provider;
using Android.Webkit;
using SkiaSharp;
using Device = Android.Device;
using Uri = Android.Net.Uri;

namespace Webview.Tests;

public class DeviceTests
{
    [Fact]
    public void Download_QueuesTheFileIntoDownloadsAndToasts()
    {
        var (_, web) = Phone.Open(Phone.Home);
        var shown = Phone.Watch();
        CookieManager.Instance.SetCookie("http://127.0.0.1:5090/HBYS_WEB", "ASP.NET_SessionId=oturum7; path=/");
        web.DownloadListener!.OnDownloadStart("http://127.0.0.1:5090/HBYS_WEB/Rapor/Indir?id=7", "Mozilla/5.0", "attachment; filename=\"tahlil.pdf\"", "application/pdf", 1234);
        var request = Device.Downloads.Queue.Last();
        Assert.Equal(("http://127.0.0.1:5090/HBYS_WEB/Rapor/Indir?id=7", "application/pdf", "Mozilla/5.0", "ASP.NET_SessionId=oturum7", "tahlil.pdf"),
            (request.Uri.ToString(), request.MimeType, request.Headers["User-Agent"], request.Headers["Cookie"], request.Title));
        Assert.Equal(Path.Combine(Device.Folder, "sdcard", "Download", "tahlil.pdf"), request.Destination);
        Assert.True(shown("Toast: İndirme başladı..."));
    }

    [Fact]
    public void FileChooser_HandsThePickedFilesOrNullToThePage()
    {
        var (_, web) = Phone.Open(Phone.Home);
        var page = new PageCallback();
        var shown = Phone.Watch();
        // Returning true tells the WebView, by Android's contract, that the page's callback will
        // be answered later.
        Assert.True(Phone.OnMain(() => web.WebChromeClient!.OnShowFileChooser(web, page, new() { Mode = ChromeFileChooserMode.OpenMultiple })));
        var chooser = Device.Started.Last().Intent;
        var target = (Intent)chooser.Extras[Intent.ExtraIntent];
        Assert.Equal((Intent.ActionChooser, Intent.ActionGetContent, "*/*", true), (chooser.Action, target.Action, target.Type, target.Extras[Intent.ExtraAllowMultiple]));
        Assert.Contains(Intent.CategoryOpenable, target.Categories);
        Device.Finish(Result.Ok, new Intent { ClipData = new ClipData(Uri.Parse("content://belgeler/1"), Uri.Parse("content://belgeler/2")) });
        Assert.Equal(["content://belgeler/1", "content://belgeler/2"], page.Next()!);
        Phone.Until(() => shown("ProgressDialog: Yükleniyor...") && shown("ProgressDialog dismissed"));

        Phone.OnMain(() => web.WebChromeClient!.OnShowFileChooser(web, page, new()));
        // A new FileChooserParams has Mode Open, the enum's zero value, so the extra that allows
        // multiple picks must be absent.
        Assert.False(((Intent)Device.Started.Last().Intent.Extras[Intent.ExtraIntent]).Extras.ContainsKey(Intent.ExtraAllowMultiple));
        Device.Finish(Result.Ok, new Intent { Data = Uri.Parse("content://belgeler/3") });
        Assert.Equal(["content://belgeler/3"], page.Next()!);

        Phone.OnMain(() => web.WebChromeClient!.OnShowFileChooser(web, page, new()));
        // On Canceled the page is expected to get null, which is how Android's contract cancels a
        // file chooser request.
        Device.Finish(Result.Canceled);
        Assert.Null(page.Next());
    }

    [Fact]
    public void CameraUpload_AsksForTheCameraThenHandsThePhotoOrNull()
    {
        var (_, web) = Phone.Open(Phone.Home);
        var capture = new WebChromeClient.FileChooserParams { IsCaptureEnabled = true };
        Device.Granted.Remove(Android.Manifest.Permission.Camera);
        var shown = Phone.Watch();
        var denied = new PageCallback();
        Phone.OnMain(() => web.WebChromeClient!.OnShowFileChooser(web, denied, capture));
        Assert.True(shown("Permission request: android.permission.CAMERA"));
        Device.AnswerPermissions(false);
        Assert.Null(denied.Next());
        Assert.True(shown("Toast: Kamera izni reddedildi."));

        var granted = new PageCallback();
        Phone.OnMain(() => web.WebChromeClient!.OnShowFileChooser(web, granted, capture));
        // The capture is expected to start only after the permission answer is handled, so the
        // test waits for the activity rather than checking at once.
        Device.AnswerPermissions(true);
        Phone.Until(() => shown("Activity: android.media.action.IMAGE_CAPTURE"));
        string photo = Device.Started.Last().Intent.Extras[MediaStore.ExtraOutput].ToString()!;
        Assert.StartsWith("content://melvera.hbysmobil.fileprovider/pictures/JPEG_", photo);
        Device.Finish(Result.Ok);
        Assert.Equal([photo], granted.Next()!);

        // The camera permission was granted in the round before, so this capture is expected to
        // start the camera with no new permission request.
        var again = Phone.Watch();
        Phone.OnMain(() => web.WebChromeClient!.OnShowFileChooser(web, new PageCallback(), capture));
        Assert.True(again("Activity: android.media.action.IMAGE_CAPTURE"));
        Assert.False(again("Permission request"));
    }

    [Fact]
    public void JavaScriptCamera_ReadsThePhotoThenDeletesItAlone()
    {
        var (_, web) = Phone.Open(Phone.Home);
        // An unrelated file in the temp folder; it must still exist after the photo is gone, so
        // the cleanup removes only the photo.
        string other = Path.Combine(Path.GetTempPath(), "başka.tmp");
        File.WriteAllText(other, "");
        ((MyJSInterface)web.JavascriptInterfaces["wx"]).CallCamera();
        Assert.StartsWith("content://melvera.hbysmobil.fileprovider/external_cache/", Device.Started.Last().Intent.Extras[MediaStore.ExtraOutput].ToString());
        Assert.StartsWith(Phone.Activity.GetExternalCacheDirs()[0].AbsolutePath, MainActivity.cachename);

        // A real 64 by 48 JPEG is written where the app expects the photo, so reading it as an
        // image can succeed before it is deleted.
        using (var photo = new SKBitmap(64, 48))
        using (var file = File.Create(MainActivity.cachename))
            photo.Encode(file, SKEncodedImageFormat.Jpeg, 90);
        Device.Finish(Result.Ok);
        Phone.Until(() => !File.Exists(MainActivity.cachename));
        Assert.True(File.Exists(other));

        (int, Result)? answered = null;
        // An activity started with its own request code 7 must still get its own Canceled result,
        // so the camera handling above does not take every result.
        Phone.Activity.StartActivity(new Intent(MediaStore.ActionImageCapture), 7, (code, result, _) => answered = (code, result));
        Device.Finish(Result.Canceled);
        Phone.Until(() => answered == (7, Result.Canceled));
    }

    [Fact]
    public void ChromeClient_OpensNewWindowsShowsImagesAndGrantsTheInstitutionsPage()
    {
        var (_, web) = Phone.Open(Phone.Home);
        var chrome = web.WebChromeClient!;
        var shown = Phone.Watch();
        var transport = new Android.Webkit.WebView.WebViewTransport();
        // Android's contract for a new window: the app puts its own WebView into the
        // WebViewTransport held by the message, sends the message and returns true.
        Assert.True(chrome.OnCreateWindow(web, false, true, new Message { Obj = transport }));
        Assert.True(transport.WebView!.Settings.JavaScriptEnabled);
        Assert.Equal("MyWebViewClient", transport.WebView.WebViewClient!.GetType().Name);
        Assert.True(shown("AlertDialog: WebView"));
        Assert.True(shown("Message sent: WebViewTransport"));

        web.Settings.BlockNetworkImage = true;
        chrome.OnProgressChanged(web, 100);
        Assert.False(web.Settings.BlockNetworkImage);

        Device.Granted.Remove(Android.Manifest.Permission.Camera);
        var foreign = new PermissionRequest(Uri.Parse("http://reklam.example/"), ["android.webkit.resource.AUDIO_CAPTURE"]);
        // A page of another origin is expected to be denied outright, with no run-time permission
        // request, though the camera permission is missing.
        Phone.OnMain(() => chrome.OnPermissionRequest(foreign));
        Assert.True(foreign.Denied && foreign.Granted == null);
        Assert.False(shown("Permission request"));
        var request = new PermissionRequest(Uri.Parse("http://127.0.0.1:5090/"), ["android.webkit.resource.VIDEO_CAPTURE"]);
        Phone.OnMain(() => chrome.OnPermissionRequest(request));
        Assert.Equal(["android.webkit.resource.VIDEO_CAPTURE"], request.Granted!);
        Assert.True(shown("Permission request: android.webkit.resource.VIDEO_CAPTURE, android.permission.CAMERA, android.permission.CAPTURE_VIDEO_OUTPUT"));
        Assert.True(shown("AlertDialog: Uyarı: Kameranın devreye girmesi için uygulama kapanacaktır."));
    }
}
