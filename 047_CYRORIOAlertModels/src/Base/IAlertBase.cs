/*
 * Declares the common alert contract: an id, a type and a state held as strings rather than
 * AlertType, display text, a data string, a UTC start time and CopyTo.
 */
using System;

namespace CYRORIO.Alert.Models.Base
{
    public interface IAlertBase
    {
        string AlertId { get; set; }
        string Type { get; set; }
        string State { get; set; }
        string Title { get; set; }
        string Message { get; set; }
        string Data { get; set; }

        DateTime BeginUtcTime { get; set; }

        void CopyTo(IAlertBase alert);
    }
}
