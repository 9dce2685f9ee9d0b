using System;
using System.Net;
using System.IO;

namespace WebHlp
{
    public class WebHelper
    {
        public Action<string> RequestStatusEvent;

        public void OnRequestStatusEvent(string statusDescription)
        {
            // Set before invoking listeners so a handler reading LastRequestStatus sees this
            // status.
            LastRequestStatus = statusDescription;
            RequestStatusEvent?.Invoke(statusDescription);
        }
        public string LastRequestStatus { get; set; } = string.Empty;

        public string Request(string requestURIString)
        {
            string responseText = string.Empty;

            WebRequest request = WebRequest.Create(requestURIString);
            request.Credentials = CredentialCache.DefaultCredentials;

            // Throws WebException on a non-success status, so listeners and LastRequestStatus only
            // ever see successful statuses.
            WebResponse response = request.GetResponse();

            // The cast assumes an HTTP or HTTPS address; any other scheme that WebRequest.Create
            // accepts returns a different response type and throws InvalidCastException here.
            OnRequestStatusEvent(((HttpWebResponse)response).StatusDescription);

            // Get the stream containing content returned by the server.
            // The using block ensures the stream is automatically closed.
            using (Stream dataStream = response.GetResponseStream())
            {
                //Open the stream using a StreamReader for easy access.
                StreamReader reader = new StreamReader(dataStream);
                //Read the content.
                responseText = reader.ReadToEnd();
            }
         
            // Close the response.
            response.Close();

            return responseText;
        }

    }
}
