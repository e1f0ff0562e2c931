using AspectAlarmNotifier.Helpers;
using System.Collections.Generic;

namespace AspectAlarmNotifier.Models
{
    /// <summary>
    /// Persisted list of communication failures, saved as CommunicationFailures.json.
    /// </summary>
    class CommunicationFailuresModel : FileStorageSingletonBase<CommunicationFailuresModel>
    {
        public delegate void CommunicationFailuresChangedHandler();
        public event CommunicationFailuresChangedHandler CommunicationFailuresChanged;

        public void NotifyCommunicationFailuresChanged()
        {
            // Notify anyone who cares that this information has been updated.
            CommunicationFailuresChanged?.Invoke();
        }

        public override string FileName
        {
            get
            {
                // Return specific file name for this implementation.
                return "CommunicationFailures.json";
            }
        }

        /// <summary>
        /// Callers lock this list object while reading or changing it.
        /// </summary>
        public List<CommunicationFailureDataModel> CommunicationFailures = new List<CommunicationFailureDataModel>();
    }
}
