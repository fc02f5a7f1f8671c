/*
 * A one-way WPF binding converter. Convert tries a fixed chain of string and bool special cases,
 * then the target type's TypeDescriptor converter, and finally returns the input unchanged. Any
 * exception is swallowed and the original value is returned instead. ConvertBack throws, so only
 * one-way bindings can use it.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace DisplayBoard.Core
{
    /// <summary>
    ///     Universal converter that is able to convert even non primitive types
    /// </summary>
    public class UniversalValueConverter : IValueConverter
    {
        #region IValueConverter Members

        /// <summary>
        ///     convert generic object.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            try
            {
                // The first matching check wins. For instance, a string bound to Visibility
                // follows the text rules rather than the descriptor converter.
                if (value is string && targetType == typeof(Uri))
                    return ConvertStringToUri(value);

                if (value is string && targetType == typeof(DateTime))
                    return ConvertStringToDateTime(value);

                if (value is bool && targetType == typeof(Visibility))
                    return ConvertBoolToVisibility(value);

                if (value is string && targetType == typeof(Visibility))
                    return ConvertStringToVisibility(value);

                if (value is string && targetType == typeof(ImageSource))
                    return ConvertStringToImageSource(value);

                var converter = TypeDescriptor.GetConverter(targetType);
                // Null skips this step and comes back as null. The string "12" targeting int goes
                // through the int converter and yields 12.
                if (value != null && converter.CanConvertFrom(value.GetType()))
                    return converter.ConvertFrom(value);


                return value;
            }
            catch (Exception)
            {
                return value;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        #endregion

        /// <summary>
        /// A relative path is resolved against the process's current directory. Any load failure
        /// yields null rather than the input string.
        /// </summary>
        private object ConvertStringToImageSource(object value)
        {
            var pathOrUri = (string) value;
            try
            {
                //create a source for image binding (an absolute URI, else the full path to the image file)
                if (!Uri.TryCreate(pathOrUri, UriKind.Absolute, out var absolute))
                    absolute = new Uri(Path.Combine(Environment.CurrentDirectory, pathOrUri));
                return new BitmapImage(absolute);
            }
            catch (Exception)
            {
                // ignored
            }

            return null;
        }

        /// <summary>
        /// Matching ignores case. "true" and "visible" give Visible, and "hidden" gives Hidden. Any
        /// other text, including "false", gives Collapsed.
        /// </summary>
        private object ConvertStringToVisibility(object value)
        {
            var s = value as string;

            if (s == null)
            {
                return Visibility.Collapsed;
            }

            if (string.Equals(s, "True", StringComparison.InvariantCultureIgnoreCase)
                || string.Equals(s, "Visible", StringComparison.InvariantCultureIgnoreCase)
            )
            {
                return Visibility.Visible;
            }

            if (string.Equals(s, "Hidden", StringComparison.InvariantCultureIgnoreCase))
            {
                return Visibility.Hidden;
            }

            return Visibility.Collapsed;
        }

        /// <summary>
        /// False gives Hidden, which keeps the element's layout space. This differs from the string
        /// rule, where unknown text collapses.
        /// </summary>
        private object ConvertBoolToVisibility(object value)
        {
            if (value == null)
            {
                return Visibility.Hidden;
            }
            var b = (bool) value;
            if (b)
            {
                return Visibility.Visible;
            }
            return Visibility.Hidden;
        }

        private static DateTime ConvertStringToDateTime(object value)
        {
            var s = value as string;
            if (s == null)
                return DateTime.MinValue;
            // Parsing uses the current thread culture. Unparsable text throws, and Convert then
            // returns the original string.
            return DateTime.Parse(s);
        }

        private static Uri ConvertStringToUri(object value)
        {
            var s = value as string;
            if (s == null)
                return null;

            // Surrounding double quotes are stripped first. A relative string throws here, so the
            // unconverted value is returned.
            return new Uri(s.Replace("\"", ""));
        }
    }
}
