using System.Globalization;
using System.Windows.Data;
using System.Windows.Markup;

namespace TorbeRo.Shared
{
    /// <summary>A value converter usable directly as a markup extension: Converter="{local:DateTimeToString}".</summary>
    public abstract class ConvertorBase<T> : MarkupExtension, IValueConverter where T : ConvertorBase<T>
    {
        public override object ProvideValue(IServiceProvider serviceProvider) => this;

        public abstract object Convert(object value, Type targetType, object parameter, CultureInfo culture);

        public abstract object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture);
    }
}
