/*
 * Keeps a typed Detail object and its JSON text in Data in step with each other. Setting either
 * one regenerates the other through UpdateDetail or UpdateData. IsSamePrivate stops the exchange
 * as soon as both sides agree.
 */
using CYRORIO.Alert.Models.Base;
using Newtonsoft.Json;

namespace CYRORIO.Alert.Models.Base
{
    /// <summary>
    /// AlertBase with detail property.
    /// </summary>
    /// <typeparam name="T">The type of the detail property.</typeparam>
    public class AlertDetailBase<T> : AlertBase, IAlertDetailBase<T> where T : class
    {
        private T _detail;

        public override string Data { get => base.Data; set
            {
                // An unchanged value returns at once, which also ends the chain of setter calls
                // between Data and Detail.
                if (base.Data == value)
                {
                    return;
                }
                base.Data = value;
                // Trace for Data = "{ \"a\":1 }": Detail is deserialized, and its serialized form
                // "{\"a\":1}" differs from Data. UpdateData therefore rewrites Data to the
                // normalized text. The next check then matches, and the calls stop.
                if(IsSamePrivate()) { return; }
                UpdateDetail();
            }
        }

        /// <summary>
        /// Only Data is written to JSON. Detail is rebuilt from it through the Data setter when the
        /// object is deserialized.
        /// </summary>
        [JsonIgnore]
        public T Detail { get => _detail; set
            {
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
        /// A null Detail with empty or whitespace Data counts as in step. Otherwise the serialized
        /// Detail must equal Data exactly, including case.
        /// </summary>
        private bool IsSamePrivate()
        {
            if(Detail == null && string.IsNullOrWhiteSpace(Data))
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
            return Data == detailString;
        }
    }
}
