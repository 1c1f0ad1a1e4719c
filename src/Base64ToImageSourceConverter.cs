/*
 * Turns a Base64 string bound from the UI into a WPF bitmap. It falls back to the bundled default
 * image when the string is missing or cannot be decoded. Converting back throws, so bindings that
 * use it must be one-way.
 */
using System;
using System.Windows;
using System.Windows.Media.Imaging;
using System.IO;
using System.Windows.Data;
using System.Globalization;

namespace GreenCord__Client_
{
    public class Base64ToImageSourceConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A value that is not a string also takes the default path, since the as-cast yields
            // null.
            var base64 = value as string;
            if (string.IsNullOrEmpty(base64))
            {
                return new BitmapImage(new Uri("pack://application:,,,/Resources/Images/default.png"));
            }
            try
            {
                // Text that is not valid Base64 throws here and is caught below, giving the
                // default picture.
                var bytes = System.Convert.FromBase64String(base64);
                var bitmap = new BitmapImage();
                bitmap.BeginInit();
                bitmap.StreamSource = new MemoryStream(bytes);
                bitmap.EndInit();
                return bitmap;
            }
            catch
            {
                return new BitmapImage(new Uri("pack://application:,,,/Resources/Images/default.png"));
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();
    }
}
