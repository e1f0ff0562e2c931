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

                Assert.Equal(new[] { newer, older }, viewModel.Alarms);
                Assert.Equal(new[] { failure }, viewModel.CommunicationFailures);
                Assert.True(viewModel.AlarmsExist);
                Assert.True(viewModel.CommunicationFailuresExist);

                viewModel.DismissCommand.Execute(null);

                Assert.Empty(viewModel.Alarms);
                Assert.Empty(viewModel.CommunicationFailures);
                Assert.False(viewModel.AlarmsExist || viewModel.CommunicationFailuresExist);
                Assert.True(JsonConvert.DeserializeObject<AlarmsModel>(File.ReadAllText(_folder.File("Alarms.json"))).Alarms.All(a => a.Toasted));
                Assert.True(JsonConvert.DeserializeObject<CommunicationFailuresModel>(File.ReadAllText(_folder.File("CommunicationFailures.json"))).CommunicationFailures.Single().Toasted);
            }
        }

        [Fact]
        public void SavedSettingsHoldThePasswordEncrypted()
        {
            var target = new AspectTargetModel { HostName = "settings", Port = 80, User = "operator", EncryptedEditPassword = "plain-secret" };
            SettingsModel.Instance.AspectTargets = new List<AspectTargetModel> { target };
            SettingsModel.Instance.Save();

            string text = File.ReadAllText(_folder.File("Settings.json"));
            Assert.DoesNotContain("plain-secret", text);
            var stored = JsonConvert.DeserializeObject<SettingsModel>(text).AspectTargets.Single();
            using (var encryption = new DataEncryption())
            {
                Assert.Equal("plain-secret", encryption.Decrypt(stored.Password));
            }
        }
    }
}
