/*
 * Holds one error message for display; the constructor sets it, and later changes raise change
 * notifications.
 */
using ReactiveUI;

namespace DormeTia.ViewModels;

public class ErrorWindowViewModel : ViewModelBase
{
    private string _message;

    public ErrorWindowViewModel(string message) => Message = message;

    public string Message
    {
        get => _message;
        set => this.RaiseAndSetIfChanged(ref _message, value);
    }
}
