/*
 * Tests MainPage against a running app and its Android WebView. Each test opens the page on the
 * home address through Phone and reaches the native view behind the page's MyWebView handler. The
 * tests check how the view is set up and how the page reacts to each kind of navigation. Any call
 * that touches the view runs on the main thread through Phone.OnMain. Tests poll with Phone.Until,
 * except where they must show that nothing changes.
 */
namespace Webview.Tests;

public class MainPageTests
{
    [Fact]
    public void Shown_GivesTheWebViewMyWebViewHandlerAndItsSetUp()
    {
        var (page, web) = Phone.Open(Phone.Home);
        Assert.IsType<MyWebViewHandler>(page.FindByName<MyWebView>("Wv").Handler);
        Assert.True(web.Settings.JavaScriptEnabled && web.Settings.DomStorageEnabled && web.Settings.SupportZoom() && web.Settings.SupportMultipleWindows());
        Assert.IsType<MyDownloadListener>(web.DownloadListener);
        Assert.IsType<MyJSInterface>(web.JavascriptInterfaces["wx"]);
        Assert.IsType<MyWebChromeClient>(web.WebChromeClient);
        Assert.Equal(Phone.Home, web.Url);
    }

    [Fact]
    public void Navigated_ReadsTheWarningThenInjectsTheNewTabScript()
    {
        var (page, web) = Phone.Open(Phone.Home);
        // The page's first script reads the element's text and the second injects the tab handler,
        // so both ends of Scripts are checked in that order.
        Phone.Until(() => web.Scripts.Count == 2);
        Assert.Equal("$('#mobiluyari').text();", web.Scripts.First());
        Assert.Contains("window.location.href = 'newtab:' + url;", web.Scripts.Last());
        Assert.Same(page, Phone.Window.Page);
    }

    [Fact]
    public void Navigating_NewTabAddress_IsCancelledAndOpenedOutside()
    {
        var (page, web) = Phone.Open(Phone.Home);
        var shown = Phone.Watch();
        Phone.OnMain(() => web.LoadUrl("newtab:http://127.0.0.1:5090/HBYS_WEB/Rapor/7"));
        // The view's address is still the home page, which shows the newtab load was cancelled.
        // The address after the prefix goes to an outside VIEW activity instead.
        Assert.Equal(Phone.Home, web.Url);
        Assert.True(shown("Activity: android.intent.action.VIEW http://127.0.0.1:5090/HBYS_WEB/Rapor/7"));
        Assert.True(Phone.OnMain(page.SendBackButtonPressed));
        Assert.Same(page, Phone.Window.Page);
    }

    [Fact]
    public void Navigating_WebsitesLoginPage_GoesBackToLoginPage_OtherPagesStay()
    {
        var (page, web) = Phone.Open(Phone.Home);
        Phone.OnMain(() => web.LoadUrl("http://127.0.0.1:5090/HBYS_WEB/Hasta/Liste"));
        // This is a fixed wait rather than Until, because the check is that no page change
        // happens, and Until would pass at once.
        Thread.Sleep(1800);
        Assert.Same(page, Phone.Window.Page);

        Phone.OnMain(() => web.LoadUrl("http://127.0.0.1:5090/HBYS_WEB/Giris"));
        Phone.Until(() => Phone.Window.Page is LoginPage);

        (_, web) = Phone.Open(Phone.Home);
        Phone.OnMain(() => web.LoadUrl("http://127.0.0.1:5090/HBYS_WEB/Home/Index?donus=Giris"));
        Phone.Until(() => Phone.Window.Page is LoginPage);
    }
}
