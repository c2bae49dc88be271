/*
 * Login screen that keeps credentials from earlier sessions, fetches a bearer token and an
 * institution list from a fixed API, and then opens MainPage with a login URL built from the
 * chosen institution. The constructor fills the entries from Preferences and SecureStorage.
 * OnAppearing calls GetTokenAsync(true) before GetKurumListeAsync, because the list request sends
 * the BirlikToken that the token call stores. OnLoginClicked saves the entries back to storage,
 * splits the institution's decoded URL at '&' into a base link and a "k=" id, and replaces the
 * window's page. The static path and token fields are shared by every instance and by the static
 * methods.
 */
using CommunityToolkit.Maui.Core;
using CommunityToolkit.Maui.Views;
using HtmlAgilityPack;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;
using Microsoft.Maui.Storage;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;
using Newtonsoft.Json;
using System.Text;
using System.Net.Http.Headers;

namespace Webview;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class LoginPage : ContentPage
{
    /// <summary>
    /// Base for the token endpoint when birlik is true, and always the base for the
    /// institution-list endpoint. ApiPath is used only when birlik is false and starts empty.
    /// </summary>
    public static string BirlikApiPath = "https://203.0.113.10/MblKlinikMuhendislikBirlik";
    /// <summary>
    /// Set from access_token by GetTokenAsync or GetToken. GetKurumListeAsync adds an Authorization
    /// header only while this is non-empty.
    /// </summary>
    public static string BirlikToken = "";
    public static string Token = "";
    public static string ApiPath = "";

    private bool isPasswordVisible = false;
    private bool isMobilePasswordVisible = false;

    public string installed;
    public string latest;
    /// <summary>
    /// Set for the duration of CheckNeedUpdate, so a second call made while one is running returns
    /// false at once instead of fetching again.
    /// </summary>
    private bool _lockCheckUpdates;
    public List<KurumUrlVer> Kurumlar { get; set; }

    public Xamarin.Essentials.Location location { get; set; }

    public LoginPage(string errorMessage = "")
    {
        InitializeComponent();
        try
        {
            if (errorMessage != "")
            {
                // The alert is queued through the Dispatcher so it runs after construction. Both
                // the literal and the JSON-escaped form of the break tag become newlines.
                Dispatcher.Dispatch(() => DisplayAlert("Hata", errorMessage.Replace("<br/>", Environment.NewLine).Replace(@"\u003Cbr/>", Environment.NewLine), "Tamam"));
            }
            string user = Preferences.Get("USER", "");
            // .Result blocks until the secure value is read, and a missing key gives null, which
            // becomes "".
            string password = SecureStorage.GetAsync("PASS").Result ?? "";
            string mobilePassword = SecureStorage.GetAsync("WEB_PASS").Result ?? "";
            string kurumkodu = Preferences.Get("KURUM_KODU", "");
            // The entries are filled only when all four stored values are non-empty. A saved user
            // with no KURUM_KODU leaves every field blank.
            if (user != "" && password != "" && mobilePassword != "" && kurumkodu != "")
            {
                try
                {
                    userEntry.Text = user;
                    passwordEntry.Text = password;
                    mobilePasswordEntry.Text = mobilePassword;
                }
                catch (Exception ex)
                {
                    DisplayAlert("hata", ex.Message, "Tamam");

                }
            }
        }
        catch (Exception ex)
        {
            DisplayAlert("Hata", ex.Message, "Tamam");
        }


    }
    /// <summary>
    /// Encodes the UTF-8 bytes as Base64; for example "ab" gives bytes 0x61 0x62, which encode to
    /// "YWI=".
    /// </summary>
    private string Base64Encode(string plainText)
    {
        return System.Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(plainText));
    }

    /// <summary>
    /// IsPassword is always the inverse of the visibility flag, and the icon shows visibility.png
    /// while the text is readable.
    /// </summary>
    private void OnPasswordToggleClicked(object sender, EventArgs e)
    {
        isPasswordVisible = !isPasswordVisible;
        passwordEntry.IsPassword = !isPasswordVisible;
        togglePwBtn.Source = isPasswordVisible ? "visibility.png" : "eye.png";
    }

    private void OnMobilePasswordToggleClicked(object sender, EventArgs e)
    {
        isMobilePasswordVisible = !isMobilePasswordVisible;
        mobilePasswordEntry.IsPassword = !isMobilePasswordVisible;
        toggleMpPwBtn.Source = isMobilePasswordVisible ? "visibility.png" : "eye.png";
    }

    /// <summary>
    /// Returns true only when the installed and remote version strings are both non-empty and
    /// differ. Offline, locked, non-Android or failed runs leave remote as "" and return false. The
    /// test is plain string inequality, so "1.10" against "1.9" returns true whichever is newer.
    /// </summary>
    [Obsolete]
    public async Task<bool> CheckNeedUpdate()
    {
        // Check if there is a new version available
        string remote = "";

        if ((Xamarin.Essentials.Connectivity.NetworkAccess != Xamarin.Essentials.NetworkAccess.Internet) || _lockCheckUpdates)
            return false;
        _lockCheckUpdates = true;
        try
        {
            using HttpClient client = new HttpClient();
            // ORs the TLS flags into the process-wide ServicePointManager setting rather than into
            // this client alone.
            ServicePointManager.SecurityProtocol |= SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;
            if (Device.RuntimePlatform == "Android")
            {
                var appId = "YOUR_APP_ID";
                var uri = new Uri("https://play.google.com/store/apps/details?id=" + appId + "&hl=en");

                using var webpageContent = await client.GetAsync(uri).ConfigureAwait(false);

                var response = await webpageContent.Content.ReadAsStringAsync().ConfigureAwait(false);
                var doc = new HtmlAgilityPack.HtmlDocument();
                doc.LoadHtml(response);

                // Takes the last script element whose text contains the fixed marker, strips the
                // callback wrapper to leave JSON, and parses it. If no script matches, Last()
                // throws and the empty catch leaves remote empty.
                dynamic metaTags = JsonConvert.DeserializeObject(
                     doc.DocumentNode.Descendants().Where(
                         n => n.Name == "script" && n.InnerText.Contains("PEGI 3")
                     ).ToArray().Last().InnerText.Replace("AF_initDataCallback(", "").Replace(");", "")
                );

                // Only the third entry of data[1] (counter 2) is used. That entry is itself JSON
                // text, so it is parsed a second time and the version is read at [140][0][0][0]
                // with braces removed.
                int counter = 0;
                foreach (dynamic datax in metaTags.data[1])
                {
                    if (counter == 2)
                    {
                        var data1 = JsonConvert.DeserializeObject(datax.ToString());
                        var strx = data1[140][0][0][0];
                        remote = strx.ToString().Replace("{", "").Replace("}", "");
                        break;
                    }
                    counter++;
                }
            }
        }
        catch (Exception)
        {
        }
        finally
        {
            // Releasing the lock here means a thrown exception cannot block later checks.
            _lockCheckUpdates = false;
        }

        string installedVersion = AppInfo.Current.VersionString;

        return installedVersion != "" && remote != "" && installedVersion != remote;
    }

    /// <summary>
    /// Posts a password-grant form to the base path plus "/token", stores access_token in
    /// BirlikToken or Token, and returns the parsed object. A non-success status is thrown and then
    /// rewrapped by the catch, so the caller sees "Token alma hatası: Token alma başarısız: "
    /// followed by the status code.
    /// </summary>
    public static async Task<object> GetTokenAsync(bool birlik)
    {
        dynamic responseObject = null;
        var handler = new HttpClientHandler();
        using (var client = new HttpClient(handler))
        {
            try
            {
                // BaseAddress holds the full token URL, and the POST below targets that same
                // string.
                client.BaseAddress = new Uri((birlik ? BirlikApiPath : ApiPath) + "/token");
                var formContent = new FormUrlEncodedContent(new List<KeyValuePair<string, string>>
            { new KeyValuePair<string, string>("grant_type", "password"),
              new KeyValuePair<string, string>("username", "YOUR_API_USERNAME"),
              new KeyValuePair<string, string>("password", "")});
                formContent.Headers.ContentType = new MediaTypeHeaderValue("application/x-www-form-urlencoded") { CharSet = "UTF-8" };

                // Turning off Expect: 100-continue sends the form body without waiting for an
                // interim reply.
                client.DefaultRequestHeaders.ExpectContinue = false;
                client.DefaultRequestHeaders.CacheControl = new CacheControlHeaderValue { NoCache = true };

                HttpResponseMessage response = await client.PostAsync(client.BaseAddress.ToString(), formContent);

                if (response.IsSuccessStatusCode)
                {
                    responseObject = JsonConvert.DeserializeObject<dynamic>(await response.Content.ReadAsStringAsync());
                    if (birlik)
                        BirlikToken = responseObject.access_token;
                    else
                        Token = responseObject.access_token;


                }
                else
                    throw new Exception("Token alma başarısız: " + response.StatusCode);
            }
            catch (Exception x)
            {
                throw new Exception("Token alma hatası: " + (x.InnerException?.Message ?? x.Message), x);
            }
        }
        return responseObject;

    }

    /// <summary>
    /// Blocking counterpart of GetTokenAsync that waits on .Result. It sends no Cache-Control
    /// header and wraps failures by direct concatenation, so a bad status produces "Token Alma
    /// BaşarısızToken Alma Başarısız". The finally disposes the client on every path.
    /// </summary>
    public static dynamic GetToken(bool birlik)
    {
        dynamic responseObject = null;
        HttpClient client = new HttpClient();
        try
        {
            client.BaseAddress = new Uri(string.Format("{0}/{1}", (birlik ? BirlikApiPath : ApiPath), "token"));
            HttpContent formContent = new FormUrlEncodedContent(new List<KeyValuePair<string, string>>
            { new KeyValuePair<string, string>("grant_type", "password"),
              new KeyValuePair<string, string>("username", "YOUR_API_USERNAME"),
              new KeyValuePair<string, string>("password", "")});
            formContent.Headers.ContentType = new MediaTypeHeaderValue("application/x-www-form-urlencoded");
            formContent.Headers.ContentType.CharSet = "UTF-8";

            client.DefaultRequestHeaders.ExpectContinue = false;

            HttpResponseMessage response = client.PostAsync(client.BaseAddress.ToString(), formContent).Result;

            if (response.IsSuccessStatusCode)
            {
                responseObject = JsonConvert.DeserializeObject<dynamic>(response.Content.ReadAsStringAsync().Result);
                if (birlik)
                    BirlikToken = responseObject.access_token;
                else
                    Token = responseObject.access_token;
            }
            else
            {
                throw new Exception("Token Alma Başarısız");
            }
            client.Dispose();
            return responseObject;
        }
        catch (Exception x)
        {
            throw new Exception("Token Alma Başarısız" + x.Message);
        }
        finally
        {
            client.Dispose();
        }
    }
    /// <summary>
    /// Because this is async void, nothing awaits it, and the local catch is what keeps token and
    /// list failures from escaping as unhandled exceptions.
    /// </summary>
    protected override async void OnAppearing()
    {
        base.OnAppearing();

        try
        {
            // Token al
            await GetTokenAsync(true);

            // Kurum listesi al
            ApiResponse<KurumUrlVer> response = await GetKurumListeAsync("");
            // "1" is the success code. The picker is bound to the list, and the saved institution
            // is selected again by MBL_UYGULAMA_URL_LINK_ID. If no item matches, FirstOrDefault
            // gives null and nothing is selected.
            if (response.SONUC_KODU == "1" && response.SONUC_LISTE != null)
            {
                Kurumlar = response.SONUC_LISTE;
                kurumPicker.ItemsSource = Kurumlar;

                // Kurum listesine göre dolgu yap
                string kurumkodu = Preferences.Get("KURUM_KODU", "");
                if (kurumkodu != "")
                    kurumPicker.SelectedItem = Kurumlar.Where(a => a.MBL_UYGULAMA_URL_LINK_ID == kurumkodu).FirstOrDefault();

            }
            else
            {
                await DisplayAlert("Hata", "Kurum listesi alınamadı: " + response.SONUC_MESAJI, "Tamam");
            }
        }
        catch (Exception ex)
        {
            await DisplayAlert("Hata", "Beklenmeyen bir hata oluştu:\n" + ex.Message, "Tamam");
        }
    }


    /// <summary>
    /// Runs the same token and list sequence as OnAppearing but reports each step in an alert. It
    /// loads the picker only when the list is non-empty.
    /// </summary>
    private async Task TestKurumYuklemeAsync()
    {
        try
        {
            // Token al
            var tokenResult = await GetTokenAsync(true);

            // A returned object without an access token leaves BirlikToken empty, which is caught
            // here before the list call.
            if (tokenResult == null || string.IsNullOrEmpty(BirlikToken))
            {
                await DisplayAlert("Hata", "Token alınamadı.", "Tamam");
                return;
            }
            // Kurum listesi al
            var kurumResponse = await GetKurumListeAsync("");

            if (kurumResponse == null)
            {
                await DisplayAlert("Hata", "Kurum yanıtı null geldi.", "Tamam");
                return;
            }

            await DisplayAlert("uyarı ", "📦 SONUC_KODU: " + kurumResponse.SONUC_KODU, "Tamam");
            await DisplayAlert("uyarı ", "📦 SONUC_MESAJI: " + kurumResponse.SONUC_MESAJI, "Tamam");
            await DisplayAlert("uyarı ", $"📦 Kurum sayısı: {kurumResponse.SONUC_LISTE?.Count ?? 0}", "Tamam");

            if (kurumResponse.SONUC_KODU == "1" && kurumResponse.SONUC_LISTE != null && kurumResponse.SONUC_LISTE.Any())
            {
                Kurumlar = kurumResponse.SONUC_LISTE;
                kurumPicker.ItemsSource = Kurumlar;
                await DisplayAlert("Uyarı", "Kurumlar picker'a yüklendi.", "Tamam");
            }
            else
            {
                await DisplayAlert("Uyarı", "Kurum listesi boş veya geçersiz.", "Tamam");
            }
        }
        catch (Exception ex)
        {
            await DisplayAlert("Hata", "Beklenmeyen hata: " + ex.Message, "Tamam");
        }
    }

    /// <summary>
    /// HTTP and parse failures are turned into a result instead of being thrown. Every failure path
    /// returns SONUC_KODU "0" with an empty list. On success, missing fields fall back to defaults;
    /// for example a body of "null" deserializes to null and yields code "0" with message "Boş
    /// yanıt". A non-success status always reports the token message, whatever the actual status.
    /// </summary>
    public static async Task<ApiResponse<KurumUrlVer>> GetKurumListeAsync(string SKRS_KURUM_KODU)
    {

        ApiResponse<KurumUrlVer> response = new ApiResponse<KurumUrlVer>();
        var handler = new HttpClientHandler();

        HttpClient client = new HttpClient(handler);

        try
        {
            // The list endpoint always uses BirlikApiPath, regardless of which token was fetched.
            client.BaseAddress = new Uri(BirlikApiPath + "/api/KurumUrlVer");

            client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
            if (!String.IsNullOrEmpty(BirlikToken))
                client.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", BirlikToken);

            client.DefaultRequestHeaders.CacheControl = new CacheControlHeaderValue
            {
                NoCache = true
            };

            // The anonymous object serializes with its member names, e.g.
            // {"SKRS_KURUM_KODU":"","KOORDINAT":"AKSARAY","ISLEM_ID":1} when called with "".
            var json = new { SKRS_KURUM_KODU, KOORDINAT = "AKSARAY", ISLEM_ID = 1 };
            var content = new StringContent(JsonConvert.SerializeObject(json), Encoding.UTF8, "application/json");
            HttpResponseMessage httpResponse = await client.PostAsync(client.BaseAddress.ToString(), content);



            if (httpResponse.IsSuccessStatusCode)
            {
                KurumUrlVerSonuc kurumSonuc = JsonConvert.DeserializeObject<KurumUrlVerSonuc>(await httpResponse.Content.ReadAsStringAsync());

                response = new ApiResponse<KurumUrlVer>
                {
                    SONUC_KODU = kurumSonuc?.SonucKod ?? "0",
                    SONUC_MESAJI = kurumSonuc?.SonucMsg ?? "Boş yanıt",
                    SONUC_LISTE = kurumSonuc?.SonucListe ?? new List<KurumUrlVer>()
                };
            }
            else
            {
                response = new ApiResponse<KurumUrlVer>
                {
                    SONUC_LISTE = new List<KurumUrlVer>(),
                    SONUC_KODU = "0",
                    SONUC_MESAJI = "Token Alma Başarısız"
                };
            }
        }
        catch (Exception x)
        {
            response = new ApiResponse<KurumUrlVer>
            {
                SONUC_LISTE = new List<KurumUrlVer>(),
                SONUC_KODU = "0",
                SONUC_MESAJI = "Hata: " + x.Message
            };
        }
        finally
        {
            client.Dispose();
        }

        return response;
    }


    /// <summary>
    /// A cast failure is swallowed, and a null selection returns without navigating. The text
    /// before the first '&amp;' is the base link, so "base&amp;k=5" leads to
    /// "base/Giris/SifremiUnuttum".
    /// </summary>
    private void OnForgotPasswordTapped(object sender, EventArgs e)
    {
        KurumUrlVer kurum = new KurumUrlVer();
        try
        {
            kurum = (KurumUrlVer)kurumPicker.SelectedItem;
        }
        catch
        {

        }
        if (kurum == null)
            return;
        string link = kurum.KURUM_URL_DECODED.Split('&')[0];

        string url = link + "/Giris/SifremiUnuttum";
        MainPage main = new MainPage(url);
        // Replacing the first window's root page, rather than pushing, leaves no LoginPage on a
        // back stack.
        Microsoft.Maui.Controls.Application.Current.Windows[0].Page = main;

    }
    private async void OnLoginClicked(object sender, EventArgs e)
    {
        KurumUrlVer kurum = new KurumUrlVer();
        try
        {
            kurum = (KurumUrlVer)kurumPicker.SelectedItem;
        }
        catch
        {

        }
        // Only null is rejected here; empty entries pass and are saved.
        if (userEntry.Text != null && passwordEntry.Text != null && mobilePasswordEntry.Text != null && kurum != null)
        {
            Preferences.Set("USER", userEntry.Text.Trim());
            // Passwords go to SecureStorage, and the same keys are then removed from plain
            // Preferences so no copy remains there.
            await SecureStorage.SetAsync("PASS", passwordEntry.Text.Trim());
            await SecureStorage.SetAsync("WEB_PASS", mobilePasswordEntry.Text.Trim());
            Preferences.Remove("PASS");
            Preferences.Remove("WEB_PASS");
            Preferences.Set("KURUM_KODU", kurum.MBL_UYGULAMA_URL_LINK_ID);

            string link = kurum.KURUM_URL_DECODED.Split('&')[0];
            // Requires at least one '&' in the decoded URL. For "base&k=42" the link is "base" and
            // kurumid is "42".
            string kurumid = kurum.KURUM_URL_DECODED.Split('&')[1].Replace("k=", "");

            string url = link + "/giris/KullaniciGirisMobile?param=";
            // The user name and passwords are escaped, so a user "a b" becomes "u=a%20b". The
            // kurumid is appended as is.
            string parametre = "u=" + Uri.EscapeDataString(userEntry.Text.Trim()) + "&p=" + Uri.EscapeDataString(passwordEntry.Text.Trim()) + "&wp=" + Uri.EscapeDataString(mobilePasswordEntry.Text) + "&kid=" + kurumid;
            url += parametre;
            MainPage main = new MainPage(url);
            Microsoft.Maui.Controls.Application.Current.Windows[0].Page = main;
        }
        else
        {
            await DisplayAlert("Hata", "Lütfen Tüm Alanları Doldurunuz!", "Tamam");
        }
    }
}
