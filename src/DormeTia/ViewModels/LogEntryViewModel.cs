namespace DormeTia.ViewModels;

/// <summary>
/// One line of the main window's messages.
/// </summary>
public class LogEntryViewModel(string message) : ViewModelBase
{
    public string Message { get; } = $"{DateTime.Now:HH:mm:ss} {message}";
}
