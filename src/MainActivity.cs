using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.Json;
using System.Net.Http;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using CommunityToolkit.Maui;
using Microsoft.Maui.Storage;
using Plugin.CurrentActivity;
using Android.Webkit;
using Android.Provider;

using AndroidX.Activity.Result;
using AndroidX.Activity.Result.Contract;

using AndroidX.Browser.CustomTabs;
using Android.Text;
using Android.Views;
using System.Security.Cryptography;


namespace Webview
{
    [Activity(Theme = "@style/Maui.SplashTheme", MainLauncher = true, ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.Orientation | ConfigChanges.UiMode | ConfigChanges.ScreenLayout | ConfigChanges.SmallestScreenSize | ConfigChanges.Density, Exported = true, LaunchMode = LaunchMode.SingleTask)]
    public class MainActivity : MauiAppCompatActivity
    {
        ProgressDialog _loadingDialog;

        public AlertDialog loadingDialog;
        public static string Rid = "";
        public Android.Net.Uri CameraPhotoUri { get; private set; }

        public static string cachename = "";

        public IValueCallback _mUploadMessage;

        static readonly int FILE_CHOOSER_RESULT_CODE = 1;
        static readonly int REQUEST_WRITE_EXTERNAL_STORAGE = 2;
        public int NOTIFICATION_ID { get; private set; }

        private
        Action<int, Android.App.Result, Intent> _resultCallbackValue;

        public global::AndroidX.Activity.Result.ActivityResultLauncher fileChooserLauncher;
        public IValueCallback FilePathCallback;
        private Android.Net.Uri _savedCameraUri;

        public Android.Webkit.WebView PendingWebView { get; internal set; }
        public IValueCallback PendingFilePathCallback { get; internal set; }
        public WebChromeClient.FileChooserParams PendingFileChooserParams { get; internal set; }
        public Android.Widget.ProgressBar LoadingProgressBar { get; private set; }

        static void TaskSchedulerOnUnobservedTaskException(object sender, UnobservedTaskExceptionEventArgs unobservedTaskExceptionEventArgs)
        {
            throw new Exception("TaskSchedulerOnUnobservedTaskException",
                unobservedTaskExceptionEventArgs.Exception);
        }

        static void CurrentDomainOnUnhandledException(object sender, UnhandledExceptionEventArgs unhandledExceptionEventArgs)
        {
            throw new Exception("CurrentDomainOnUnhandledException",
                unhandledExceptionEventArgs.ExceptionObject as Exception);
        }

        internal static void LogUnhandledException(Exception exception)
        {
              throw exception;
        }

        public static string Base64Encode(string plainText)
        {
            return Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(plainText));
        }

        protected override void OnResume()
        {
            base.OnResume();
        }

        public void ShowLoading()
        {
            RunOnUiThread(() =>
            {
                if (_loadingDialog == null)
                {
                    _loadingDialog = new ProgressDialog(this);
                    _loadingDialog.SetMessage("Yükleniyor...");
                    _loadingDialog.SetCancelable(false);
                }
                _loadingDialog.Show();
            });
        }

        public void HideLoading()
        {
            RunOnUiThread(() =>
            {
                if (_loadingDialog != null && _loadingDialog.IsShowing)
                {
                    _loadingDialog.Dismiss();
                }
            });
        }


       

        public void SetCameraPhotoUri(Android.Net.Uri uri)
        {
            CameraPhotoUri = uri;
        }

        public Android.Net.Uri GetCameraPhotoUri()
        {
            return CameraPhotoUri;


        }


        protected override async void OnActivityResult(int requestCode, [GeneratedEnum] Android.App.Result resultCode, Intent intent)
        {
            if (resultCode == Android.App.Result.Ok)
            {
                int height = Resources.DisplayMetrics.HeightPixels;
                int width = Resources.DisplayMetrics.WidthPixels;


                var options = new Android.Graphics.BitmapFactory.Options { InJustDecodeBounds = true };

                using (Android.Graphics.Bitmap boundsOnly = Android.Graphics.BitmapFactory.DecodeFile(cachename, options)) { };

                float imageHeight = options.OutHeight;
                float imageWidth = options.OutWidth;

                int inSampleSize = 1;
                if (imageHeight > height || imageWidth > width)
                {
                    if (imageWidth > imageHeight)
                    {
                        inSampleSize = (int)Math.Round(imageHeight / height);
                    }
                    else
                    {
                        inSampleSize = (int)Math.Round(imageWidth / width);
                    }
                }
                options.InSampleSize = inSampleSize;

                options.InJustDecodeBounds = false;

                try
                {
                    using (var fStream = new FileStream(cachename, FileMode.Open))
                    {
                        using (var bitmap = Android.Graphics.BitmapFactory.DecodeStream(fStream, null, options))
                        {
                            if (bitmap != null)
                            {
                                try
                                {
                                    
                                        using (var stream = new MemoryStream())
                                    {
                                        bitmap.Compress(Android.Graphics.Bitmap.CompressFormat.Png, 100, stream);
                                        byte[] bytes = stream.ToArray();
                                        string base64Photo = Convert.ToBase64String(bytes);

                                        //Dispose of old image
                                        if (File.Exists(cachename))
                                        {
                                            
                                            File.Delete(cachename);
                                        }
                                    }

                                }
                                catch
                                {
                                    GC.Collect();
                                }
                            }
                        }
                        fStream.Close();
                    }

                }
                catch (Exception ex)
                {
                    Android.Util.Log.Error("MainActivity", "Fotoğraf okunamadı: " + ex.Message);
                }


            }
            GC.Collect();
            _resultCallbackValue?.Invoke(requestCode, resultCode, intent);
            base.OnActivityResult(requestCode, resultCode, intent);
          

          
        }

        public void StartActivity(Intent intent, int requestCode, Action<int, Android.App.Result, Intent> resultCallback)
        {
            _resultCallbackValue = resultCallback;
            StartActivityForResult(intent, requestCode);
        }


        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

#if DEBUG
            Android.Webkit.WebView.SetWebContentsDebuggingEnabled(true);
#endif

            var window = this.Window;

            window.AddFlags(Android.Views.WindowManagerFlags.Fullscreen); // Durum çubuğunu gizle

            window.DecorView.SystemUiVisibility = (Android.Views.StatusBarVisibility)(
                Android.Views.SystemUiFlags.LayoutStable |
                Android.Views.SystemUiFlags.LayoutHideNavigation |     // Navigation çubuğunu gizle
                Android.Views.SystemUiFlags.LayoutFullscreen |
                Android.Views.SystemUiFlags.HideNavigation |           // Tam gizleme bayrağı
                Android.Views.SystemUiFlags.Fullscreen |
                Android.Views.SystemUiFlags.ImmersiveSticky            // Kullanıcı dokunmadan yeniden çıkmaz
            );


            var contract = new ActivityResultContracts.StartActivityForResult();
            var callback = new FileChooserCallback(this);

            fileChooserLauncher = RegisterForActivityResult(contract, callback);

            CrossCurrentActivity.Current.Activity = this;
            CrossCurrentActivity.Current.Init(this, savedInstanceState);
        }



        protected override void OnNewIntent(Intent intent)
        {
            base.OnNewIntent(intent);
        }





        Java.IO.File CreateImageFile()
        {
            string timeStamp = DateTime.Now.ToString("yyyyMMdd_HHmmss");
            string imageFileName = "JPEG_" + timeStamp + "_";
            Java.IO.File storageDir = GetExternalFilesDir(Android.OS.Environment.DirectoryPictures);
            return Java.IO.File.CreateTempFile(imageFileName, ".jpg", storageDir);
        }

        private void OpenCamera()
        {
            try
            {
                var photoFile = CreateImageFile();
                if (photoFile != null)
                {
                    var photoUri = AndroidX.Core.Content.FileProvider.GetUriForFile(
                        this,
                        PackageName + ".fileprovider",
                        photoFile);

                    SetCameraPhotoUri(photoUri);

                    var cameraIntent = new Intent(MediaStore.ActionImageCapture);
                    cameraIntent.PutExtra(MediaStore.ExtraOutput, photoUri);
                    cameraIntent.AddFlags(ActivityFlags.GrantReadUriPermission);
                    fileChooserLauncher.Launch(cameraIntent);
                }
                else
                {
                    Android.Widget.Toast.MakeText(this, "Fotoğraf dosyası oluşturulamadı", Android.Widget.ToastLength.Short).Show();
                }
            }
            catch (Exception ex)
            {
                Android.Widget.Toast.MakeText(this, "Kamera açılamadı: " + ex.Message, Android.Widget.ToastLength.Long).Show();
            }
        }

        public bool LaunchCamera(IValueCallback filePathCallback)
        {
            try
            {
                FilePathCallback?.OnReceiveValue(null);
                FilePathCallback = filePathCallback;

                var photoFile = CreateImageFile();
                if (photoFile == null)
                {
                    filePathCallback.OnReceiveValue(null);
                    return false;
                }

                var photoUri = AndroidX.Core.Content.FileProvider.GetUriForFile(
                    this,
                    PackageName + ".fileprovider",
                    photoFile);

                SetCameraPhotoUri(photoUri);

                var cameraIntent = new Intent(MediaStore.ActionImageCapture);
                cameraIntent.PutExtra(MediaStore.ExtraOutput, photoUri);
                cameraIntent.AddFlags(ActivityFlags.GrantReadUriPermission);

                fileChooserLauncher?.Launch(cameraIntent);
                return true;
            }
            catch (Exception ex)
            {
                filePathCallback.OnReceiveValue(null);
                return false;
            }
        }

        public bool LaunchFileChooser(IValueCallback filePathCallback, WebChromeClient.FileChooserParams fileChooserParams)
        {
            try
            {
                FilePathCallback?.OnReceiveValue(null);
                FilePathCallback = filePathCallback;

                var intent = new Intent(Intent.ActionGetContent);
                intent.AddCategory(Intent.CategoryOpenable);
                intent.SetType("*/*");

                if (fileChooserParams.Mode == ChromeFileChooserMode.OpenMultiple)
                {
                    intent.PutExtra(Intent.ExtraAllowMultiple, true);
                }

                var chooserIntent = Intent.CreateChooser(intent, "Dosya Seç");
                fileChooserLauncher?.Launch(chooserIntent);
                return true;
            }
            catch (Exception ex)
            {
                filePathCallback.OnReceiveValue(null);
                return false;
            }
        }

        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Android.Content.PM.Permission[] grantResults)
        {
            base.OnRequestPermissionsResult(requestCode, permissions, grantResults);

            if (requestCode == 1001) // Kamera
            {
                if (grantResults.Length > 0 && grantResults[0] == Android.Content.PM.Permission.Granted)
                {
                    if (PendingFilePathCallback != null && PendingFileChooserParams != null)
                    {
                        var p = PendingFileChooserParams;
                        PendingFileChooserParams = null;

                        if (p.IsCaptureEnabled)
                        {
                            Android.Util.Log.Info("Permissions", "Kamera izni verildi, LaunchCamera çağrılıyor...");
                            LaunchCamera(PendingFilePathCallback);
                        }
                        else
                        {
                            Android.Util.Log.Info("Permissions", "Dosya seçici izni verildi, LaunchFileChooser çağrılıyor...");
                            LaunchFileChooser(PendingFilePathCallback, p);
                        }

                        PendingFilePathCallback = null;
                    }
                }
                else
                {
                    Android.Util.Log.Warn("Permissions", "Kamera izni reddedildi.");

                    // Kullanıcıya açıklayıcı bir uyarı göster
                    Android.Widget.Toast.MakeText(this, "Kamera izni reddedildi.", Android.Widget.ToastLength.Short).Show();

                    // İşlemi iptal et
                    PendingFilePathCallback?.OnReceiveValue(null);
                    PendingFilePathCallback = null;
                    PendingFileChooserParams = null;
                }
            }
        }



    }
}
