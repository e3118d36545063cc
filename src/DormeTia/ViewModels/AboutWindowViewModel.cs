/*
 * Checks a remote JSON feed for a newer release and reports the outcome through bindable
 * properties. The constructor records the installed assembly version and binds
 * CheckForUpdateCommand to CheckForUpdates. Each run first shows a localized "checking" message,
 * then fetches and parses the feed, compares four-part versions, and ends on one of three
 * localized messages.
 */
using System;
using System.Net.Http;
using System.Reactive;
using System.Threading.Tasks;
using DormeTia.Models;
using DormeTia.Services;
using Newtonsoft.Json;
using ReactiveUI;

namespace DormeTia.ViewModels;

public class AboutWindowViewModel : ConfirmViewModelBase
{
    /// <summary>
    /// Becomes true only when the feed is newer; nothing here sets it back to false.
    /// </summary>
    private bool _isDownload;
    private string? _updateMessage;

    /// <summary>
    /// Version comes from the executing assembly's metadata; the message starts empty until a check
    /// runs.
    /// </summary>
    public AboutWindowViewModel()
    {
        InstalledVersion = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version!;
        UpdateMessage = "";
        CheckForUpdateCommand = ReactiveCommand.CreateFromTask(CheckForUpdates);
    }

    public System.Version InstalledVersion { get; set; }

    public bool IsDownload
    {
        get => _isDownload;
        set => this.RaiseAndSetIfChanged(ref _isDownload, value);
    }

    public string? UpdateMessage
    {
        get => _updateMessage;
        set => this.RaiseAndSetIfChanged(ref _updateMessage, value);
    }

    public ReactiveCommand<Unit, Unit> CheckForUpdateCommand { get; }

    private async Task CheckForUpdates()
    {
        // Set before the first await so the view shows progress while the request is pending.
        UpdateMessage = LocalizationManager.Instance["About_CheckingForUpdates"];

        try
        {
            using var client = new HttpClient();
            // The feed is expected to be JSON matching Models.Version with four numeric parts.
            var request = new HttpRequestMessage(HttpMethod.Get,
                Environment.GetEnvironmentVariable("DORMETIA_UPDATE_FEED") ?? "https://updates.example/appcast.json");
            var response = await client.SendAsync(request);

            // A non-success status shows the error, as the catch and the null branch do.
            if (response.IsSuccessStatusCode)
            {
                var version = JsonConvert.DeserializeObject<Models.Version>(await response.Content.ReadAsStringAsync());

                if (version is not null)
                {
                    if (new System.Version(version.Major, version.Minor, version.Build, version.Revision) > InstalledVersion)
                    {
                        UpdateMessage = LocalizationManager.Instance["About_NewVersionAvailable"];
                        IsDownload = true;
                    }
                    else
                    {
                        UpdateMessage = LocalizationManager.Instance["About_LatestVersion"];
                    }
                }
                else
                {
                    UpdateMessage = LocalizationManager.Instance["About_UpdateError"];
                }
            }
            else
            {
                UpdateMessage = LocalizationManager.Instance["About_UpdateError"];
            }
        }
        catch (Exception)
        {
            // Network failures, malformed JSON and invalid version parts all end here with the
            // same error message.
            UpdateMessage = LocalizationManager.Instance["About_UpdateError"];
        }
    }
}
