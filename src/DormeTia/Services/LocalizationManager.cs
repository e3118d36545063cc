/*
 * Looks up localized strings from one embedded resource set through an indexer. The culture can be
 * swapped at runtime, which raises change notifications so indexer bindings refresh.
 */
using System;
using System.Globalization;
using System.Resources;
using ReactiveUI;

namespace DormeTia.Services;

public class LocalizationManager : ReactiveObject, ILocalizationManager
{
    private readonly ResourceManager _resourceManager;
    private CultureInfo _currentCulture = CultureInfo.CurrentCulture;

    public LocalizationManager()
    {
        _resourceManager = new ResourceManager("DormeTia.Resources.Resources", typeof(LocalizationManager).Assembly);
    }

    public static LocalizationManager Instance => _instance.Value;

    public string this[string resourceKey]
    {
        get
        {
            string resourceString = _resourceManager.GetString(resourceKey, _currentCulture);
            // A missing key comes back wrapped in exclamation marks; for example, a key Save with
            // no entry yields "!Save!".
            return resourceString is null ? $"!{resourceKey}!" : resourceString;
        }
    }

    public CultureInfo CurrentCulture
    {
        set
        {
            this.RaiseAndSetIfChanged(ref _currentCulture, value);

            // Both indexer names are raised even when the culture did not change, so bindings
            // re-read every key.
            this.RaisePropertyChanged("Item");
            this.RaisePropertyChanged("Item[]");
        }
        get => _currentCulture;
    }

    private static readonly Lazy<LocalizationManager> _instance = new Lazy<LocalizationManager>(
        () => new LocalizationManager());
}
