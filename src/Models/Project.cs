/*
 * A data class holding a single settable integer ID.
 */
namespace Webview.Models;

public class Project
{
    public int ID { get; set; }
}
