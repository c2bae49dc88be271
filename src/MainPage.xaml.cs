/*
 * Hosts the web view and reacts to its navigation. Once the native view is attached, the page sets
 * a chrome client and rebuilds the start URL with a Base64 payload that carries stored coordinates
 * and the device Android ID. After each load it checks the page for a login warning and, if one is
 * found, swaps the app's main page to LoginPage. Otherwise it injects a script that turns
 * new-window requests into a newtab: prefix, which Wv_Navigating catches and opens outside the
 * app.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Text.Json;
using CommunityToolkit.Maui.Views;
using Microsoft.Maui.ApplicationModel;

using Microsoft.Maui.Storage;
using Android.Provider;
using System.Threading.Tasks;
using CommunityToolkit.Maui;
using Microsoft.Data.Sqlite;

namespace Webview;

public partial class MainPage : ContentPage
{
    public static int visited = 0;
    public static int visited2 = 0;

    public MainPage(string Url)
    {
        InitializeComponent();


        // The native Android WebView exists only after the handler is attached, so client setup
        // and the first Source assignment wait for this event.
        Wv.HandlerChanged += async (s, e) =>
        {
            if (Wv.Handler?.PlatformView is Android.Webkit.WebView nativeWebView &&
                Platform.CurrentActivity is MainActivity mainActivity)
            {
                nativeWebView.SetWebChromeClient(new MyWebChromeClient(mainActivity, Url));


                string[] parts = Url.Split("param=");
                if (parts.Length < 2)
                {
                    Wv.Source = Url;
                    return;
                }

                string androidId = Settings.Secure.GetString(mainActivity.ContentResolver, Settings.Secure.AndroidId);

                // The text after the marker is extended and Base64-encoded, so "x1" becomes the
                // encoding of "x1&lat=<LANGX>&lon=<LONGX>&rtoken=<id>". A missing preference gives
                // an empty value.
                Wv.Source = parts[0] + "param=" + Base64Encode(parts[1] + "&lat=" + Preferences.Get("LANGX", "") + "&lon=" + Preferences.Get("LONGX", "") + "&rtoken=" + androidId);
            }

        };
    }


    /// <summary>
    /// Encodes the UTF-8 bytes in standard Base64; for example, "ab" becomes "YWI=".
    /// </summary>
    private string Base64Encode(string plainText)
    {
        return Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(plainText));
    }


    protected override async void OnDisappearing()
    {
        base.OnDisappearing();
    }


    private async Task<string> DetectClick(string controlId)
    {
        return await Wv.EvaluateJavaScriptAsync(
                "$('#do_login').click(function(){    }); ");
    }
    /// <summary>
    /// Reads the text of the element with id mobiluyari through jQuery, so the loaded page must
    /// provide $ to get a result.
    /// </summary>
    private async Task<string> GetTextFromDivAsync(string Class)
    {
        return await Wv.EvaluateJavaScriptAsync(
       "$('#mobiluyari').text();");
    }


    private async Task<string> GetValueFromTextbox(string controlId)
    {
        return await Wv.EvaluateJavaScriptAsync(
            "document.getElementById('" + controlId + "').value;");
    }


    private async Task<string> SetValueTextbox(string controlId, string val)
    {
        return await Wv.EvaluateJavaScriptAsync(
            "document.getElementById('" + controlId + "').value='" + val + "';");
    }

    private async Task<string> TriggerClick(string controlId, string val)
    {
        try
        {
            return await Wv.EvaluateJavaScriptAsync(
                "" 
           );
        }
        catch (Exception ex)
        {
            // Görünür değilse veya hata olursa yoksay
            return null;
        }
    }

    /// <summary>
    /// Sets the overlay on the main thread, so this method and HideLoading can be called from any
    /// thread.
    /// </summary>
    public void ShowLoading()
    {
        MainThread.BeginInvokeOnMainThread(() =>
        {
            loadingOverlay.IsVisible = true;
        });
    }

    public void HideLoading()
    {
        MainThread.BeginInvokeOnMainThread(() =>
        {
            loadingOverlay.IsVisible = false;
        });
    }


    protected override bool OnBackButtonPressed()
    {
        // Reporting the press as handled keeps the user on this page, and web history is not
        // walked back either.
        return true; // sistem geri tuşunu engeller
    }


    /// <summary>
    /// Waits 1.5 s for the page to fill the warning element and checks it. Only when no login
    /// warning is found does it wait 200 ms more and inject the new-tab script.
    /// </summary>
    private async void Wv_Navigated(object sender, WebNavigatedEventArgs e)
    {
        try
        {
            if (Wv.Handler?.PlatformView == null)
                return;

            try
            {
                await Task.Delay(1500);

                string warning = await GetTextFromDivAsync("");
                // This is a case-sensitive substring test; any of the four words replaces the
                // whole app page with a LoginPage that receives the warning text.
                if (warning.Contains("Giriş") || warning.Contains("Hata") || warning.Contains("Kullanıcı") || warning.Contains("Şifre"))
                { 
                    Application.Current.MainPage = new LoginPage(warning);
                    return;
                }
            }
            catch
            {
            }


            await Task.Delay(200);

            try
            {
                // Each load starts a fresh script context, so the overrides are injected again
                // every time. The capture-phase listener sees _blank anchors before the page's own
                // handlers, and the returned status string is not read.
                string js = @"
(function(){
    try {
        // 1) window.open override: yeni sekme açma isteğini newtab: prefix ile yönlendir
        window.open = function(url, target) {
            try {
                if (target && target.toLowerCase() === '_blank') {
                    window.location.href = 'newtab:' + url;
                } else {
                    window.location.href = url;
                }
            } catch(e) {
                // fallback
                window.location.href = url;
            }
        };

        // 2) anchor'ları yakala (dinamik eklenenleri de kapsar)
        document.addEventListener('click', function(ev){
            var a = ev.target.closest('a');
            if (!a) return;
            var tgt = a.getAttribute('target');
            if (tgt && tgt.toLowerCase() === '_blank') {
                ev.preventDefault();
                window.location.href = 'newtab:' + a.href;
            }
        }, true);

        return 'inject-ok';
    } catch(err) {
        return 'inject-err:' + err.toString();
    }
})();
";


               
                await Wv.EvaluateJavaScriptAsync(js);
            }
            catch (Exception ex)
            {
            }
        }
        catch (Exception ex)
        {
            await DisplayAlert("hata1", ex.Message, "tamam");
        }
    }



    private async void Wv_Navigating(object sender, WebNavigatingEventArgs e)
    {
        try
        {
            if (Wv.Handler?.PlatformView == null)
                return;



            if (string.IsNullOrEmpty(e.Url)) return;

            // JS tarafından gönderilen özel scheme'i şimdi yakalarsak tetiklenmez
            if (e.Url.StartsWith("newtab:", StringComparison.OrdinalIgnoreCase))
            {
                e.Cancel = true; // WebView kendisi açmasın
                var realUrl = e.Url.Substring("newtab:".Length);

                try
                {
                    // Varsayılan tarayıcıda aç
                    Launcher.OpenAsync(realUrl);
                }
                catch 
                {
                }

                return;
            }
            var segments = e.Url.Split("/");
            if ((e.Url.Contains("Index") && (e.Url.Contains("Giris"))) || ( e.Url.Contains("index") && (e.Url.Contains("Giris") ) || ( e.Url.Contains("index") && (e.Url.Contains("giris"))))
                || (segments[segments.Length - 1]== "Giris" && segments[segments.Length-2]=="HBYS_WEB"))
            {
                try
                {
                    // Navigation is not cancelled here; after 1.5 s the main page is replaced by a
                    // LoginPage with empty warning text.
                    await Task.Delay(1500);

                    var loginPage = new LoginPage("");
                   
                    await MainThread.InvokeOnMainThreadAsync(() =>
                    {
                        Application.Current.MainPage = loginPage;
                    });

                }
                catch (Exception ex)
                {
                    await DisplayAlert("url", ex.Message, "tamam");
                }
            }
        }
        catch (Exception ex)
        {
            await DisplayAlert("hata2", ex.Message, "tamam");
        }
    }

}
