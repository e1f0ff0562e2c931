/*
 * Keeps the persisted settings singleton, stored as Settings.json, and the per-target connection
 * and polling data. Targets are found by a key built from host, port and user. SettingsChanged
 * lets listeners such as the toast view model re-read sound settings. Polling uses a counter: a
 * target is due once LastPolled reaches Interval. The password is stored only as DataEncryption
 * output.
 */
using AspectAlarmNotifier.Helpers;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Linq;

namespace AspectAlarmNotifier.Models
{
    class SettingsModel : FileStorageSingletonBase<SettingsModel>
    {
        #region Delegates
        public delegate void SettingsChangedHandler();
        public event SettingsChangedHandler SettingsChanged;
        #endregion

        public void NotifySettingsChanged()
        {
            // Notify anyone who cares that this model has been updated.
            SettingsChanged?.Invoke();
        }

        /// <summary>
        /// Returns the first target with a matching key, or null. Two targets sharing host, port
        /// and user cannot be told apart.
        /// </summary>
        public AspectTargetModel GetAspectTargetByHash(string hash)
        {
            return AspectTargets.FirstOrDefault(a => a.Hash == hash);
        }

        private List<AspectTargetModel> _aspectTargets = new List<AspectTargetModel>();
        public List<AspectTargetModel> AspectTargets
        {
            get
            {
                // The lock covers only reading or replacing the list reference. Enumerating or
                // changing the returned list happens outside it.
                lock (_singleAspectTargetsLock)
                {
                    return _aspectTargets;
                }
            }
            set
            {
                lock (_singleAspectTargetsLock)
                {
                    _aspectTargets = value;
                }
            }
        }

        public string SoundFile { get; set; }

        public SoundModeEnum SoundMode { get; set; } = SoundModeEnum.Once;

        /// <summary>
        /// The value is in seconds. The toast loop multiplies it by 1000, so 15 gives 15000 ms, or
        /// 150 of its 100 ms ticks.
        /// </summary>
        public int ContinuousSoundDelay { get; set; } = 15;

        public int RequestTimeout { get; set; } = 10;

        /// <summary>
        /// Because this field is static, every SettingsModel instance shares one lock.
        /// </summary>
        private static readonly object _singleAspectTargetsLock = new object();

        public override string FileName
        {
            get
            {
                // Return specific file name for this implementation.
                return "Settings.json";
            }
        }
    }

    public class AspectTargetModel
    {
        public int Port { get; set; }

        public PriorityComparisonEnum PriorityComparison { get; set; }

        public int Priority { get; set; }
        
        [JsonIgnore]
        public string FriendlyName
        {
            get
            {
                // For example, host "srv1" and port 8080 give "srv1:8080".
                return $"{HostName}:{Port}";
            }
        }

        [JsonIgnore]
        public string AlarmsUrl
        {
            get
            {
                return $"http://{HostName}:{Port}/ng/#/dashboard/alarm";
            }
        }

        [JsonIgnore]
        public string Hash
        {
            get
            {
                // For example, host "srv1", port 8080 and user "ops" give "srv1_8080_ops".
                return $"{HostName}_{Port}_{User}"; // Assume only one name per hostname and port (yeah, misses duplications across different DNS, but good enough for now).
            }
        }

        // Polling schedule.
        public void ClearPollFlag()
        {
            // IsPollFlagged stays false until LastPolled is raised to Interval again.
            LastPolled = 0;
        }

        public void ForcePollFlag()
        {
            // This makes IsPollFlagged true at once.
            LastPolled = Interval;
        }

        [JsonIgnore]
        public bool IsPollFlagged
        {
            get
            {
                // With Interval 60, LastPolled 0 gives false, while 60 or more gives true.
                return LastPolled >= Interval;
            }
        }

        [JsonIgnore]
        public IEnumerable<PriorityComparisonEnum> PriorityComparisonTypes
        {
            get
            {
                // This lists every enum value, for binding a selection list.
                return System.Enum.GetValues(typeof(PriorityComparisonEnum)).Cast<PriorityComparisonEnum>();
            }
        }

        // Obfuscated defined username and password.
        public string EncryptedDisplayPassword
        {
            get
            {
                // This always returns fixed placeholder text, never the stored password.
                return "(password)";
            }
        }

        [JsonIgnore]
        public string EncryptedEditPassword
        {
            get
            {
                // This always reads as empty, so a bound edit box starts blank.
                return "";
            }
            set
            {
                // Password receives the encrypted form of the entered text, and the encryptor is
                // disposed after each assignment.
                using (var dataEncryption = new DataEncryption())
                {
                    Password = dataEncryption.Crypt(value);
                }
            }
        }

        public string HostName { get; set; } = "";

        public string User { get; set; } = "";

        public string Password { get; set; } = "";

        public int Interval { get; set; } = 60; // In seconds.

        /// <summary>
        /// LastPolled is not saved. Its start value of int.MaxValue - 1 makes every new or loaded
        /// target due at once for any Interval below int.MaxValue.
        /// </summary>
        [JsonIgnore]
        public int LastPolled { get; set; } = int.MaxValue - 1;
    }
}
