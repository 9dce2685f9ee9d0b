/*
 * Exception for failed token requests, carrying an HTTP status, an optional token error and a
 * missing-credentials flag in public fields. StateAuthLost reduces these to whether authentication
 * is lost, and ToLogString turns them into a log line.
 */
using System;
using System.Net;

namespace CYRORIO.Agent.Auth
{
    public class MsTokenException : Exception
    {
        public bool StateMissingCredentials = false;
        public MsTokenError? TokenError = null;
        public HttpStatusCode HttpStatusCode = HttpStatusCode.OK;

        public MsTokenException() : base("Request failed")
        { }

        public MsTokenException(string message) : base(message)
        { }

        /// <summary>
        /// Any one of three conditions is enough; invalid_grant matches in any letter case.
        /// </summary>
        public bool StateAuthLost
        {
            get
            {
                if (StateMissingCredentials == true)
                {
                    return true;
                }

                if (HttpStatusCode == HttpStatusCode.Unauthorized)
                {
                    return true;
                }
                
                if (TokenError != null && !string.IsNullOrEmpty(TokenError.error) && TokenError.error.Equals("invalid_grant", StringComparison.CurrentCultureIgnoreCase) == true)
                {
                    return true;
                }

                return false;
            }
        }

        public string ToLogString()
        {
            string ret = string.Empty;

            if (HttpStatusCode != HttpStatusCode.OK)
            {
                ret = $"Http error: {HttpStatusCode}";
            }

            if (TokenError != null)
            {
                // With no HTTP error ret is empty, so the trim drops the leading space and only
                // the token error remains.
                ret = $"{ret} {TokenError}".TrimStart(',', ' ');
            }

            if (string.IsNullOrEmpty(ret))
            {
                ret = Message;
            }

            return ret;
        }
    }
}
