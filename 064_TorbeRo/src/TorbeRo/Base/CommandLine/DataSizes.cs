/*
 * Converts a size written as a number with an optional unit (B, KB, MB, GB or TB, in binary
 * multiples of 1024, case-insensitive) into a byte count. The string overload splits the input on
 * spaces and tabs and passes the tokens to the array overload. That overload accepts either one
 * token, such as "10" or "10KB", or a number and a unit as separate tokens, such as "5 MB". In
 * both forms the unit is looked up through MultToSize against SizeMultipliers.
 */
using System;
using System.Linq;
using System.Xml.Serialization;

namespace TorbeRo.Base.CommandLine
{
    public static class DataSizes
    {
        public static readonly SizeMultiplier[] SizeMultipliers = new SizeMultiplier[]
        {
            new SizeMultiplier("B", 1),
            new SizeMultiplier("KB", 1024),
            new SizeMultiplier("MB", 1024 * 1024),
            new SizeMultiplier("GB", 1024 * 1024 * 1024),
            new SizeMultiplier("TB", 1024UL * 1024UL * 1024UL * 1024UL),
        };

        /// <summary>
        /// Multiplies result in place only when the unit matches a table entry; with no match,
        /// result is left unchanged and false is returned.
        /// </summary>
        private static bool MultToSize(ref ulong result, string p_secondPart)
        {
            var sizeName1 = p_secondPart.ToLower();
            foreach (var sizeMultiplier in SizeMultipliers)
            {
                if (sizeMultiplier.LoweredName == sizeName1)
                {
                    result = result * sizeMultiplier.Multiplier;
                    return true;
                }
            }
            return false;
        }

        public static bool TryParse(string p_inputString, out ulong p_outputValue)
        {
            return TryParse(p_inputString, false, out p_outputValue);
        }
        /// <summary>
        /// With strongCheck true, a lone token is rejected, so the unit must be written as a
        /// separate word.
        /// </summary>
        public static bool TryParse(string p_inputString, bool strongCheck, out ulong p_outputValue)
        {
            p_outputValue = 0;
            if (string.IsNullOrWhiteSpace(p_inputString))
                return false;
            var splitedStrings = p_inputString.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
            return TryParse(splitedStrings, strongCheck, ref p_outputValue);
        }

        public static bool TryParse(string[] p_splitedStrings, bool p_strongCheck, ref ulong p_outputValue)
        {
            if (p_splitedStrings.Length == 0)
                return false;

            if (p_splitedStrings.Length == 1)
            {
                if (p_strongCheck)
                    return false;
                var lenString1 = p_splitedStrings[0];
                var tryParse = ulong.TryParse(lenString1, out p_outputValue);
                if (!tryParse)
                {
                    // Takes the leading digits: "10KB" gives "10" with the suffix "KB", so the
                    // value becomes 10 * 1024 = 10240.
                    var inString = new string(lenString1.TakeWhile(Char.IsDigit).ToArray());
                    if (inString.Length == 0)
                        return false;
                    ulong value;
                    if (!ulong.TryParse(inString, out value))
                        return false;
                    if (inString.Length == lenString1.Length)
                    {
                        p_outputValue = value;
                        return true;
                    }
                    var result = MultToSize(ref value, lenString1.Substring(inString.Length, lenString1.Length - inString.Length));
                    if (result)
                        p_outputValue = value;
                    return result;
                }
                return tryParse;
            }
            // Tokens beyond the second are not examined; if the unit is unknown, false is returned
            // but the parsed number stays in p_outputValue.
            if (!ulong.TryParse(p_splitedStrings[0], out p_outputValue))
                return false;
            return MultToSize(ref p_outputValue, p_splitedStrings[1]);
        }

        public struct SizeMultiplier
        {
            /// <summary>
            /// The name is stored lowercased, so comparing it with a lowercased unit ignores case.
            /// </summary>
            [System.Xml.Serialization.XmlIgnore]
            public string LoweredName { get; private set; }
            public readonly ulong Multiplier;

            public SizeMultiplier(string sizeName, UInt64 sizeMultiplier)
            {
                LoweredName = sizeName.ToLower();
                Multiplier = sizeMultiplier;
            }
        }
    }
}
