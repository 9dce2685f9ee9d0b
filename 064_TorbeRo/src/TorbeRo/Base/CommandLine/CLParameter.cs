/*
 * Describes one command-line option and interprets the text bound to it.
 * CLParameterCollection.Parse matches raw arguments against Name and Aliases through IsEqual. It
 * then stores the latest text in Value, appends every occurrence to Values and sets IsSet; flag
 * options take no text and receive "true". The Is* methods test whether Value fits a type or word
 * list and can report a failure through ErrorHandler.WriteError. Several To* methods and DataSize
 * throw on bad text where the matching Is* method only returns false. The remaining properties
 * feed the collection's help text and its echoed parameter line.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using CYRORIO.Agent.Constants;

namespace TorbeRo.Base.CommandLine
{
    public class CLParameter
    {
        /// <summary>
        /// Extra names accepted by IsEqual; exposed through Aliases so callers add to this same
        /// list, and the collection checks them for duplicates in Add.
        /// </summary>
        private readonly List<string> aliases;
        /// <summary>
        /// When true the option consumes no following argument, IsBool is true whatever Value
        /// holds, and ToBool reports IsSet instead of parsing Value.
        /// </summary>
        private bool m_IsFlag;

        /// <summary>
        /// Sets the defaults every other constructor chains through: shown in help, aliases shown,
        /// empty Value and an empty Values list, so the string checks never start from null.
        /// </summary>
        public CLParameter(string name, string descritpion)
        {
            aliases = new List<string>();
            m_isShowForHelp = true;
            Name = name;
            Descritpion = descritpion;
            Value = string.Empty;
            Values = new List<string>();
            ShowAliases = true;
        }

        public CLParameter(string name, string descritpion, bool isFlag)
            : this(name, descritpion)
        {
            m_IsFlag = isFlag;
        }

        /// <summary>
        /// PossibleVariants is printed in help as "Possible values" and is the list quoted by the
        /// parameterless WriteWarningNotInRange.
        /// </summary>
        public CLParameter(string name, string descritpion, string possibleVariants)
            : this(name, descritpion)
        {
            PossibleVariants = possibleVariants;
        }

        public CLParameter(string name, string descritpion, bool isFlag, string note)
            : this(name, descritpion, isFlag)
        {
            Note = note;
        }

        public CLParameter(string name, string descritpion, string possibleVariants, string note)
            : this(name, descritpion, possibleVariants)
        {
            Note = note;
        }

        public bool IsBool()
        {
            return IsBool(false);
        }

        /// <summary>
        /// A flag counts as boolean without looking at Value; otherwise Value must be one of yes,
        /// no, true or false, compared case-insensitively, the same words ToBool accepts.
        /// </summary>
        public bool IsBool(bool warning)
        {
            if (m_IsFlag) return true;

            string[] range = new[] { "yes", "no", "true", "false" };

            return IsInRange(range, warning);
        }

        /// <summary>
        /// Validity is decided entirely by DataSizes.TryParse; the parsed number is discarded, and
        /// the DataSize property parses again with the same arguments.
        /// </summary>
        public bool IsDataSize(bool warning)
        {
            ulong result;
            
            if (DataSizes.TryParse(Value, true, out result))
            {
                return true;
            }

            if (warning)
            {
                ErrorHandler.WriteError("Value '" + Value + "' is not a valid integer");
            }
            return false;
        }

        public bool IsDateTime()
        {
            DateTime result;
            return DateTime.TryParse(Value, out result);
        }

        /// <summary>
        /// Matches case-insensitively against Name first, then each alias in order, so "-V" matches
        /// a parameter named "-v".
        /// </summary>
        public bool IsEqual(string name)
        {
            // A leading en dash (–) becomes a hyphen, so "–json" matches "-json"; every en dash in
            // the string is replaced, not only the first.
            if (name.Length > 0 && name[0] == '–') name = name.Replace('–', '-');
            if (string.Compare(name, Name, StringComparison.OrdinalIgnoreCase) == 0)
            {
                return true;
            }

            foreach (string a in aliases)
            {
                if (string.Compare(name, a, StringComparison.OrdinalIgnoreCase) == 0)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Any exception from the Guid constructor, including one caused by a null Value, is turned
        /// into false.
        /// </summary>
        public bool IsGuid(bool warning)
        {
            try
            {
                new Guid(Value);
                return true;
            }
            catch
            {
                if (warning)
                {
                    ErrorHandler.WriteError("Value '" + Value + "' is not a valid guid");
                }
                return false;
            }
        }

        public bool IsInRange(string[] range)
        {
            return IsInRange(range, false);
        }

        /// <summary>
        /// Value is compared case-insensitively with each entry; with warning set, the full range
        /// is printed comma-separated as the allowed values.
        /// </summary>
        public bool IsInRange(string[] range, bool warning)
        {
            foreach (string t in range)
            {
                if (string.Compare(Value, t, true) == 0)
                {
                    return true;
                }
            }
            if (warning)
            {
                WriteWarningNotInRange(range);
            }
            return false;
        }

        /// <summary>
        /// Compares characters after lower-casing both sides, so 'D' matches 'd'; used for the unit
        /// suffix of time spans.
        /// </summary>
        public static bool IsInRange(char value, char[] range)
        {
            value = char.ToLower(value);
            foreach (char ch in range)
            {
                if (char.ToLower(ch) == value)
                {
                    return true;
                }
            }
            return false;
        }

        public bool IsInt()
        {
            return IsInt(false);
        }

        public bool IsInt(bool warning)
        {
            int result;
            if (int.TryParse(Value, out result))
            {
                return true;
            }

            if (warning)
            {
                ErrorHandler.WriteError("Value '" + Value + "' is not a valid integer");
            }
            return false;
        }

        /// <summary>
        /// Accepts "no", a number followed by a unit word such as "3days" or "2weeks", or a number
        /// followed by one unit letter d, w, m or y such as "5D"; the rules match ToTimeSpan.
        /// </summary>
        public bool IsTimeSpan(bool warning)
        {
            int value;
            if (string.Compare(Value, "no", true) == 0)
            {
                return true;
            }
            if (!string.IsNullOrEmpty(Value))
            {
                int pos = -1;
                // Unit words are searched in this order and the first one found wins; a word at
                // position 0 such as "days" has no number in front and fails the pos > 0 test.
                if (pos == -1) pos = Value.IndexOf("day");
                if (pos == -1) pos = Value.IndexOf("week");
                if (pos == -1) pos = Value.IndexOf("month");
                if (pos == -1) pos = Value.IndexOf("year");

                if (pos > 0 && int.TryParse(Value.Substring(0, pos), out value))
                {
                    return true;
                }

                // Suffix form: the last character must be a unit letter, case-insensitively, and
                // everything before it an int, e.g. "12w" gives 12.
                char[] range = new[] { 'd', 'w', 'm', 'y' };

                if (IsInRange(Value[Value.Length - 1], range) &&
                    int.TryParse(Value.Substring(0, Value.Length - 1), out value))
                {
                    return true;
                }
            }

            if (warning)
            {
                ErrorHandler.WriteError("Value '" + Value + "' is not a valid timespan");
            }
            return false;
        }

        /// <summary>
        /// True only for "unlimited" or "u", any case; no warning is written.
        /// </summary>
        public bool IsUnlimited()
        {
            string[] range = new[] { "unlimited", "u" };
            return IsInRange(range);
        }

        /// <summary>
        /// Flags report whether they appeared on the command line; other values map yes/true to
        /// true and no/false to false, case-insensitively, and any other text throws.
        /// </summary>
        public bool ToBool()
        {
            if (m_IsFlag) return IsSet;
            if (string.Compare(Value, "yes", true) == 0)
            {
                return true;
            }
            if (string.Compare(Value, "no", true) == 0)
            {
                return false;
            }
            if (string.Compare(Value, "true", true) == 0)
            {
                return true;
            }
            if (string.Compare(Value, "false", true) == 0)
            {
                return false;
            }
            throw new Exception("Value '" + Value + "' is not a valid bool");
        }

        /// <summary>
        /// Unparsable text is reported through ErrorHandler and gives DateTime.MinValue instead of
        /// throwing.
        /// </summary>
        public DateTime ToDateTime()
        {
            DateTime result;
            if (DateTime.TryParse(Value, out result))
            {
                return result;
            }

            ErrorHandler.WriteError("Value {0} is not DateTime", Value);
            return DateTime.MinValue;
        }

        /// <summary>
        /// Throws when Value is not a GUID; IsGuid is the non-throwing check.
        /// </summary>
        public Guid ToGuid()
        {
            return new Guid(Value);
        }

        /// <summary>
        /// Throws on non-integer text; IsInt is the non-throwing check.
        /// </summary>
        public int ToInt()
        {
            return int.Parse(Value);
        }

        /// <summary>
        /// Merges all occurrences of the option, splitting each on ';', trimming, and dropping
        /// empty pieces: Values ["*.log; *.txt", "a;;"] give ["*.log", "*.txt", "a"].
        /// </summary>
        public string[] ToMaskCollection()
        {
            var l = new List<string>();
            foreach (string s in Values)
            {
                string[] arr = s.Split(';');
                foreach (string a in arr)
                {
                    string m = a.Trim();
                    if (!string.IsNullOrEmpty(m))
                    {
                        l.Add(m);
                    }
                }
            }

            return l.ToArray();
        }

        /// <summary>
        /// "no", empty text and any value that cannot be parsed all give TimeSpan.MaxValue. Months
        /// count as 30 days and years as 365.
        /// </summary>
        public TimeSpan ToTimeSpan()
        {
            if (string.Compare(Value, "no", true) == 0)
            {
                return TimeSpan.MaxValue;
            }
            if (!string.IsNullOrEmpty(Value))
            {
                int result;
                int factor = -1;
                int pos = Value.IndexOf("day");
                if (pos > 0)
                {
                    factor = 1;
                }
                else
                {
                    pos = Value.IndexOf("week");
                    if (pos > 0)
                    {
                        factor = 7;
                    }
                    else
                    {
                        pos = Value.IndexOf("month");
                        if (pos > 0)
                        {
                            factor = 30;
                        }
                        else
                        {
                            pos = Value.IndexOf("year");
                            if (pos > 0)
                            {
                                factor = 365;
                            }
                        }
                    }
                }
                // Word form: "2weeks" finds "week" at 1, factor 7, number 2, giving 14 days.
                if (pos > 0 && int.TryParse(Value.Substring(0, pos), out result))
                {
                    return TimeSpan.FromDays(result * factor);
                }
                char[] range = new[] { 'd', 'w', 'm', 'y' };
                if (IsInRange(Value[Value.Length - 1], range) &&
                    int.TryParse(Value.Substring(0, Value.Length - 1), out result))
                {
                    // Suffix form: "3m" gives 3 × 30 = 90 days, and "1y" gives 365 days.
                    char add = char.ToLower(Value[Value.Length - 1]);
                    try
                    {
                        switch (add)
                        {
                            case 'd':
                                return TimeSpan.FromDays(result);
                            case 'w':
                                return TimeSpan.FromDays(result * 7d);
                            case 'm':
                                return TimeSpan.FromDays(result * 30d);
                            case 'y':
                                return TimeSpan.FromDays(result * 365d);
                        }
                    }
                    catch (OverflowException)
                    {
                        // Ignored
                    }
                }
            }

            // Reached for unparsable text and when TimeSpan.FromDays overflows in the suffix
            // branch above.
            return TimeSpan.MaxValue;
        }

        /// <summary>
        /// Lists PossibleVariants as the allowed values, so it should be set when this overload is
        /// used.
        /// </summary>
        public void WriteWarningNotInRange()
        {
            WriteWarningNotInRange(PossibleVariants);
        }

        private void WriteWarningNotInRange(string value)
        {
            ErrorHandler.WriteError("Incorrect value for {0}, must be one of the following {1}", Name, value);
        }

        public void WriteWarningNotInRange(string[] range)
        {
            // The range words are joined with commas and no spaces, e.g. "yes,no,true,false".
            WriteWarningNotInRange(string.Join(",", range));
        }

        public string Name { get; set; }

        public List<string> Aliases
        {
            get { return aliases; }
        }

        public bool ShowAliases { get; set; }

        public bool IsFlag
        {
            get
            {
                return m_IsFlag;
            }
            set
            {
                m_IsFlag = value;
            }
        }

        public bool IsPassword { get; set; }
        public string Example { get; set; }
        public string Note { get; set; }
        public string Descritpion { get; set; }
        public string PossibleVariants { get; set; }
        public string Value { get; set; }

        /// <summary>
        /// Every value given for this option across all its occurrences, in order; kept out of
        /// XmlSerializer output by XmlIgnore.
        /// </summary>
        [XmlIgnore]
        public List<String> Values { get; private set; }

        /// <summary>
        /// Метод для обработки неожиданных параметров (например, имя файла неизвестно, заранее).
        /// </summary>
        private bool m_isUnexpectedParameters;

        /// <summary>
        /// When any parameter in a collection has this set, Parse no longer reports unrecognised
        /// arguments as errors.
        /// </summary>
        public bool IsUnexpectedParameters
        {
            get
            {
                return m_isUnexpectedParameters;
            }
            set
            {
                m_isUnexpectedParameters = value;
            }
        }

        /// <summary>
        /// Set by Parse when the option appears, even if no value followed it.
        /// </summary>
        public bool IsSet { get; set; }

        private bool m_isShowForHelp;

        /// <summary>
        /// GetHelp skips parameters with this false; the constructor defaults it to true.
        /// </summary>
        public bool IsShowForHelp
        {
            get
            {
                return m_isShowForHelp;
            }
            set
            {
                m_isShowForHelp = value;
            }
        }

        /// <summary>
        /// Parses Value with DataSizes.TryParse on every read and throws InvalidOperationException
        /// when it fails.
        /// </summary>
        public ulong DataSize
        {
            get
            {
                ulong result;
                if (!DataSizes.TryParse(Value, true, out result))
                {
                    throw new InvalidOperationException("Value '" + Value + "' is not a valid data size");
                }
                return result;
            }
        }

        public Action? Action { get; set; }
        public int SuccessCode { get; set; }
        public int ErrorCode { get; set; }
    }
}
