/*
 * Calls AlarmController.Instance.GetAlarmFromSite against an HTTP server from
 * AlarmServer.Program.Start, run on a port found free on loopback and fed from a temporary file of
 * three alarms. xUnit builds a new instance for each test, so each test gets its own port, file
 * and server, and Dispose stops the server and deletes the file. The cases cover the priority
 * rule, the status each failure maps to and a reply of the wrong shape. A last case checks that
 * Stop blocks until a poll already under way has finished.
 */
using AspectAlarmNotifier.Controller;
using AspectAlarmNotifier.Models;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Threading;
using Xunit;

namespace AspectAlarmNotifier.Tests
{
    /// <summary>
    /// Polls the stand-in alarm server (stubs/AlarmServer), started in-process on a free loopback port.
    /// </summary>
    [Collection("Stores")]
    public class PollingTests : IDisposable
    {
        private const string User = "operator";
        private const string Password = "alarm-password";

        /// <summary>
        /// Field initializers run before the constructor, so the port and the empty temp file exist
        /// before the file is written and the server starts.
        /// </summary>
        private readonly int _port = FreePort();
        private readonly string _alarmsFile = Path.GetTempFileName();
        private readonly HttpListener _server;

        public PollingTests()
        {
            // The three priorities are 90, 50 and 10. The server reads the file again at each
            // request, so a test can rewrite it before polling.
            File.WriteAllText(_alarmsFile, @"[
              { ""alarmid"": 1, ""occurrencedate"": ""2026-12-01T08:15:00"", ""applicationname"": ""Boilers"", ""alarmname"": ""Lockout"",
                ""description"": ""Boiler locked out"", ""value"": ""On"", ""priority"": 90, ""status"": ""Active"" },
              { ""alarmid"": 2, ""occurrencedate"": ""2026-12-01T09:00:00"", ""applicationname"": ""AHU"", ""alarmname"": ""Filter"",
                ""description"": ""Filter dirty"", ""value"": ""310"", ""priority"": 50, ""status"": ""Active"" },
              { ""alarmid"": 3, ""occurrencedate"": ""2026-12-01T10:30:00"", ""applicationname"": ""Zone 3"", ""alarmname"": ""High Temperature"",
                ""description"": ""Above setpoint"", ""value"": ""27.4"", ""priority"": 10, ""status"": ""Acknowledged"" }
            ]");
            _server = AlarmServer.Program.Start(_port, User, Password, _alarmsFile);
        }

        public void Dispose()
        {
            _server.Stop();
            File.Delete(_alarmsFile);
        }

        private static int FreePort()
        {
            // Port 0 lets the system choose an unused port, which is read back and released so
            // that the caller can either bind it or leave it with nothing listening.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        private AspectTargetModel Target(string hostName, int port, string password)
        {
            var target = new AspectTargetModel { HostName = hostName, Port = port, User = User, Priority = 50 };
            // The password is set through EncryptedEditPassword, not Password. The read-back test
            // in StoreTests shows that Password then holds a form that DataEncryption decrypts
            // back to this text.
            target.EncryptedEditPassword = password;
            return target;
        }

        /// <summary>
        /// With the target's priority at 50, GreaterThan keeps only alarm 1 (90) and LessThan keeps
        /// only alarm 3 (10). Alarm 2, at exactly 50, passes neither rule, which is why a single
        /// alarm is expected.
        /// </summary>
        [Theory]
        [InlineData(PriorityComparisonEnum.GreaterThan, 1)]
        [InlineData(PriorityComparisonEnum.LessThan, 3)]
        public void PollReturnsTheAlarmsThatPassThePriorityRule(PriorityComparisonEnum comparison, int expectedId)
        {
            var target = Target("localhost", _port, Password);
            target.PriorityComparison = comparison;
            List<AlarmDataModel> alarms = null;

            Assert.Equal(HTTPStatusEnum.OK, AlarmController.Instance.GetAlarmFromSite(target, ref alarms));

            var alarm = Assert.Single(alarms);
            // The expected values come from the same JSON the server sent, so the assertion checks
            // the mapping of each wire field to its model property.
            var sent = JArray.Parse(File.ReadAllText(_alarmsFile)).Single(a => (int)a["alarmid"] == expectedId);
            Assert.Same(target, alarm.Target);
            Assert.Equal(
                new object[] { expectedId, (DateTime)sent["occurrencedate"], (string)sent["applicationname"], (string)sent["alarmname"], (string)sent["description"], (string)sent["value"], (int)sent["priority"], (string)sent["status"] },
                new object[] { alarm.Id, alarm.OccurrenceDate, alarm.ApplicationName, alarm.AlarmName, alarm.Description, alarm.Value, alarm.Priority, alarm.Status });
        }

        /// <summary>
        /// A wrong password gets a 401 from the server. A name under the reserved .invalid domain
        /// cannot resolve. A newly found free port has no listener, so the connection is refused.
        /// </summary>
        [Theory]
        [InlineData("localhost", true, "wrong-password", HTTPStatusEnum.LoginFailed)]
        [InlineData("alarm-server.invalid", true, Password, HTTPStatusEnum.DNSLookupError)]
        [InlineData("127.0.0.1", false, Password, HTTPStatusEnum.RequestFailed)]
        public void PollReportsTheCommunicationFailure(string hostName, bool serverPort, string password, HTTPStatusEnum expected)
        {
            var target = Target(hostName, serverPort ? _port : FreePort(), password);
            List<AlarmDataModel> alarms = null;

            Assert.Equal(expected, AlarmController.Instance.GetAlarmFromSite(target, ref alarms));
            // Even on failure, the ref list comes back empty, not null.
            Assert.Empty(alarms);
        }

        [Fact]
        public void PollReportsAlarmsOfTheWrongFormAsInvalidResponse()
        {
            // A string where the alarm id must be a number stops the reply from mapping, and the
            // poll returns InvalidResponse instead of throwing.
            File.WriteAllText(_alarmsFile, @"[ { ""alarmid"": ""not a number"", ""priority"": 90 } ]");
            var target = Target("localhost", _port, Password);
            List<AlarmDataModel> alarms = null;

            Assert.Equal(HTTPStatusEnum.InvalidResponse, AlarmController.Instance.GetAlarmFromSite(target, ref alarms));
        }

        [Fact]
        public void StopWaitsForThePollInProgress()
        {
            // A raw TCP listener accepts the poll and holds it for a second before answering 401,
            // so Stop is called while the request is still open.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var accepted = new ManualResetEventSlim();
            bool answered = false;
            Task.Run(() =>
            {
                using (var client = listener.AcceptTcpClient())
                {
                    accepted.Set();
                    Thread.Sleep(1000);
                    answered = true;
                    byte[] reply = Encoding.ASCII.GetBytes("HTTP/1.1 401 Unauthorized\r\nContent-Length: 0\r\nConnection: close\r\n\r\n");
                    client.GetStream().Write(reply, 0, reply.Length);
                }
            });
            // The only configured target points at that listener, so the poll started by Start
            // reaches it without a direct call.
            SettingsModel.Instance.AspectTargets = new List<AspectTargetModel> { Target("127.0.0.1", ((IPEndPoint)listener.LocalEndpoint).Port, Password) };

            AlarmController.Instance.Start(Dispatcher.CurrentDispatcher);
            // Waiting for the accept ensures the poll has begun before Stop is called. Afterwards,
            // answered is true only if Stop blocked until the delayed handler ran.
            Assert.True(accepted.Wait(10000));
            AlarmController.Instance.Stop();

            Assert.True(answered);
            listener.Stop();
        }
    }
}
