/*
 * Holds one alarm record that Newtonsoft.Json reads and writes. Only Description and Status raise
 * PropertyChanged, and only when the new value differs, so bound views refresh just those two
 * fields. The other properties change silently.
 */
using Newtonsoft.Json;
using System;

namespace AspectAlarmNotifier.Models
{
    public class AlarmDataModel : Helpers.ViewModelBase
    {
        public AspectTargetModel Target { get; set; } = null;

        public int Id { get; set; } = 0;

        /// <summary>
        /// Until set, this is DateTime.MinValue. The toast list sorts newest first, so unset dates
        /// sort last.
        /// </summary>
        public DateTime OccurrenceDate { get; set; } = new DateTime();

        public string ApplicationName { get; set; }

        public string AlarmName { get; set; }

        private string _description = "";
        public string Description
        {
            get
            {
                return _description;
            }
            set
            {
                if (_description != value)
                {
                    _description = value;
                    OnPropertyChanged(nameof(Description));
                }
            }
        }

        public string Value { get; set; }

        public int Priority { get; set; } = 0;

        private string _status = "";
        public string Status
        {
            get
            {
                return _status;
            }
            set
            {
                if (_status != value)
                {
                    _status = value;
                    OnPropertyChanged(nameof(Status));
                }
            }
        }

        /// <summary>
        /// The toast view model shows only alarms with Toasted false, and Dismiss sets it true on
        /// all of them.
        /// </summary>
        public bool Toasted { get; set; } = false;

        /// <summary>
        /// This is computed from Target and is left out of JSON. It throws NullReferenceException
        /// while Target is still its null default.
        /// </summary>
        [JsonIgnore]
        public string FriendlyName
        {
            get
            {
                return Target.FriendlyName;
            }
        }
    }
}
