/*
 * Summary of a batch operation: overall counters plus one DetailsData entry per item with its
 * metadata, outcome and error. Details starts as an empty array, so a fresh instance can be
 * enumerated without a null check.
 */
namespace SELLARIO.Settings.Models
{
    public class OperationResultData
    {
        public class DetailsData
        {
            public SettingsMetaData MetaData { get; set; }

            public bool Result { get; set; }

            public string ErrorMessage { get; set; }

            public int ErrorCode { get; set; }
        }

        private DetailsData[] _details;

        public OperationResultData()
        {
            this._details = new DetailsData[0];
        }

        /// <summary>
        /// The setter stores whatever it is given, null included, so the empty-array default holds
        /// only until it is assigned.
        /// </summary>
        public DetailsData[] Details { 
            get { 
                return _details;
            }
            set { 
                _details = value;
            }
        }

        public int Total { get; set; }

        public int Processed { get; set; }

        public int Failed { get; set; }

        /// <summary>
        /// Derived only from Failed. With Total 5, Processed 3 and Failed 0 this is true; neither
        /// Details nor the other counters affect it.
        /// </summary>
        public bool Success => Failed == 0;
    }
}
