using Newtonsoft.Json;
using System;

namespace CYRORIO.Alert.Models.Base
{
    /// <summary>
    /// Simple generic live alert class.
    /// </summary>
    public class LiveAlertBase : AlertBase, ILiveAlertBase
    {
        /// <summary>
        /// The end time of the live detail data, or the time the alert became acknowledged/closed. If Null the alert is still active. 
        /// </summary>
        public DateTime? EndUtcTime { get; set; }

        /// <summary>
        /// Copy all the IAlertBase property values int he newAlert.
        /// </summary>
        public override void CopyTo(IAlertBase alert)
        {
            // The target must implement ILiveAlertBase, or the cast below throws.
            base.CopyTo(alert);
            ((ILiveAlertBase)alert).EndUtcTime = EndUtcTime;
        }
    }

    /// <summary>
    /// LiveAlertBase with detail property.
    /// </summary>
    /// <typeparam name="T">The type of the detail property.</typeparam>
    public class LiveAlertDetailBase<T> : LiveAlertBase, IAlertDetailBase<T> where T : class
    {
        private T _detail;

        /// <summary>
        /// Same Data and Detail sync as AlertDetailBase, repeated here because this class derives
        /// from LiveAlertBase.
        /// </summary>
        public override string Data
        {
            get => base.Data; set
            {
                if (base.Data == value)
                {
                    return;
                }
                base.Data = value;
                if (IsSamePrivate()) { return; }
                UpdateDetail();
            }
        }

        /// <summary>
        /// Not written to JSON; it is rebuilt from Data whenever Data is set.
        /// </summary>
        [JsonIgnore]
        public T Detail
        {
            get => _detail; set
            {
                // Setting null clears Data as well, unless Data is already blank.
                _detail = value;
                if (IsSamePrivate()) { return; }
                UpdateData();
            }
        }

        public void UpdateData()
        {
            Data = Detail == null ? null : JsonConvert.SerializeObject(Detail, JsonSerializeOptions);
        }
        public void UpdateDetail()
        {
            Detail = string.IsNullOrWhiteSpace(Data) ? default : JsonConvert.DeserializeObject<T>(Data);
        }

        /// <summary>
        /// Unlike AlertDetailBase, this comparison ignores case, so Data differing from Detail's
        /// JSON only by letter case counts as the same and is not reparsed.
        /// </summary>
        private bool IsSamePrivate()
        {
            if (Detail == null && string.IsNullOrWhiteSpace(Data))
            {
                return true;
            }
            if (Detail == null && !string.IsNullOrWhiteSpace(Data))
            {
                return false;
            }
            if (Detail != null && string.IsNullOrWhiteSpace(Data))
            {
                return false;
            }
            var detailString = JsonConvert.SerializeObject(Detail, JsonSerializeOptions);
            return Data.Equals(detailString, System.StringComparison.InvariantCultureIgnoreCase);
        }
    }
}
