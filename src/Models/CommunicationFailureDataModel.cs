/*
 * Records one communication failure against a target together with its HTTP status. The status
 * setter raises PropertyChanged on every assignment, even when the value is unchanged.
 */
using AspectAlarmNotifier.Controller;
using AspectAlarmNotifier.Helpers;
using System;

namespace AspectAlarmNotifier.Models
{
    public class CommunicationFailureDataModel : ViewModelBase
    {
        public AspectTargetModel Target { get; set; } = null;

        private HTTPStatusEnum _communicationFailureStatus = HTTPStatusEnum.OK;
        public HTTPStatusEnum CommunicationFailureStatus
        {
            get
            {
                return _communicationFailureStatus;
            }
            set
            {
                _communicationFailureStatus = value;
                OnPropertyChanged(nameof(CommunicationFailureStatus));
            }
        }

        /// <summary>
        /// Until set, this is DateTime.MinValue.
        /// </summary>
        public DateTime OccurrenceDate { get; set; } = new DateTime();

        public bool Toasted { get; set; } = false;

        /// <summary>
        /// This is derived from Target and throws NullReferenceException while Target is null.
        /// </summary>
        public string FriendlyName
        {
            get
            {
                return Target.FriendlyName;
            }
        }
    }
}
