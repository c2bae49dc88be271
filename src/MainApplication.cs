/*
 * Android application class whose only job is to build the MAUI app through
 * MauiProgram.CreateMauiApp.
 */
using Android.App;
using Android.OS;
using Android.Runtime;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Hosting;
using Microsoft.Maui.Hosting;

namespace Webview;

[Application]
public class MainApplication : MauiApplication
{
    /// <summary>
    /// The Android runtime needs this handle constructor to create the managed peer.
    /// </summary>
    public MainApplication(IntPtr handle, JniHandleOwnership ownership)
        : base(handle, ownership)
    {

    }

    protected override MauiApp CreateMauiApp() => MauiProgram.CreateMauiApp();
}
