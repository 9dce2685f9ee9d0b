/*
 * Turns numeric text such as '16 GB' or '12.5%' into a number. G, B and '%' are removed, and a
 * single digit run becomes the value. With two or more runs, the second becomes the fraction and
 * later runs are ignored. Signs are dropped, and text without digits gives 0.
 */
using System;
using System.Text.RegularExpressions;

namespace CYRORIO.macOS.Tools
{
    public class To
    {
        public To(Action<string> convertError = null)
        {
            ConvertError = convertError;
        }

        public Action<string> ConvertError { get; set; }
        public bool Error { get; set; }
        public int Int(string in_)
        {
            // Int and Long truncate toward zero, so '12.9' gives 12.
            return (int)Double(in_);
        }
        public long Long(string in_)
        {
            return (long)Double(in_);
        }
        public double Double(string in_)
        {
            Error = false;
            double result = 0;
            // in_ must not be null: this line runs before the try, so a null input throws to the
            // caller without setting Error.
            string str = in_.Replace("G", "", StringComparison.InvariantCultureIgnoreCase).Replace("B", "", StringComparison.InvariantCultureIgnoreCase).Replace("%", "", StringComparison.InvariantCultureIgnoreCase).Trim();
            try
            {
                Regex regex = new Regex(@"\d+");
                var matches = regex.Matches(str);
                if (matches.Count == 1)
                {
                    result = long.Parse(matches[0].Value);
                    return result;
                }
                if (matches.Count > 1)
                {
                    long value1 = long.Parse(matches[0].Value);
                    result += value1;
                    long value2 = long.Parse(matches[1].Value);
                    if (value2 != 0)
                    {
                        int shift = 1;
                        for (int i = 0; i < matches[1].Value.Length; i++)
                        {
                            shift *= 10;
                        }
                        // The divisor is 10 raised to the digit count of the second run, so
                        // leading zeros count: '0.05' gives 0 + 5/100 = 0.05. Any separator works,
                        // so '1 234' gives 1.234.
                        result += (double)value2 / shift;
                        result = Math.Round(result, 2);
                    }
                }
            }
            catch
            {
                ConvertError?.Invoke(in_);
                Error = true;
            }
            return result;
        }
    }
}
