/*
 * Holds an example text together with its description as two settable properties.
 */
namespace TorbeRo.Base.CommandLine
{
    public class Example
    {
        public Example(string text, string description)
        {
            Text = text;
            Description = description;
        }

        public string Description { get; set; }
        public string Text { get; set; }
    }
}
