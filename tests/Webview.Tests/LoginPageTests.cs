using System.Reflection;
using System.Text;
using System.Text.Json.Nodes;
using Android.Provider;
using Microsoft.Maui.Storage;

namespace Webview.Tests;

public class LoginPageTests
{
    static Entry Field(Page page, string name) => page.FindByName<Entry>(name);

    static Picker Institutions(LoginPage page)
    {
        var picker = page.FindByName<Picker>("kurumPicker");
        // The picker's ItemsSource stays null until the institution list has come back from the
        // API, so callers wait for it before picking.
        Phone.Until(() => picker.ItemsSource != null);
        return picker;
    }

    static LoginPage Fill(string? password)
    {
        var page = Phone.Show(() => new LoginPage());
        var picker = Institutions(page);
        Phone.OnMain(() =>
        {
            Field(page, "userEntry").Text = "ali ";
            Field(page, "passwordEntry").Text = "1234";
            Field(page, "mobilePasswordEntry").Text = password;
            picker.SelectedIndex = 0;
        });
        return page;
    }

    static void Press(Page page, string text) =>
        Phone.OnMain(() => ((IButton)page.GetVisualTreeDescendants().OfType<Button>().Single(b => b.Text == text)).Clicked());

    [Fact]
    public void SavedLogin_FillsTheFieldsAndInstitution_OnlyWhenAllFourAreSaved()
    {
        var page = Phone.Show(() =>
        {
            Preferences.Set("USER", "ayse");
            SecureStorage.SetAsync("PASS", "s1").Wait();
            SecureStorage.SetAsync("WEB_PASS", "m1").Wait();
            Preferences.Set("KURUM_KODU", "102");
            return new LoginPage();
        });
        Assert.Equal(["ayse", "s1", "m1"], new[] { "userEntry", "passwordEntry", "mobilePasswordEntry" }.Select(name => Field(page, name).Text));
        // The saved KURUM_KODU is matched against the institutions' MBL_UYGULAMA_URL_LINK_ID, and
        // can only be selected once the list has loaded.
        Phone.Until(() => (Institutions(page).SelectedItem as KurumUrlVer)?.MBL_UYGULAMA_URL_LINK_ID == "102");

        SecureStorage.Remove("WEB_PASS");
        var empty = Phone.OnMain(() => new LoginPage());
        Assert.All(new[] { "userEntry", "passwordEntry", "mobilePasswordEntry" }, name => Assert.Null(Field(empty, name).Text));
    }

    [Fact]
    public void InstitutionList_RefusedTokenAndFailedList_ShowTheirAlerts()
    {
        string original = File.ReadAllText(Phone.Data);
        try
        {
            var shown = Phone.Watch();
            var data = JsonNode.Parse(original)!;
            data["Hesaplar"] = new JsonArray();
            File.WriteAllText(Phone.Data, data.ToJsonString());
            Phone.Show(() => new LoginPage());
            Phone.Until(() => shown("Alert: Hata: Beklenmeyen bir hata oluştu:\nToken alma hatası: Token alma başarısız: BadRequest"));

            data = JsonNode.Parse(original)!;
            data["Kurumlar"] = new JsonArray();
            File.WriteAllText(Phone.Data, data.ToJsonString());
            Phone.Show(() => new LoginPage());
            Phone.Until(() => shown("Alert: Hata: Kurum listesi alınamadı: Kurum bulunamadı."));
        }
        finally
        {
            File.WriteAllText(Phone.Data, original);
        }
    }

    [Fact]
    public async Task GetToken_GetsATokenThatTheListAccepts()
    {
        LoginPage.BirlikToken = "";
        LoginPage.GetToken(true);
        var list = await LoginPage.GetKurumListeAsync("");
        Assert.Equal(("1", 2), (list.SONUC_KODU, list.SONUC_LISTE.Count));
    }

    [Fact]
    public void EyeButtons_EachFlipsItsOwnFieldAndIcon()
    {
        var page = Phone.OnMain(() => new LoginPage());
        void Click(string button) => Phone.OnMain(() => ((IButton)page.FindByName<ImageButton>(button)).Clicked());
        string Icon(string button) => ((FileImageSource)page.FindByName<ImageButton>(button).Source).File;

        // Both fields start masked with eye.png; this click unmasks only the password field and
        // puts visibility.png on its own button, and the next two clicks unmask the mobile field
        // and mask the password field again.
        Click("togglePwBtn");
        Assert.Equal((false, "visibility.png", true, "eye.png"), (Field(page, "passwordEntry").IsPassword, Icon("togglePwBtn"), Field(page, "mobilePasswordEntry").IsPassword, Icon("toggleMpPwBtn")));
        Click("toggleMpPwBtn");
        Click("togglePwBtn");
        Assert.Equal((true, "eye.png", false, "visibility.png"), (Field(page, "passwordEntry").IsPassword, Icon("togglePwBtn"), Field(page, "mobilePasswordEntry").IsPassword, Icon("toggleMpPwBtn")));
    }

    [Fact]
    public void Login_SavesTheFieldsAndOpensTheInstitutionsLoginAddress()
    {
        // A password left in Preferences must be emptied by the login, while both passwords are
        // expected in SecureStorage instead.
        Preferences.Set("PASS", "eski");
        Press(Fill("56&7+8#"), "Giriş Yap");
        var web = Phone.WebView(Phone.Window.Page!);
        Phone.Until(() => web.Url != null);
        string[] url = web.Url!.Split("param=");
        Assert.Equal("http://127.0.0.1:5090/HBYS_WEB/giris/KullaniciGirisMobile?", url[0]);
        string androidId = Settings.Secure.GetString(Phone.Activity.ContentResolver, Settings.Secure.AndroidId)!;
        // The query after param= is Base64; in it the user name comes without the field's trailing
        // space, the mobile password's &, + and # are percent-encoded so they can't split or alter
        // the query, lat and lon are empty and rtoken is the device's Android ID.
        Assert.Equal("u=ali&p=1234&wp=56%267%2B8%23&kid=12&lat=&lon=&rtoken=" + androidId, Encoding.UTF8.GetString(Convert.FromBase64String(url[1])));
        Assert.Equal(["ali", "101", "", ""], new[] { "USER", "KURUM_KODU", "PASS", "WEB_PASS" }.Select(key => Preferences.Get(key, "")));
        Assert.Equal(["1234", "56&7+8#"], new[] { "PASS", "WEB_PASS" }.Select(key => SecureStorage.GetAsync(key).Result));
    }

    [Fact]
    public void Login_WithAnEmptyField_AlertsAndStays()
    {
        var shown = Phone.Watch();
        var page = Fill(null);
        Press(page, "Giriş Yap");
        Phone.Until(() => shown("Alert: Hata: Lütfen Tüm Alanları Doldurunuz!"));
        Assert.Same(page, Phone.Window.Page);
    }

    [Fact]
    public void ForgotPassword_OpensTheInstitutionsPage_OnlyWithAnInstitutionChosen()
    {
        var page = Phone.Show(() => new LoginPage());
        var picker = Institutions(page);
        var label = page.GetVisualTreeDescendants().OfType<Label>().Single(l => l.Text == "Şifremi Unuttum");
        var tap = typeof(TapGestureRecognizer).GetMethod("SendTapped", BindingFlags.Instance | BindingFlags.NonPublic)!;
        void Tap() => Phone.OnMain(() => tap.Invoke(label.GestureRecognizers[0], [label, null]));

        // With no institution chosen the tap must leave the login page in place.
        Phone.OnMain(() => picker.SelectedItem = null);
        Tap();
        Assert.Same(page, Phone.Window.Page);

        // With the second institution chosen the tap is expected to open that institution's
        // forgot-password address, here on port 5091.
        Phone.OnMain(() => picker.SelectedIndex = 1);
        Tap();
        var web = Phone.WebView(Phone.Window.Page!);
        Phone.Until(() => web.Url == "http://127.0.0.1:5091/HBYS_WEB/Giris/SifremiUnuttum");
    }

    [Fact]
    public void WebError_IsAlertedWithItsLineBreaks()
    {
        var shown = Phone.Watch();
        Phone.Show(() => new LoginPage("Kullanıcı bulunamadı<br/>Şifre hatalı\\u003Cbr/>Tekrar deneyin"));
        Phone.Until(() => shown($"Alert: Hata: Kullanıcı bulunamadı{Environment.NewLine}Şifre hatalı{Environment.NewLine}Tekrar deneyin"));
    }
}
