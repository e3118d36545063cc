using System.Globalization;
using Avalonia.Data.Converters;

namespace DormeTia.Views;

/// <summary>
/// Hands an emptied number field to its nullable property as null; other text goes on to the
/// binding's own conversion.
/// </summary>
public class EmptyTextToNullConverter : IValueConverter
{
    public static readonly EmptyTextToNullConverter Instance = new();

    public object Convert(object value, Type targetType, object parameter, CultureInfo culture) => value;

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) =>
        value is "" ? null : value;
}
