/*
 * Checks the state that Phone's static setup leaves behind, plus two shared helpers. That setup
 * has already started the app and waited for the login page's institutions, so the first test
 * compares names from the served data file.
 */
using Plugin.CurrentActivity;
using Webview.Models;
using Webview.Services;
using Webview.Utilities;

namespace Webview.Tests;

public class StartTests
{
    [Fact]
    public void Start_ShowsLoginPageWithTheServersInstitutions()
    {
        var picker = Phone.StartPage.FindByName<Picker>("kurumPicker");
        Phone.Until(() => picker.ItemsSource != null);
        Assert.Equal(["Aksaray Eğitim ve Araştırma Hastanesi", "Ortaköy Devlet Hastanesi"], ((List<KurumUrlVer>)picker.ItemsSource).Select(k => k.KURUM_ADI));
        Assert.True(Phone.Activity.Window.Flags.HasFlag(Android.Views.WindowManagerFlags.Fullscreen));
        Assert.NotNull(Phone.Activity.fileChooserLauncher);
        Assert.Same(Phone.Activity, CrossCurrentActivity.Current.Activity);
    }

    [Fact]
    public void FireAndForgetSafeAsync_ModalErrorHandlerShowsTheFailureOnTheShell()
    {
        var shown = Phone.Watch();
        Phone.OnMain(() =>
        {
            // A Shell is set as the window's page first, because the failure alert is expected to
            // appear on it.
            Phone.Window.Page = new Shell();
            Task.FromException(new InvalidOperationException("Bağlantı koptu")).FireAndForgetSafeAsync(new ModalErrorHandler());
        });
        // Until polls for the alert because the failed task is fire-and-forget, so the alert may
        // appear after OnMain returns.
        Phone.Until(() => shown("Alert: Error: Bağlantı koptu"));
    }

    [Fact]
    public void IsNullOrNew_IsTrueForNoProjectAndAnUnsavedOne()
    {
        Assert.True(((Project?)null).IsNullOrNew());
        Assert.True(new Project().IsNullOrNew());
        // A project with an ID set does not count as new.
        Assert.False(new Project { ID = 3 }.IsNullOrNew());
    }
}
