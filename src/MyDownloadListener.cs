/*
 * Turns a WebView download into a system DownloadManager job that saves to the public Downloads
 * folder. The job carries the page's user agent and cookies, so a download that needs the page's
 * session can still be fetched. A short toast confirms the job was queued.
 */
using System;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Webkit;
using Android.Widget;

namespace Webview;

public class MyDownloadListener : Java.Lang.Object, IDownloadListener
{
    private readonly Context _context;

    public MyDownloadListener(Context context)
    {
        _context = context;
    }

    public void OnDownloadStart(string url, string userAgent, string contentDisposition, string mimetype, long contentLength)
    {
        var request = new DownloadManager.Request(Android.Net.Uri.Parse(url));
        request.SetMimeType(mimetype);
        request.AddRequestHeader("User-Agent", userAgent);
        // Copies the WebView's cookies for this URL into the request, because DownloadManager runs
        // outside the WebView and would otherwise have none of its session.
        request.AddRequestHeader("Cookie", CookieManager.Instance.GetCookie(url));
        request.SetDescription("İndiriliyor...");
        request.SetTitle(URLUtil.GuessFileName(url, contentDisposition, mimetype));
        request.AllowScanningByMediaScanner(); // Galeri desteği
        request.SetNotificationVisibility(DownloadVisibility.VisibleNotifyCompleted);
        // The saved file name comes from the same guess used for the title, so the notification
        // and the file match.
        request.SetDestinationInExternalPublicDir(Android.OS.Environment.DirectoryDownloads, URLUtil.GuessFileName(url, contentDisposition, mimetype));

        DownloadManager dm = (DownloadManager)_context.GetSystemService(Context.DownloadService);
        dm.Enqueue(request);
        Toast.MakeText(_context, "İndirme başladı...", ToastLength.Short).Show();
    }
}
