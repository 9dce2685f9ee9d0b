/*
 * Metadata on RootException subclasses pairing a plugin name with an error code and description.
 * Each class here repeats the code it passes to RootException, and one code can appear under
 * several plugin names.
 */
using System;

namespace CYRORIO.Plugin.Commands.Model
{
    [AttributeUsage(AttributeTargets.Class)]
    public class ExceptionClassAttribute : Attribute
    {
        public string PluginName { get; set; }
        public int ErrorCode { get; set; }
        public string ErrorDescription { get; set; }
        public ExceptionClassAttribute()
        {
        }
        public ExceptionClassAttribute(string pluginName, int errorCode, string errorDescription)
        {
            PluginName = pluginName;
            ErrorCode = errorCode;
            ErrorDescription = errorDescription;
        }
    }
}
