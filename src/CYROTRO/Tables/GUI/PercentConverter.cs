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
                var a = value.ToString();
                double adoubleinvert;
                int aIntInvert = 0;
                try
                {
                    adoubleinvert = System.Convert.ToDouble(a);
                    aIntInvert = System.Convert.ToInt32(adoubleinvert);
                }
                catch (OverflowException)
                {
                    return System.Convert.ToDouble(a) * 0.8;
                }
                catch
                {
                    a = a.Replace(".", ",");
                    adoubleinvert = System.Convert.ToDouble(a);
                    aIntInvert = System.Convert.ToInt32(adoubleinvert);
                }
                int newa = (int)(aIntInvert * 0.8);
                return newa;
            }
        }

        /// <summary>
        /// Converter for converting view size c main screen to size struct
        /// </summary>
        /// <param name="value">Variable from main screen</param>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            int newa = (int)(System.Convert.ToDouble(value, System.Globalization.CultureInfo.InvariantCulture) / 0.8);
            return newa;
        }
    }
}
