/*
 * Declares one method, HandleError, which takes an Exception and returns nothing.
 */
namespace Webview.Services;

public interface IErrorHandler
{
    void HandleError(Exception ex);
}
