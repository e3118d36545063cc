using System.Net.Http;
using System.Text;
using DormeTia.Core.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace DormeTia.Licencing;

/// <summary>
/// Asks the licence server to activate an e-mail and key, and keeps the e-mail and key it granted.
/// The program counts as activated only after the server grants in this run: at start the kept
/// e-mail and key are sent again with the same request, and a stored file alone activates nothing.
/// Without a server address activation always fails.
/// </summary>
public class LicenseVerifier(IDataRepository dataRepository, string? serverAddress)
{
    private static readonly HttpClient HttpClient = new() { Timeout = TimeSpan.FromSeconds(10) };

    /// <summary>
    /// True only once the server has granted an activation in this run.
    /// </summary>
    public bool IsActivated { get; private set; }

    /// <summary>
    /// Asks the server again with the kept e-mail and key; false when none are kept.
    /// </summary>
    public async Task<bool> VerifyStoredActivationAsync()
    {
        try
        {
            var stored = dataRepository.LoadData<ActivationRecord>(DataStorageKeys.Activation);
            return stored is not null && await TryActivateAsync(stored.Email, stored.Key);
        }
        catch (Exception)
        {
            return false;
        }
    }

    /// <summary>
    /// Granted only when the server answers a success status with "activated": true; any refusal,
    /// error or missing server address gives false.
    /// </summary>
    public async Task<bool> TryActivateAsync(string email, string licenceKey)
    {
        if (string.IsNullOrWhiteSpace(serverAddress)) return false;

        try
        {
            using var content = new StringContent(JsonConvert.SerializeObject(new { email, key = licenceKey }),
                Encoding.UTF8, "application/json");
            using var response = await HttpClient.PostAsync($"{serverAddress.Trim().TrimEnd('/')}/activate", content);
            if (!response.IsSuccessStatusCode) return false;

            var activated = JObject.Parse(await response.Content.ReadAsStringAsync())["activated"];
            if (activated?.Type != JTokenType.Boolean || !(bool)activated) return false;

            IsActivated = true;
            await dataRepository.SaveDataAsync(new ActivationRecord(email, licenceKey), DataStorageKeys.Activation);
            return true;
        }
        catch (Exception)
        {
            return false;
        }
    }

    private sealed record ActivationRecord(string Email, string Key);
}
