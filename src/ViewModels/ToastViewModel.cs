using AspectAlarmNotifier.Helpers;
using AspectAlarmNotifier.Models;
using AspectAlarmNotifier.Views;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using System.Windows.Threading;

namespace AspectAlarmNotifier.ViewModels
{
    /// <summary>
    /// Holds the un-toasted alarms and communication failures shown in the pop-up, and runs a
    /// background loop that decides when to show or hide it and when to play or stop the alert
    /// sound.
    /// </summary>
    class ToastViewModel : ViewModelBase, IDisposable
    {
        #region Public
        #region Data
        #region Communication Failures
        /// <summary>
        /// Only holds persisted failures whose Toasted flag is false; it is re-synced from the
        /// backing store on every change notification.
        /// </summary>
        public ObservableCollection<CommunicationFailureDataModel> CommunicationFailures { get; } = new ObservableCollection<CommunicationFailureDataModel>();
        #endregion

        #region Alarms
        /// <summary>
        /// Only holds persisted alarms whose Toasted flag is false; it is re-synced from the
        /// backing store on every change notification.
        /// </summary>
        public ObservableCollection<AlarmDataModel> Alarms { get; } = new ObservableCollection<AlarmDataModel>();
        #endregion

        #region Snooze Duration
        private SnoozeDurationEnum _snoozeDuration = SnoozeDurationEnum.FifteenMinutes;

        /// <summary>
        /// Read by the snooze loop on every pass, so a change takes effect on the running snooze
        /// without restarting it.
        /// </summary>
        public SnoozeDurationEnum SnoozeDuration
        {
            get
            {
                return _snoozeDuration;
            }
            set
            {
                _snoozeDuration = value;
                OnPropertyChanged(nameof(SnoozeDuration));
            }
        }
        #endregion

        #region Snooze Duration Types
        public IEnumerable<SnoozeDurationEnum> SnoozeDurationTypes
        {
            get
            {
                // The enum's numeric value is taken as minutes by the snooze loop, so each
                // member's value must equal its duration in minutes.
                return Enum.GetValues(typeof(SnoozeDurationEnum)).Cast<SnoozeDurationEnum>();
            }
        }
        #endregion

        #region Snooze Enabled
        private bool _snoozeEnabled = false;

        /// <summary>
        /// True only for the two continuous sound modes; it gates SnoozeCommand through CanExecute.
        /// </summary>
        public bool SnoozeEnabled
        {
            get
            {
                return _snoozeEnabled;
            }
            set
            {
                _snoozeEnabled = value;
                OnPropertyChanged(nameof(SnoozeEnabled));
            }
        }
        #endregion

        #region Snoozed
        private bool _snoozed = false;

        /// <summary>
        /// Set and cleared from the background loop as well as read by bindings, so property change
        /// notifications can be raised off the UI thread.
        /// </summary>
        public bool Snoozed
        {
            get
            {
                return _snoozed;
            }
            set
            {
                _snoozed = value;
                OnPropertyChanged(nameof(Snoozed));
            }
        }
        #endregion
        #endregion

        #region Flags
        #region Communication Failures Exist
        private bool _communicationFailuresExist = false;

        public bool CommunicationFailuresExist
        {
            get
            {
                return _communicationFailuresExist;
            }
            set
            {
                _communicationFailuresExist = value;
                OnPropertyChanged(nameof(CommunicationFailuresExist));
            }
        }
        #endregion

        #region Alarms Exist
        private bool _alarmsExist = false;

        public bool AlarmsExist
        {
            get
            {
                return _alarmsExist;
            }
            set
            {
                _alarmsExist = value;
                OnPropertyChanged(nameof(AlarmsExist));
            }
        }
        #endregion
        #endregion

        #region Commands
        #region Snooze
        /// <summary>
        /// Only sets a flag; the background loop picks it up within about 100 ms, then hides the
        /// pop-up and stops the sound.
        /// </summary>
        public ICommand SnoozeCommand
        {
            get
            {
                return new Command(
                    x =>
                    {
                        // Handled by the loop only while alarms or failures exist, so a snooze
                        // issued with nothing listed stays pending until something appears.
                        _newSnoozeCommand = true;
                    },
                    x =>
                    {
                        return SnoozeEnabled;
                    });
            }
        }
        #endregion

        #region Dismiss
        /// <summary>
        /// Marks every stored failure and alarm as toasted, saves both stores and re-syncs, which
        /// empties both local lists so the loop hides the pop-up.
        /// </summary>
        public ICommand DismissCommand
        {
            get
            {
                return new Command(
                    x =>
                    {
                        // Each list is locked only while its flags change; Save runs outside the
                        // lock.
                        lock (FileStorageSingletonBase<CommunicationFailuresModel>.Instance.CommunicationFailures)
                        {
                            FileStorageSingletonBase<CommunicationFailuresModel>.Instance.CommunicationFailures.ForEach(a => a.Toasted = true);
                        }
                        FileStorageSingletonBase<CommunicationFailuresModel>.Instance.Save();

                        lock (FileStorageSingletonBase<AlarmsModel>.Instance.Alarms)
                        {
                            FileStorageSingletonBase<AlarmsModel>.Instance.Alarms.ForEach(a => a.Toasted = true);
                        }
                        FileStorageSingletonBase<AlarmsModel>.Instance.Save();

                        // Called directly because setting Toasted does not raise the models'
                        // changed events here.
                        UpdateFailureInformation();
                        UpdateAlarmInformation();
                    });
            }
        }
        #endregion

        #region Toast Double Click
        public ICommand ToastDoubleClickCommand
        {
            get
            {
                return new Command(alarm =>
                {
                    // Show the alarms.
                    AlarmsView.ShowAlarms();
                });
            }
        }
        #endregion
        #endregion

        #region Delegates

        #region Show Toast Dialog Handler
        public delegate void ShowToastDialogHandler();
        public event ShowToastDialogHandler ShowToastDialog;

        private void NotifyShowToastDialog()
        {
            // Fire the event
            ShowToastDialog?.Invoke();
        }
        #endregion

        #region Hide Toast Dialog Handler
        public delegate void HideToastDialogHandler();
        public event HideToastDialogHandler HideToastDialog;

        private void NotifyHideToastDialog()
        {
            // Fire the event
            HideToastDialog?.Invoke();
        }
        #endregion
        #endregion
        #endregion

        #region Private
        #region Data
        #region Dispatcher
        private Dispatcher _dispatcher;
        #endregion

        #region Disposed
        private bool _disposed = false;
        #endregion

        #region Flag
        #region New Failure Exists
        private bool _newFailureExists = false;
        #endregion

        #region New Alarm Exists
        private bool _newAlarmExists = false;
        #endregion

        #region New Snooze
        private bool _newSnoozeCommand = false;
        #endregion
        #endregion

        #region Task
        #region Cancellation Token
        private CancellationTokenSource _cancellation;
        #endregion

        #region Task
        Task _task;
        #endregion
        #endregion
        #endregion

        #region Constructor
        /// <summary>
        /// The dispatcher must belong to the UI thread because the loop raises the show and hide
        /// events through it.
        /// </summary>
        public ToastViewModel(Dispatcher dispatcher)
        {
            // Store the dispatcher.
            _dispatcher = dispatcher;

            // Start the snooze thread.
            StartSnoozeThread();

            // Update current communication failure and alarm information.
            UpdateFailureInformation();
            UpdateAlarmInformation();
            // Lists and flags are filled before the model events are hooked, so the first
            // notification starts from current state.
            UpdateSettingsInformation();

            // Hook the model settings change.
            CommunicationFailuresModel.Instance.CommunicationFailuresChanged += UpdateFailureInformation;
            AlarmsModel.Instance.AlarmsChanged += UpdateAlarmInformation;
            SettingsModel.Instance.SettingsChanged += UpdateSettingsInformation;
        }
        #endregion

        #region Update Failure Information
        /// <summary>
        /// Brings the local failure list in line with the un-toasted persisted failures; any
        /// addition sets the new-failure flag the loop uses to show the pop-up and play the sound.
        /// </summary>
        void UpdateFailureInformation()
        {
            // Declare a list that will contain the persisted data.
            List<CommunicationFailureDataModel> persisted = null;

            // Work on a copy of it.
            lock (FileStorageSingletonBase<CommunicationFailuresModel>.Instance.CommunicationFailures)
            {
                // Make a copy of it.
                persisted = FileStorageSingletonBase<CommunicationFailuresModel>.Instance.CommunicationFailures.ToList().FindAll(a => a.Toasted == false);
            }

            // Declare destination lists.
            List<CommunicationFailureDataModel> added = new List<CommunicationFailureDataModel>();
            List<CommunicationFailureDataModel> deleted = new List<CommunicationFailureDataModel>();

            // Get the differences between the two list.
            ModelHelper.ListCommunicationFailureDifferences(persisted, CommunicationFailures.ToList(), ref added, ref deleted);

            // Iterate any items that need toasting.
            foreach (var item in added)
            {
                // Raise the alarm.
                _newFailureExists = true;

                // Add it to the local list.
                CommunicationFailures.Add(item);
            }

            // Iterate any items that are no longer present.
            foreach (var item in deleted)
            {
                // Remove it from the local list.
                CommunicationFailures.Remove(item);
            }

            // Sort it.
            Utility.Sort(CommunicationFailures, (a, b) =>
            {
                // Sort it.
                return -a.OccurrenceDate.CompareTo(b.OccurrenceDate);
            });

            // Flag whether failures exist.
            CommunicationFailuresExist = CommunicationFailures.Count > 0;
        }
        #endregion

        #region Update Alarm Information
        /// <summary>
        /// Same as UpdateFailureInformation, for alarms.
        /// </summary>
        void UpdateAlarmInformation()
        {
            // Declare a list that will contain the persisted data.
            List<AlarmDataModel> persisted = null;

            // Work on a copy of it.
            lock (FileStorageSingletonBase<AlarmsModel>.Instance.Alarms)
            {
                // Make a copy of it.
                persisted = FileStorageSingletonBase<AlarmsModel>.Instance.Alarms.ToList().FindAll(a => a.Toasted == false);
            }

            // Declare destination lists.
            List<AlarmDataModel> added = new List<AlarmDataModel>();
            List<AlarmDataModel> deleted = new List<AlarmDataModel>();

            // Get the differences between the two list.
            ModelHelper.ListAlarmDifferences(persisted, Alarms.ToList(), ref added, ref deleted);

            // Iterate any items that need toasting.
            foreach (var item in added)
            {
                // Raise the alarm.
                _newAlarmExists = true;

                // Add it to the local list.
                Alarms.Add(item);
            }

            // Iterate any items that are no longer present.
            foreach (var item in deleted)
            {
                // Remove it from the local list.
                Alarms.Remove(item);
            }

            // Sort it.
            Utility.Sort(Alarms, (a, b) =>
            {
                // Sort it.
                return -a.OccurrenceDate.CompareTo(b.OccurrenceDate);
            });

            // Flag whether alarms exist.
            AlarmsExist = Alarms.Count > 0;
        }
        #endregion

        #region Update Settings Information
        void UpdateSettingsInformation()
        {
            // Update the sound mode.
            SnoozeEnabled = ((SettingsModel.Instance.SoundMode == SoundModeEnum.Continuous_SnoozeNewAlarmSound)
                            || (SettingsModel.Instance.SoundMode == SoundModeEnum.Continuous_SnoozeNoSound));
        }
        #endregion

        #region Dispose
        public void Dispose()
        {
            // Clean up the instance.
            Dispose(true);

            // Avoid finalization.
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Only the first call does anything; later calls return at once.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            // Return if already disposed.
            if (_disposed) return;

            if (disposing)
            {
                // Stop the snooze thread.
                StopSnoozeThread();

                // Stop any notifications of backing store changes.
                CommunicationFailuresModel.Instance.CommunicationFailuresChanged -= UpdateFailureInformation;
                AlarmsModel.Instance.AlarmsChanged -= UpdateAlarmInformation;
                SettingsModel.Instance.SettingsChanged -= UpdateSettingsInformation;
            }

            // Set the disposed flag.
            _disposed = true;
        }
        #endregion

        #region Start Snooze Thread
        /// <summary>
        /// The loop ticks every 100 ms and keeps a millisecond counter. Continuous modes replay
        /// every ContinuousSoundDelay seconds when not snoozed, or once SnoozeDuration minutes pass
        /// while snoozed. Example: a delay of 15 replays after 150 ticks.
        /// </summary>
        private void StartSnoozeThread()
        {
            // Create a cancellation token.
            _cancellation = new CancellationTokenSource();
            var ct = _cancellation.Token;

            // Start a task to manage the updating.
            _task = Task.Factory.StartNew
                (() =>
                {
                    // Get the settings.
                    SettingsModel settings = SettingsModel.Instance;

                    // Save the current sound mode.
                    SoundModeEnum oldSoundMode = settings.SoundMode;

                    // Create an alert sound class.
                    AlertSound alertSound = new AlertSound();

                    // Create a timer.
                    int mSecCounter = 0;

                    // Loop until task is cancelled.
                    while (!ct.IsCancellationRequested)
                    {
                        // Wait a moment.
                        Thread.Sleep(100);
                        // The counter counts sleep time only, so real intervals run slightly
                        // longer than set.
                        mSecCounter += 100;

                        // Has the sound mode changed?
                        if (oldSoundMode != settings.SoundMode)
                        {
                            // Save the current sound mode.
                            oldSoundMode = settings.SoundMode;

                            // Reset the timer.
                            mSecCounter = 0;

                            // Cancel any snoozing.
                            Snoozed = false;
                        }

                        // If there are not any failures or alarms...
                        if (!CommunicationFailuresExist && !AlarmsExist)
                        {
                            // Reset the timer.
                            mSecCounter = 0;

                            // Hide the toast dialog.
                            _dispatcher.Invoke(new Action(() =>
                            {
                                // Hide the toast dialog.
                                HideToastDialog.Invoke();
                            }), DispatcherPriority.Send, ct);

                            // Stop any sounds.
                            alertSound.Stop();
                        }

                        // Otherwse...
                        else
                        {
                            // If there is any new alarms or failures reported by this target...
                            if ((_newAlarmExists) || (_newFailureExists))
                            {
                                // Reset the flag.
                                _newAlarmExists = _newFailureExists = false;

                                // Show the toast dialog.
                                _dispatcher.Invoke(new Action(() =>
                                {
                                    // Show the toast dialog.
                                    ShowToastDialog.Invoke();
                                }), DispatcherPriority.Send, ct);

                                // Check the sound mode.
                                switch (settings.SoundMode)
                                {
                                    // If no sound is set...
                                    case SoundModeEnum.None:

                                        // Nothing to do at the moment.
                                        break;

                                    // If just once...
                                    case SoundModeEnum.Once:

                                    // Or continuous and to snooze when a new nalarm is detected...
                                    case SoundModeEnum.Continuous_SnoozeNewAlarmSound:

                                        // Play the sound.
                                        alertSound.Play(settings.SoundFile);

                                        // Nothing more to do for now.
                                        break;


                                    // If to snooze when a new alarm is detected and not play any sound...
                                    case SoundModeEnum.Continuous_SnoozeNoSound:

                                        // If not snoozing...
                                        if (!Snoozed)
                                        {
                                            // Play the sound.
                                            alertSound.Play(settings.SoundFile);
                                        }

                                        // Nothing more to do at the moment.
                                        break;
                                }
                            }

                            // If a new snooze command has been issued...
                            if (_newSnoozeCommand)
                            {
                                // Reset the flag.
                                _newSnoozeCommand = false;

                                // Set the snooze flag and restart the timer.
                                Snoozed = true;
                                mSecCounter = 0;

                                // Hide the toast dialog.
                                _dispatcher.Invoke(new Action(() =>
                                {
                                    // Hide the toast dialog.
                                    HideToastDialog.Invoke();
                                }), DispatcherPriority.Send, ct);

                                // Stop any repeating sounds.
                                alertSound.Stop();
                            }

                            // If sounds are snoozable...
                            if ((settings.SoundMode == SoundModeEnum.Continuous_SnoozeNewAlarmSound)
                                || (settings.SoundMode == SoundModeEnum.Continuous_SnoozeNoSound))
                            {
                                // If snoozing...
                                if (Snoozed)
                                {
                                    // Convert the selected snooze duration into miliseconds.
                                    int snoozeTime = ((int)SnoozeDuration * 60 * 1000);

                                    // If is time stop snoozing...
                                    if (mSecCounter >= snoozeTime)
                                    {
                                        // Reset the timer.
                                        mSecCounter = 0;

                                        // Cancel any snoozing.
                                        Snoozed = false;

                                        // Show the toast dialog.
                                        _dispatcher.Invoke(new Action(() =>
                                        {
                                            // Show the toast dialog.
                                            ShowToastDialog.Invoke();
                                        }), DispatcherPriority.Send, ct);

                                        // Play the sound.
                                        alertSound.Play(settings.SoundFile);
                                    }
                                }

                                // Otherwise, if not snoozing...
                                else
                                {
                                    // If continuous target sound enabled...
                                    if (mSecCounter >= (settings.ContinuousSoundDelay * 1000))
                                    {
                                        // Reset the timer.
                                        mSecCounter = 0;

                                        // Show the toast dialog.
                                        _dispatcher.Invoke(new Action(() =>
                                        {
                                            // Show the toast dialog.
                                            ShowToastDialog.Invoke();
                                        }), DispatcherPriority.Send, ct);

                                        // Play the sound.
                                        alertSound.Play(settings.SoundFile);
                                    }
                                }
                            }

                            // Otherwise, as sounds are not repeating therefore...
                            else
                            {
                                // Reset the timer.
                                mSecCounter = 0;

                                // Cancel any snoozing.
                                Snoozed = false;
                            }
                        }
                    }
                }
                , ct);
        }
        #endregion

        #region Stop Snooze Thread
        /// <summary>
        /// Blocks until the loop leaves its current tick, which may include a dispatcher call and a
        /// sound fade of about half a second.
        /// </summary>
        private void StopSnoozeThread()
        {
            // If a cancellation block exists...
            if (_cancellation != null)
            {
                // Cancel the task.
                _cancellation.Cancel();
                try
                {
                    // Wait until it exits.
                    _task.Wait();
                }
                catch (AggregateException exceptions)
                {
                    // Process all execeptions.
                    foreach (var ex in exceptions.InnerExceptions)
                    {
                        // Log it.
                        Console.WriteLine(exceptions.Message + " " + ex.Message);
                    }
                }
                finally
                {
                    // Dispose of the token.
                    _cancellation.Dispose();
                }
            }
        }
        #endregion
        #endregion
    }
}
