/*
 * Extends the base alert contract with a UTC end time, which the nullable type allows to be null.
 */
using System;

namespace CYRORIO.Alert.Models.Base
{
    public interface ILiveAlertBase : IAlertBase
    {
        DateTime? EndUtcTime { get; set; }

    }
}
