/*
 * Builds the MAUI app with MyWebViewHandler registered as the handler for MyWebView. Before
 * building, a non-empty BIRLIK_API_PATH environment variable replaces LoginPage.BirlikApiPath.
 */
using Microsoft.Maui.Hosting;

namespace Webview;

public static class MauiProgram
{
    public static MauiApp CreateMauiApp()
    {
        var builder = MauiApp.CreateBuilder();
        builder
            .UseMauiApp<App>()
            .ConfigureMauiHandlers(handlers => handlers.AddHandler<MyWebView, MyWebViewHandler>());

        string birlikApiPath = Environment.GetEnvironmentVariable("BIRLIK_API_PATH");
        if (!string.IsNullOrEmpty(birlikApiPath))
            LoginPage.BirlikApiPath = birlikApiPath;

        return builder.Build();
    }
}
