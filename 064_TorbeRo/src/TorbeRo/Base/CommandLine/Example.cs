/*
 * Pairs a description with sample command text, which CLParameterCollection.GetHelp prints as a
 * numbered example.
 */
using System;

namespace TorbeRo.Base.CommandLine
{
    public class Example
    {
        public Example(string description, string text)
        {
            this.Description = description;
            this.Text = text;
        }
        public String Description { get; set; }
        public String Text { get; set; }
    }
}
