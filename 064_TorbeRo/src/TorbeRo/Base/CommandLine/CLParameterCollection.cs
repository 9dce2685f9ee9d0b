/*
 * Holds the set of CLParameter definitions for a program and binds an argument array to them. Add
 * and Insert register definitions and reject duplicate names. Parse walks the arguments in order,
 * fills each matched parameter's Value, Values and IsSet, and counts unrecognised arguments in
 * ParseErrors and Errors. Before that walk, when IsForJsonXml is on, it sets the static JsonXml
 * format flags from -json or -xml. GetHelp renders the visible parameters and numbered examples
 * wrapped to the console width. ParametersLine echoes what was parsed, with password values
 * masked, and may only be read after Parse.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml.Serialization;
using Microsoft.Extensions.Logging;
using CYRORIO.TrayApp;
using CYRORIO.Utils.Helpers;

namespace TorbeRo.Base.CommandLine
{
    public class CLParameterCollection
    {
        protected readonly List<CLParameter> collection = new List<CLParameter>();
        /// <summary>
        /// Usage examples appended after the parameter list in GetHelp, numbered from 1.
        /// </summary>
        protected readonly List<Example> examples = new List<Example>();

        
        /// <summary>
        /// Специально исключили из формировани xml и json.
        /// Требуется в том случае, когда провалились в Action
        /// </summary>
        protected bool m_isForJsonXml;

        /// <summary>
        /// Collection-wide switch for help output: aliases are printed only when both this and the
        /// parameter's own ShowAliases are true.
        /// </summary>
        protected bool m_isShowAliases = true;

        // ReSharper disable once InconsistentNaming
        private readonly List<string> _errors = new List<string>();

        /// <summary>
        /// Set at the end of Parse; ParametersLine throws until it is true.
        /// </summary>
        private bool isParsed;

        /// <summary>
        /// The name and every alias are checked against all existing names and aliases, so no
        /// argument can match two parameters.
        /// </summary>
        public void Add(CLParameter itm)
        {
            var names = new List<string> { itm.Name };
            names.AddRange(itm.Aliases);
            foreach (var name in names)
            {
                if (Contains(name))
                {
                    throw new Exception("Name or alias " + name + " is already in the collection");
                }
            }

            Items.Add(itm);
        }

        public bool Contains(string name)
        {
            return GetParameter(name) != null;
        }

        /// <summary>
        /// Each visible parameter becomes one entry: four spaces, name, aliases in parentheses,
        /// description, then Possible values, Example and Note when present, wrapped by
        /// SplitToLines.
        /// </summary>
        public string GetHelp()
        {
            var bld = new StringBuilder();
            bld.AppendLine();
            bld.AppendLine(CollectionName);
            foreach (var item in Items)
            {
                if (item.IsShowForHelp)
                {
                    string name = item.Name;
                    if (item.Aliases.Count > 0 && m_isShowAliases && item.ShowAliases)
                        name = name + "(" + string.Join(",", item.Aliases.ToArray()) + ")";

                    string description = "    " + name + " " + item.Descritpion;
                    if (!string.IsNullOrEmpty(item.PossibleVariants)) description = description + ". Possible values: " + item.PossibleVariants;
                    if (!string.IsNullOrEmpty(item.Example)) description = description + ". Example: " + item.Example;
                    if (!string.IsNullOrEmpty(item.Note)) description = description + ". Note: " + item.Note;

                    foreach (var text in SplitToLines(description))
                    {
                        bld.AppendLine(text);
                    }
                }
            }

            if (examples.Count > 0)
            {
                bld.AppendLine();
                bld.AppendLine("Examples:");
                for (int i = 0; i < examples.Count; i++)
                {
                    bld.AppendFormat("{0}. {1}:", i + 1, examples[i].Description);
                    bld.AppendLine();

                    // Example text is split on '\n', and each piece is wrapped, trimmed and
                    // indented by three spaces.
                    string[] texts = examples[i].Text.Split(new[] { '\n' });
                    foreach (var t in texts)
                    {
                        string[] lines = SplitToLines(t);
                        foreach (var line in lines)
                        {
                            bld.AppendLine("   " + line.Trim());
                        }
                    }

                }
            }
            return bld.ToString();
        }

       

        /// <summary>
        /// Returns the first parameter in list order whose Name or alias matches, or null if none
        /// does.
        /// </summary>
        public CLParameter GetParameter(string name)
        {
            foreach (CLParameter parameter in Items)
            {
                if (parameter.IsEqual(name))
                {
                    return parameter;
                }
            }
            return null;
        }

        public string CollectionName { get; set; }

        public int IndexOf(CLParameter clParameter)
        {
            return Items.IndexOf(clParameter);
        }

        /// <summary>
        /// Only the Name is checked against existing entries before inserting at the given
        /// position.
        /// </summary>
        public void Insert(int index, CLParameter clParameter)
        {
            var names = new List<string> { clParameter.Name };
            names.AddRange(clParameter.Aliases);
            if (Contains(clParameter.Name))
            {
                throw new Exception("Name or alias " + clParameter.Name + " is already in the collection");
            }

            Items.Insert(index, clParameter);
        }

        // ReSharper disable once InconsistentNaming
        private bool IsParameter(string value)
        {
            if (string.IsNullOrEmpty(value))
                return false;

            foreach (var itm in Items)
            {
                if (itm.IsEqual(value))
                {
                    return true;
                }
            }
            return false;
        }

        public List<CLParameter> Items
        {
            get { return collection; }
        }

        public List<Example> Examples
        {
            get { return examples; }
        }

        public void Parse(string[] args)
        {
            Parse(args, true);
        }

        [XmlIgnore] public int ParseErrors { get; private set; }
        
        public List<string> Errors
        {
            get
            {
                return _errors;
            }
        }

        /// <summary>
        /// Each argument is first tried as an option. A non-flag option consumes the next argument
        /// as its value unless that argument is itself a known option, and an option at the end of
        /// the array is marked set with its Value left unchanged. With showParseErrors false,
        /// unknown arguments are only counted and recorded, not printed.
        /// </summary>
        public void Parse(string[] args, bool showParseErrors)
        {
            ParseErrors = 0;
            
            // Runs before matching so the JsonXml flags are set before any parameter is processed.
            SetJsonXmlFlag(args);

            string cmd = string.Empty;
            CLParameter foundCommand = null;
            for (int i = 0; i < args.Length; i++)
            {
                bool found = false;
                bool isWithUnexpected = false;
                foreach (var itm in Items)
                {
                    // Set by any parameter during a full scan; when none matches the loop visits
                    // every item, so one such parameter suppresses unknown-argument errors.
                    if (itm.IsUnexpectedParameters) isWithUnexpected = true;

                    if (itm.IsEqual(args[i]))
                    {
                        if (itm.IsFlag)
                        {
                            // To preseve backward compatibility previous version logic
                            // In new version we need to store all parameters
                            itm.Value = "true";
                            itm.Values.Add("true");
                        }
                        else
                        {
                            if (i + 1 < args.Length)
                            {
                                if (!IsParameter(args[i + 1]))
                                {
                                    var value = args[++i];
                                    itm.Value = value;
                                    itm.Values.Add(value);
                                }
                            }
                        }
                        itm.IsSet = true;
                        found = true;
                        // After a consumed value, cmd holds that value rather than the option
                        // name; the gluing step below depends on this.
                        cmd = args[i];
                        foundCommand = itm;
                        break;
                    }
                }

                // An unrecognised argument right after a consumed value is appended to that value
                // with a space. For example, "-name My File" yields Value "My File", and the last
                // Values entry is replaced to match. This happens unless DataSizes.TryParse
                // accepts the pair, in which case the argument is reported as unexpected.
                if (isWithUnexpected == false && found == false)
                {
                    //надо ли поправить неожиданное разделение параметров с пробелами
                    if (!string.IsNullOrEmpty(cmd) && cmd == foundCommand!.Value)
                    {
                        string param = args[i];
                        ulong result = 0;
                        if (DataSizes.TryParse(new[] { param, cmd }, true, ref result) == false)
                        {
                            foundCommand!.Value = new StringBuilder(cmd).Append(' ').Append(param).ToString();
                            foundCommand.Values[foundCommand.Values.Count - 1] = foundCommand.Value;
                            cmd = foundCommand.Value;
                            // Skips the error report; cmd now equals the extended value, so a
                            // further word such as "Big" in "-name My Big File" is glued as well.
                            continue;
                        }
                    }

                    string message = "Unexpected parameter " + args[i];
                    if (showParseErrors)
                    {
                        ErrorHandler.WriteError(message);
                    }
                    ParseErrors++;
                    _errors.Add(message);
                }
            }
            isParsed = true;
        }

        public void Remove(CLParameter parameter)
        {
            Items.Remove(parameter);
        }

        /// <summary>
        /// Only the first -json or -xml argument is used, case-insensitively and with a leading en
        /// dash accepted. The arguments still go through normal matching afterwards.
        /// </summary>
        private void SetJsonXmlFlag(string[] args)
        {
            //обрабатываем json/xml
            if (m_isForJsonXml)
            {
                //два для ускорения, т.к. цикл проходит по всем парамтерам
                foreach (var argument in args)
                {
                    string arg = argument;
                    if (arg.Length > 0 && arg[0] == '–')
                        arg = arg.Replace('–', '-');

                    if (string.Compare(arg, "-json", StringComparison.OrdinalIgnoreCase) == 0)
                    {
                        JsonXml.JsonXmlIsSet = true;
                        JsonXml.IsJson = true;
                        break;
                    }
                    else if (string.Compare(arg, "-xml", StringComparison.OrdinalIgnoreCase) == 0)
                    {
                        JsonXml.JsonXmlIsSet = true;
                        JsonXml.IsJson = false;
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Width is the console width minus one, or 80 when it cannot be read, for example when
        /// output is redirected. Text that fits is returned whole. Otherwise each non-empty line is
        /// broken at the last space at or before the width, or hard-cut at the width when there is
        /// none. With width 10, "alpha beta gamma" becomes "alpha beta" and "gamma".
        /// </summary>
        protected static string[] SplitToLines(string text)
        {
            var lines = new List<string>();
            string t = text;
            int maxLength = 80;
            try
            {
                maxLength = Console.WindowWidth - 1;
            }
            catch (Exception e)
            {
                Program.Logger!.Error("Cannot get Console.WindowWidth: " + e.Message);
            }


            if (t.Length <= maxLength)
            {
                lines.Add(t);
                return lines.ToArray();
            }

            string[] texts = t.Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);
            foreach (var text1 in texts)
            {
                if (text1.Length <= maxLength)
                {
                    lines.Add(text1);
                    continue;
                }

                string txt = text1;
                while (txt.Length > 0)
                {
                    if (txt.Length <= maxLength)
                    {
                        lines.Add(txt);
                        break;
                    }

                    int add = txt.LastIndexOf(" ", maxLength);
                    if (add <= 0)
                    {
                        add = maxLength;
                    }

                    lines.Add(txt.Substring(0, add).TrimEnd(new[] { ' ' }));

                    txt = txt.Substring(add).Trim();
                }
            }

            return lines.ToArray();
        }

        public bool IsForJsonXml
        {
            get
            {
                return m_isForJsonXml;
            }
            set
            {
                m_isForJsonXml = value;
            }
        }

        public bool ShowAliases
        {
            get
            {
                return m_isShowAliases;
            }
            set
            {
                m_isShowAliases = value;
            }
        }

        /// <summary>
        /// Produces " name v1 v2 name2 v" with a leading space. It uses each set parameter's Name
        /// rather than the alias typed and lists every stored value. For example, -user bob and a
        /// password parameter -pass x give " -user bob -pass ***".
        /// </summary>
        public string ParametersLine
        {
            get
            {

                if (!isParsed)
                {
                    throw new Exception("ParametersLine() calls allowed after Parse() only!");
                }

                string res = "";
                foreach (CLParameter parameter in Items)
                {
                    if (parameter.IsSet && parameter.Values != null)
                    {

                        var list = new List<string>(parameter.Values);

                        if (parameter.IsPassword)
                        {
                            for (int i = 0; i < list.Count; i++)
                            {
                                list[i] = "***";
                            }
                        }

                        res = list.Aggregate(res + " " + parameter.Name, (current, s) => current + (" " + s));

                    }
                }
                return res;
            }
        }
    }
}
