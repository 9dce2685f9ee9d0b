using System;
using System.Windows;
using System.Windows.Data;
using System.Reflection;
using System.Linq;

namespace TorbeRo.Shared
{
    /// <summary>
    /// Convert all visible items to visible, cal be used with <see cref="MultiBinding"/>
    /// </summary>
    [Obfuscation()]
    public class AndConverterVisibility : IMultiValueConverter
    {
        #region Implementation of IMultiValueConverter
        /// <summary>
        /// Despite the name this is an OR over visibility: only all-collapsed gives Collapsed, so
        /// one Hidden or Visible input shows the target. A non-Visibility value throws on the cast.
        /// </summary>
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Checked before the cast, since UnsetValue cannot be cast to Visibility.
            if (values.Any(v => v == DependencyProperty.UnsetValue)) //better to do it explicitly in case of unset
                return DependencyProperty.UnsetValue;
            //All collapsed => collapse
            //Any hidden or visible => visible
            return values.All(a => (Visibility)a == Visibility.Collapsed)
                ? Visibility.Collapsed : Visibility.Visible;
        }
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException("AndConverterVisibility.ConvertBack");
        }
        #endregion
    }
}
