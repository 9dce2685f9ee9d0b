/*
 * Settings metadata that adds an id, product, type, stage key and custom key/value pairs. It
 * exposes a read-only Name derived from Id and Type.
 */
using System;

namespace SELLARIO.Settings.Models
{
    public class SettingsMetaData : SettingsMetaDataBase
    {
        public string Id { get; set; }

        public string Product { get; set; }

        public string Type { get; set; }

        public string SellarioStageKey { get; set; }

        public KeyValueData[] CustomMetaData { get; set; }

        public string Name {
            get {
                // Returns null only when both Id and Type are blank. Otherwise the parts are
                // joined with '.', so Id "a" with a null Type gives "a.", and Id null with Type
                // "json" gives ".json".
                if (string.IsNullOrWhiteSpace(Id) && string.IsNullOrWhiteSpace(Type)) 
                    return null;
                return Id + '.' + Type;
            }
        }
    }
}
