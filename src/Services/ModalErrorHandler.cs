/*
 * Shows each reported exception's message in an "Error" alert on the current Shell. A one-slot
 * semaphore makes the alerts appear one at a time. No alert appears when there is no Shell.
 */
using System;
using System.Threading.Tasks;
using Webview.Utilities;
namespace Webview.Services;

public class ModalErrorHandler : IErrorHandler
{
    public void HandleError(Exception ex)
    {
        // No handler is passed, so an error while showing the alert is dropped.
        DisplayAlertAsync(ex).FireAndForgetSafeAsync();
    }

    readonly SemaphoreSlim _semaphore = new(1, 1);

    async Task DisplayAlertAsync(Exception ex)
    {
        try
        {
            await _semaphore.WaitAsync();
            var shell = Shell.Current;
            if (shell != null)
            {
                await shell.DisplayAlertAsync("Error", ex.Message, "OK");
            }
        }
        finally
        {
            _semaphore.Release();
        }
    }
}
