using System;
using System.Globalization;
using System.Windows.Data;

namespace seltalor.MyClass
{
    /// <summary>
    /// "MsgToText": turns a language key (e.g. a property of gVar.gResourcePath) into its text
    /// in the current language.
    /// </summary>
    public class MsgToTextConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
            {
                return "";
            }
            return gFun.ReadTextFromLanguage(value.ToString());
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
