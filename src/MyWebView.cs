/*
 * Declares a WebView subclass that adds no members of its own.
 */
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;

namespace Webview
{
    public class MyWebView : WebView
    {
    }
}
