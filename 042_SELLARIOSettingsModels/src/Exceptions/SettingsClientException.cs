/*
 * Exception that carries an integer error code and an HTTP status next to its message. Both values
 * are set only through the constructor, because their setters are private.
 */
using System;
using System.Net;

namespace SELLARIO.Settings.Models.Exceptions
{
    public class SettingsClientException : Exception
    {
        public HttpStatusCode StatusCode { get; private set; }

        public int Code { get; private set; }

        public SettingsClientException(int code, string message, HttpStatusCode statusCode) : base(message)
        {
            this.StatusCode = statusCode;
            this.Code = code;
        }
    }
}
