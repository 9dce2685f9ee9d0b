/*
 * Sends a message with an identifier and an extra Data string inside the request envelope.
 */
using Newtonsoft.Json;

namespace CYRORIO.Agent.Models
{
    public class MessageRequestData: BaseRequestData
    {
        public string MessageId { get; set; }
        public string Message { get; set; }
        public string Data { get; set; }
    }
}
