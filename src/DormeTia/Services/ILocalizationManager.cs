/*
 * Contract for looking up localized strings by resource key under a settable current culture.
 */
using System.Globalization;

namespace DormeTia.Services;

public interface ILocalizationManager
{
    string this[string resourceKey] { get; }
    CultureInfo CurrentCulture { get; set; }
}
