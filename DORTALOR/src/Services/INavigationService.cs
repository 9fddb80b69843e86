namespace DORTALOR.Services;

/// <summary>
/// Shows a page (relative URI) in the named frame of the main window.
/// </summary>
public interface INavigationService
{
    Task NavigateAsync(string targetPage, string targetFrame);
}
