using AspectAlarmNotifier.Helpers;
using System.Collections.Generic;

namespace AspectAlarmNotifier.Models
{
    /// <summary>
    /// Persisted list of alarms, saved as Alarms.json.
    /// </summary>
    class AlarmsModel : FileStorageSingletonBase<AlarmsModel>
    {
        public delegate void AlarmsChangedHandler();
        public event AlarmsChangedHandler AlarmsChanged;

        public void NotifyAlarmsChanged()
        {
            // Notify anyone who cares that this information has been updated.
            AlarmsChanged?.Invoke();
        }

        public override string FileName
        {
            get
            {
                // Return specific file name for this implementation.
                return "Alarms.json";
            }
        }

        /// <summary>
        /// Callers lock this list object while reading or changing it.
        /// </summary>
        public List<AlarmDataModel> Alarms = new List<AlarmDataModel>();
    }
}
