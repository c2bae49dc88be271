/*
 * Starts the app with a window showing a LoginPage given an empty string, and handles the result
 * of an Android file chooser for a MainActivity. When the chooser returns, FileChooserCallback
 * shows the activity's loading indicator and collects the picked URIs on a background task. It
 * reads the URIs from ClipData or Data, or falls back to the activity's camera photo URI. It then
 * passes them to the activity's FilePathCallback on the UI thread.
 */
using Android.App;
using Android.Content;
using Android.Runtime;
using Android.Webkit;
using Android.Widget;
using AndroidX.Activity.Result;
using System.Collections.Generic;
using Android.Net;
using System.Threading.Tasks;
using System;
using Android.Provider;

namespace Webview
{
    public partial class App : Microsoft.Maui.Controls.Application
    {
        public App()
        {
            InitializeComponent();
        }

        protected override Microsoft.Maui.Controls.Window CreateWindow(Microsoft.Maui.IActivationState activationState)
        {
            return new Microsoft.Maui.Controls.Window(new LoginPage(""));
        }

    }
    /// <summary>
    /// Holds the activity so a chooser result can reach its pending FilePathCallback and its
    /// loading indicator.
    /// </summary>
    public class FileChooserCallback : Java.Lang.Object, IActivityResultCallback
    {
        private readonly MainActivity _activity;

        public FileChooserCallback(MainActivity activity)
        {
            _activity = activity;
        }

        public void OnActivityResult(Java.Lang.Object result)
        {
            // The indicator is shown before the background work starts, and each branch below
            // hides it again.
            _activity.ShowLoading();

            // URI collection runs off the UI thread, while FilePathCallback and the Toast are only
            // touched inside RunOnUiThread.
            Task.Run(() =>
            {
                try
                {
                    // Tür kontrolü
                    var activityResult = result.JavaCast<ActivityResult>();

                    // With no pending callback there is nothing to deliver to, so only the loading
                    // indicator is cleared.
                    if (_activity.FilePathCallback == null)
                    {
                        _activity.HideLoading();
                        return;
                    }

                    var selectedUris = new List<Android.Net.Uri>();

                    // OK dönmüş mü?
                    if (activityResult.ResultCode == (int)Result.Ok)
                    {
                        // Any result code other than Ok leaves the list empty, so the page
                        // receives null.
                        var intent = activityResult.Data;

                        // ClipData varsa çoklu seçim
                        if (intent?.ClipData != null)
                        {
                            var clipData = intent.ClipData;
                            // A multi-select returning three items adds up to three URIs, skipping
                            // any item whose Uri is null.
                            for (int i = 0; i < clipData.ItemCount; i++)
                            {
                                var uri = clipData.GetItemAt(i).Uri;
                                if (uri != null)
                                    selectedUris.Add(uri);
                            }
                        }
                        // Tek dosya
                        else if (intent?.Data != null)
                        {
                            selectedUris.Add(intent.Data);
                        }

                        // Kamera ile çekim
                        if (selectedUris.Count == 0)
                        {
                            // Used only when neither ClipData nor Data gave a URI;
                            // GetCameraPhotoUri may itself return null, leaving the list empty.
                            var photoUri = _activity.GetCameraPhotoUri();
                            if (photoUri != null)
                                selectedUris.Add(photoUri);
                        }
                    }

                    // UI thread'e dön ve FilePathCallback çağır
                    _activity.RunOnUiThread(() =>
                    {
                        // An empty list is sent as null rather than as an empty array.
                        if (selectedUris.Count > 0)
                            _activity.FilePathCallback.OnReceiveValue(selectedUris.ToArray());
                        else
                            _activity.FilePathCallback.OnReceiveValue(null);

                        // Clearing the callback after delivery makes a later result stop at the
                        // null check above.
                        _activity.FilePathCallback = null;
                        _activity.HideLoading();
                    });
                }
                catch (Exception ex)
                {
                    _activity.RunOnUiThread(() =>
                    {
                        Toast
                        .MakeText(_activity, "Hata: " + ex.Message, ToastLength.Long)
                        .Show();
                        _activity.HideLoading();
                    });
                }
            });
        }
    }
}
