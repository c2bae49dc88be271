/*
 * Awaits a task without blocking the caller and passes any exception to the optional handler. With
 * no handler, the exception is dropped.
 */
using Android.OS;
using Webview.Services;

namespace Webview.Utilities;
public static class TaskUtilities
{
    public static async void FireAndForgetSafeAsync(this Task task, IErrorHandler? handler = null)
    {
        try
        {
            await task;
        }
        catch (Exception ex)
        {
            handler?.HandleError(ex);
        }
    }
}
