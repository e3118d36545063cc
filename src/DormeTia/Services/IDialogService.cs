/*
 * Contract for showing view-model dialogs, error messages and yes/no confirmations, and for
 * opening a URI.
 */
namespace DormeTia.Services;

public interface IDialogService
{
    Task ShowDialogAsync<TViewModel>(TViewModel viewModel) where TViewModel : class;
    Task ShowErrorAsync(string message);
    Task<bool> ShowConfirmAsync(string title, string message);
    Task LaunchUriAsync(string uri);
}
