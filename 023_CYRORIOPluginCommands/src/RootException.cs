/*
 * Base of the plugin exceptions. It carries a numeric Code, set once in the constructor, alongside
 * the message and an optional inner exception.
 */
using System;

namespace CYRORIO.Plugin.Commands
{
    public class RootException : Exception
    {
        public int Code { get; }

        public RootException(int code, string message) : base(message)
        {
            Code = code;
        }

        public RootException(int code, string message, Exception ex) : base(message, ex)
        {
            Code = code;
        }
    }
}
