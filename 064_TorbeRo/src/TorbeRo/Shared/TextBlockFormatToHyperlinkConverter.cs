/*
 * Splits a format string into plain text and numbered placeholders, marking each placeholder as a
 * hyperlink token for a multi-value converter that only binds one way.
 */
using System;
using System.Windows;
using System.Windows.Data;
using System.Globalization;
using System.Text.RegularExpressions;
using System.Collections.Generic;
using System.Reflection;

namespace TorbeRo.Shared
{
    [Obfuscation()]
    public partial class TextBlockFormatToHyperlinkConverter
        : IMultiValueConverter
    {
        #region Internal Tokenizer Classes

        private class Token
        {
            public Token(object value)
            { Value = value; }

            public object Value { get; set; }
        }

        private class HyperlinkToken
            : Token
        {
            public HyperlinkToken(object value)
                : base(value)
            { }
        }

        /// <summary>
        /// Because the split pattern has a capture group, Regex.Split keeps the "{n}" placeholders
        /// as separate items: "See {0} now" yields "See ", "{0}" and " now", and a leading or
        /// trailing placeholder adds an empty text piece.
        /// </summary>
        private static class Tokenizer
        {
            public static List<Token> ParseTokens(string format)
            {
                List<Token> retval = new List<Token>();

                foreach (string s in Regex.Split(format, "({\\d+})"))
                {
                    // Text pieces cannot contain a placeholder after the split, so matching here
                    // picks out exactly the delimiter items.
                    if (Regex.IsMatch(s, "({\\d+})"))
                        retval.Add(new HyperlinkToken(s));
                    else
                        retval.Add(new Token(s));
                }
                return retval;
            }
        }

        #endregion

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException("TextBlockFormatToHyperlinkConverter.ConvertBack");
        }
    }
}
