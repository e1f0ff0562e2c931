/*
 * Tests the stores and the toast view model against the temporary folder given by the Stores
 * collection fixture. The stores are singletons, so each test fills them directly, raises their
 * change events by hand and then reads the view model or the saved JSON files. The saved settings
 * are read back in a second application domain, where the store singletons start empty and load
 * from disk.
 */
using AspectAlarmNotifier.Controller;
using AspectAlarmNotifier.Helpers;
using AspectAlarmNotifier.Models;
using AspectAlarmNotifier.ViewModels;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Threading;
using Xunit;

namespace AspectAlarmNotifier.Tests
{
    [Collection("Stores")]
    public class StoreTests
    {
        /// <summary>
        /// This folder is shared by the whole collection, and its File method gives a store file's
        /// path inside it.
        /// </summary>
        private readonly StoreFolder _folder;

        public StoreTests(StoreFolder folder)
        {
            _folder = folder;
        }

        [Fact]
        public void ToastListsNewAlarmsAndFailuresNewestFirstAndDismissMarksThemToasted()
        {
            var target = new AspectTargetModel { HostName = "toast", Port = 8080 };
            var older = new AlarmDataModel { Target = target, Id = 1, OccurrenceDate = new DateTime(2026, 12, 1, 8, 0, 0) };
            var newer = new AlarmDataModel { Target = target, Id = 2, OccurrenceDate = new DateTime(2026, 12, 1, 9, 0, 0) };
            var failure = new CommunicationFailureDataModel { Target = target, CommunicationFailureStatus = HTTPStatusEnum.RequestFailed, OccurrenceDate = DateTime.Now };

            using (var viewModel = new ToastViewModel(Dispatcher.CurrentDispatcher))
            {
                // The lists are filled under the same locks the views take, and then the Notify
                // calls raise the events the view model listens to.
                lock (AlarmsModel.Instance.Alarms)
                {
                    AlarmsModel.Instance.Alarms.AddRange(new[] { older, newer });
                }
                lock (CommunicationFailuresModel.Instance.CommunicationFailures)
                {
                    CommunicationFailuresModel.Instance.CommunicationFailures.Add(failure);
                }
                AlarmsModel.Instance.NotifyAlarmsChanged();
                CommunicationFailuresModel.Instance.NotifyCommunicationFailuresChanged();

                // Alarm 2 has the later occurrence and is listed first, so the view model orders
                // the alarms newest first.
                Assert.Equal(new[] { newer, older }, viewModel.Alarms);
                Assert.Equal(new[] { failure }, viewModel.CommunicationFailures);
                Assert.True(viewModel.AlarmsExist);
                Assert.True(viewModel.CommunicationFailuresExist);

                // Dismiss empties both lists and saves both stores, as the JSON files read back
                // afterwards show every entry marked Toasted.
                viewModel.DismissCommand.Execute(null);

                Assert.Empty(viewModel.Alarms);
                Assert.Empty(viewModel.CommunicationFailures);
                Assert.False(viewModel.AlarmsExist || viewModel.CommunicationFailuresExist);
                Assert.True(JsonConvert.DeserializeObject<AlarmsModel>(File.ReadAllText(_folder.File("Alarms.json"))).Alarms.All(a => a.Toasted));
                Assert.True(JsonConvert.DeserializeObject<CommunicationFailuresModel>(File.ReadAllText(_folder.File("CommunicationFailures.json"))).CommunicationFailures.Single().Toasted);
            }
        }

        [Fact]
        public void SnoozeIsEnabledOnlyInTheContinuousSoundModes()
        {
            using (var viewModel = new ToastViewModel(Dispatcher.CurrentDispatcher))
            {
                // Each SoundMode change is announced with NotifySettingsChanged before the check,
                // so the view model's handler can re-evaluate SnoozeEnabled and the command's
                // CanExecute.
                SettingsModel.Instance.SoundMode = SoundModeEnum.Continuous_SnoozeNoSound;
                SettingsModel.Instance.NotifySettingsChanged();
                Assert.True(viewModel.SnoozeEnabled);
                Assert.True(viewModel.SnoozeCommand.CanExecute(null));

                SettingsModel.Instance.SoundMode = SoundModeEnum.Once;
                SettingsModel.Instance.NotifySettingsChanged();
                Assert.False(viewModel.SnoozeEnabled);
                Assert.False(viewModel.SnoozeCommand.CanExecute(null));
            }
        }

        [Fact]
        public void SavedSettingsHoldThePasswordEncryptedAndAreReadBackAtTheNextStart()
        {
            // The plain password goes into EncryptedEditPassword, and the saved file is then
            // searched to confirm that the plain text never reaches it.
            var target = new AspectTargetModel { HostName = "settings", Port = 80, User = "operator", EncryptedEditPassword = "plain-secret" };
            SettingsModel.Instance.AspectTargets = new List<AspectTargetModel> { target };
            SettingsModel.Instance.Save();

            Assert.DoesNotContain("plain-secret", File.ReadAllText(_folder.File("Settings.json")));

            // A new application domain has fresh store singletons, as at the next start.
            var nextStart = AppDomain.CreateDomain("next start", null, AppDomain.CurrentDomain.SetupInformation);
            try
            {
                // DoCallBack runs the static method inside the new domain, where
                // SettingsModel.Instance loads Settings.json afresh. The result comes back as a
                // plain string through SetData and GetData.
                nextStart.DoCallBack(ReadBackStoredTarget);
                Assert.Equal("settings:80 operator plain-secret", nextStart.GetData("target"));
            }
            finally
            {
                // Unloading in finally drops the second domain and its singletons even when the
                // assertion fails.
                AppDomain.Unload(nextStart);
            }
        }

        private static void ReadBackStoredTarget()
        {
            // FriendlyName is expected as host:port, and decrypting the stored Password must give
            // back the text that was set through EncryptedEditPassword.
            var stored = SettingsModel.Instance.AspectTargets.Single();
            using (var encryption = new DataEncryption())
            {
                AppDomain.CurrentDomain.SetData("target", stored.FriendlyName + " " + stored.User + " " + encryption.Decrypt(stored.Password));
            }
        }
    }
}
