using System.Net.Http;
using System.Net.Http.Json;
using System.Text.Json;
using DormeTia.Core.IO;

namespace DormeTia.Licencing;

/// <summary>
/// Asks the licence server to activate an e-mail and key, and remembers an activation it granted.
/// Nothing is granted locally: without a server address activation always fails.
/// </summary>
public class LicenseVerifier(IDataRepository dataRepository, string? serverAddress)
{
    private static readonly HttpClient HttpClient = new() { Timeout = TimeSpan.FromSeconds(10) };

    /// <summary>
    /// True only when an activation granted by the server is stored.
    /// </summary>
    public bool IsActivated
    {
        get
        {
            try
            {
                return !string.IsNullOrWhiteSpace(
                    dataRepository.LoadData<ActivationRecord>(DataStorageKeys.Activation)?.Email);
            }
            catch (Exception)
            {
                return false;
            }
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
            using var response = await HttpClient.PostAsJsonAsync(
                $"{serverAddress.Trim().TrimEnd('/')}/activate", new { email, key = licenceKey });
            if (!response.IsSuccessStatusCode) return false;

            using var body = JsonDocument.Parse(await response.Content.ReadAsStringAsync());
            if (body.RootElement.ValueKind != JsonValueKind.Object
                || !body.RootElement.TryGetProperty("activated", out var activated)
                || activated.ValueKind != JsonValueKind.True)
                return false;

            await dataRepository.SaveDataAsync(new ActivationRecord(email, DateTime.UtcNow),
                DataStorageKeys.Activation);
            return true;
        }
        catch (Exception)
        {
            return false;
        }
    }

    private sealed record ActivationRecord(string Email, DateTime GrantedOn);
}
