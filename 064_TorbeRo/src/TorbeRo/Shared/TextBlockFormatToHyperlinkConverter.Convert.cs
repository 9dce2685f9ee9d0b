using System.Globalization;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;

namespace TorbeRo.Shared
{
    public partial class TextBlockFormatToHyperlinkConverter
    {
        /// <summary>values[0] is the format; each {n} in it becomes a hyperlink showing values[n + 1], which runs the
        /// command given as parameter with n.</summary>
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            var textBlock = new TextBlock();
            foreach (var token in Tokenizer.ParseTokens(values[0] as string ?? string.Empty))
            {
                var text = (string)token.Value;
                if (token is HyperlinkToken)
                {
                    var index = int.Parse(text.Trim('{', '}'));
                    textBlock.Inlines.Add(new Hyperlink(new Run(values[index + 1]?.ToString())) { Command = parameter as ICommand, CommandParameter = index });
                }
                else
                {
                    textBlock.Inlines.Add(new Run(text));
                }
            }
            return textBlock;
        }
    }
}
