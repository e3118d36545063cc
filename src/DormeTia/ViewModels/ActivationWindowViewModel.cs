/*
 * View model for a licence activation window. It holds the bound email, key and error text, and
 * sends activation to the licence verifier. On success it closes the window passed as the command
 * parameter; otherwise it sets an error message. The continue-evaluation command closes that
 * window without any verification.
 */
using Avalonia.Controls;
using DormeTia.Licencing;
using ReactiveUI;
using System.Reactive;
using System.Threading.Tasks;

namespace DormeTia.ViewModels;

public class ActivationWindowViewModel : ConfirmViewModelBase
{
    private bool _validActivation;
    private string _email;
    private string _licenceKey;
    private string _activationError;
    private readonly LicenseVerifier _licenseVerifier;
    public string ActivationError
    {
        get => _activationError;
        set => this.RaiseAndSetIfChanged(ref _activationError, value);
    }
    public bool ValidActivation
    {
        get => _validActivation;
        set => this.RaiseAndSetIfChanged(ref _validActivation, value);
    }
    public string Email
    {
        get => _email;
        set => this.RaiseAndSetIfChanged(ref _email, value);
    }
    public string LicenceKey
    {
        get => _licenceKey;
        set => this.RaiseAndSetIfChanged(ref _licenceKey, value);
    }
    public ReactiveCommand<Window,Unit> ActivateCommand { get; private set; }
    public ReactiveCommand<Window, Unit> ContinueEvaluationCommand { get; private set; }

    public ActivationWindowViewModel(LicenseVerifier licenceKeyValidator)
    {
        _licenseVerifier = licenceKeyValidator;
        ActivateCommand = ReactiveCommand.CreateFromTask<Window>(TryActivate);
        // Closes the window without checking any licence, and the cancellation token is ignored.
        ContinueEvaluationCommand = ReactiveCommand.CreateFromTask<Window>((window,token) =>
        {
            window.Close();
            return Task.CompletedTask;
        });
        // Starts as an empty string rather than null, and TryActivate clears it again before each
        // attempt.
        ActivationError = "";
    }

    private async Task TryActivate(Window window)
    {
        ActivationError = "";
        // Blank or whitespace-only input fails without calling the verifier and shows the same
        // message as a rejected key.
        if (string.IsNullOrWhiteSpace(Email) || string.IsNullOrWhiteSpace(LicenceKey))
        {
            ValidActivation = false;
            ActivationError = "There was a problem activating DormeTia";
            return;
        }
        // The email is lowercased before verification, but the key is passed unchanged.
        ValidActivation = await _licenseVerifier.TryActivateAsync(Email.ToLower(), LicenceKey);
        if (window != null && ValidActivation)
        {
            window.Close();

        }
        else
        {
            ActivationError = "There was a problem activating DormeTia";
        }
    }
}
