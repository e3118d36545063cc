/*
 * Confirmation dialog model holding a title and message given at construction, both bindable and
 * changeable later with change notification.
 */
using ReactiveUI;

namespace DormeTia.ViewModels;

public class BasicConfirmationWindowViewModel(string title, string message) : ConfirmViewModelBase
{
    private string? _message = message;
    private string? _title = title;

    public string? Message
    {
        get => _message;
        set => this.RaiseAndSetIfChanged(ref _message, value);
    }

    public string? Title
    {
        get => _title;
        set => this.RaiseAndSetIfChanged(ref _title, value);
    }
}
