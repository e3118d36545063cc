namespace DormeTia.ViewModels;

/// <summary>
/// A notification in the main window; a persistent one has no close button.
/// </summary>
public class NotificationViewModel(string notification, bool isPersistent = false) : ViewModelBase
{
    public string Notification { get; } = notification;
    public bool IsPersistent { get; } = isPersistent;
}
