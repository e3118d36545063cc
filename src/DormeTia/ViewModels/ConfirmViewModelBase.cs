/*
 * Shared base for confirm-style dialogs. It provides a bindable IsConfirmed flag and a command
 * that closes whichever window is passed as its parameter, and does nothing when that parameter is
 * null.
 */
using System.Reactive;
using System.Threading.Tasks;
using Avalonia.Controls;
using ReactiveUI;

namespace DormeTia.ViewModels;

public class ConfirmViewModelBase : ViewModelBase
{
    private bool _isConfirmed;

    protected ConfirmViewModelBase()
    {
        CloseWindowCommand = ReactiveCommand.CreateFromTask((Window? window) =>
        {
            window?.Close();
            return Task.CompletedTask;
        });
    }

    public ReactiveCommand<Window?, Unit> CloseWindowCommand { get; private set; }

    public bool IsConfirmed
    {
        get => _isConfirmed;
        set => this.RaiseAndSetIfChanged(ref _isConfirmed, value);
    }
}
