/*
 * Counts a Project as null-or-new when it is null or its ID is 0, so after a false result it is
 * known to be non-null.
 */
using CommunityToolkit.Mvvm.Messaging;
using System.Diagnostics.CodeAnalysis;
using System.Text.Json;
using Webview.Models;

namespace Webview.Utilities;
public static class ProjectExtensions
{
    public static bool IsNullOrNew([NotNullWhen(false)] this Project? project)
    {
        return project == null || project.ID == 0;
    }
}
