namespace DORTALOR.Messaging;

/// <summary>
/// Asks every BasePage to point the frame named TargetFrame at the page TargetPage.
/// </summary>
public record NavigationMessage(string TargetPage, string TargetFrame);
