/*
 * Shows a WPF element only when the bound LayoutSourceMode equals the mode named by the converter
 * parameter. A null value or parameter, a parameter that doesn't parse, or a different mode all
 * collapse it, and converting back is not supported.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace DisplayBoardServer.Converter;

public sealed class LayoutSourceModeToVisibilityConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        if (value is null || parameter is null) return Visibility.Collapsed;
        if (!Enum.TryParse(parameter.ToString(), out LayoutSourceMode target))
            return Visibility.Collapsed;
        return value is LayoutSourceMode mode && mode == target
            ? Visibility.Visible
            : Visibility.Collapsed;
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) =>
        throw new NotSupportedException();
}
