
namespace TorbeRo.Base.CommandLine
{
    /// <summary>
    /// Output format shared by the whole process. Parse sets it only when IsForJsonXml is on, and
    /// nothing here resets it.
    /// </summary>
    public static class JsonXml
    {
        /// <summary>
        /// Было ли задано json или xml, т.к. по умолчанию и так xml
        /// </summary>
        public static bool JsonXmlIsSet;
        /// <summary>
        /// Признак для передачи формата json или xml
        /// </summary>
        public static bool IsJson;
        /// <summary>
        /// Объект, аналогичный ErrorHandler.AppErrorObject, т.к. они ведут себя одинаково.
        /// </summary>
        public static ErrorOutputObject ErrorOutputJsonXmlObject = new ErrorOutputObject();

        public static string OutputJsonXmlString = "";
    }
}
