/*
 * Gives page JavaScript a CallCamera method that opens the camera app. The photo is written to a
 * randomly named file in the first external cache directory, handed to the camera as a
 * FileProvider content URI. The path is stored in MainActivity.cachename before the camera starts.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Provider;
using Android.Webkit;
using Android.Widget;
using AndroidX.Activity.Result;
using AndroidX.AppCompat.App;
using AndroidX.Core.App;
using AndroidX.Core.Content;
using System;

namespace Webview;
public class MyJSInterface : Java.Lang.Object
{
    private readonly Context _context;

    public MyJSInterface(Context context)
    {
        _context = context;
    }

    /// <summary>
    /// Both attributes are needed for a JavaScript bridge to see and call this method.
    /// </summary>
    [Android.Webkit.JavascriptInterface]
    [Java.Interop.Export]
    public void CallCamera()
    {


        string path = System.IO.Path.Combine(_context.GetExternalCacheDirs()[0].AbsolutePath, System.IO.Path.GetRandomFileName());



        using Java.IO.File file = new(path);
        // FileProvider ile content URI oluştur
        using Android.Net.Uri photoURI = FileProvider.GetUriForFile(_context, "melvera.hbysmobil.fileprovider", file);

        // Kamera Intent'i
        using Intent cameraIntent = new(MediaStore.ActionImageCapture);
        cameraIntent.PutExtra(MediaStore.ExtraOutput, photoURI);


        // Set before the camera starts, so the stored path already names this capture when the
        // camera app returns.
        MainActivity.cachename = path;
        _context.StartActivity(cameraIntent);



    }
}
