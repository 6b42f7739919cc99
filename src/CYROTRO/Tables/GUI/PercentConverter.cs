using System;
using System.Globalization;
using System.Windows.Data;

namespace CYROTRO.Tables.GUI
{
    public class PercentConverter : IValueConverter
    {
        /// <summary>
        /// Converter for converting view size c percent size of main screen
        /// </summary>
        /// <param name="value">Variable from main screen</param>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
                return 0;
            else
            {
                var text = value.ToString();
                double size;
                int wholeSize = 0;
                try
                {
                    size = System.Convert.ToDouble(text);
                    wholeSize = System.Convert.ToInt32(size);
                }
                catch (OverflowException)
                {
                    return System.Convert.ToDouble(text) * 0.8;
                }
                catch
                {
                    text = text.Replace(".", ",");
                    size = System.Convert.ToDouble(text);
                    wholeSize = System.Convert.ToInt32(size);
                }
                return (int)(wholeSize * 0.8);
            }
        }

        /// <summary>
        /// Converter for converting view size c main screen to size struct
        /// </summary>
        /// <param name="value">Variable from main screen</param>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return (int)(System.Convert.ToDouble(value, System.Globalization.CultureInfo.InvariantCulture) / 0.8);
        }
    }
}
