/*
 * Polls a configured set of alarm targets on a background task once per second, fetching each
 * target's active alarms over HTTP and reconciling them into shared, persisted alarm and
 * communication-failure stores. Start launches the loop. Each tick copies the targets from the
 * settings store, prunes stored entries whose target has disappeared every fifteen ticks, and
 * queries every target whose poll flag is set. An OK status sends the filtered alarms to
 * UpdateAlarmInformation and any other status goes to UpdateFailureInformation. Both lock the
 * store lists, save, then raise change notifications on the dispatcher given to Start. Stop
 * cancels the loop and waits for it.
 */
using Newtonsoft.Json;
using AspectAlarmNotifier.Models;
using AspectAlarmNotifier.Helpers;
using System;
using System.IO;
using System.Net;
using System.Linq;
using System.Text;
using System.Windows.Threading;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace AspectAlarmNotifier.Controller
{
    public class AlarmController
    {
        /// <summary>
        /// Number of one-second ticks between pruning passes; the counter starts at this value, so
        /// the first tick prunes at once (15 becomes 16, which is &gt;= 15, and the counter resets
        /// to 0), then every 15 ticks after that.
        /// </summary>
        private const int missingTargetCheckTimeout = 15;

        /// <summary>
        /// Created lazily by Instance under _singleInstanceLock.
        /// </summary>
        private static AlarmController _instance = null;
        private static readonly object _singleInstanceLock = new object();

        /// <summary>
        /// Replaced on every Start; its token is also passed to every dispatcher.Invoke below, so
        /// the update methods need Start to have run first.
        /// </summary>
        private CancellationTokenSource _cancellation;
        /// <summary>
        /// The unwrapped polling loop that Stop waits on.
        /// </summary>
        private Task _task;

        public static AlarmController Instance
        {
            get
            {
                // The lock makes concurrent first reads create just one instance.
                lock (_singleInstanceLock)
                {
                    if (_instance == null)
                    {
                        _instance = new AlarmController();
                    }
                    return _instance;
                }
            }
        }

        /// <summary>
        /// dispatcher is used only to raise store change notifications synchronously on its thread
        /// at Send priority.
        /// </summary>
        public void Start(Dispatcher dispatcher)
        {
            _cancellation = new CancellationTokenSource();
            CancellationToken ct = _cancellation.Token;

            // StartNew with an async lambda yields a Task<Task>; Unwrap makes _task track the
            // whole loop rather than only its first synchronous part, so Stop's Wait really blocks
            // until the loop ends.
            _task = Task.Factory.StartNew(async () =>
            {
                int missingTargetCheck = missingTargetCheckTimeout;

                while (!ct.IsCancellationRequested)
                {
                    // Cancellation during the delay throws outside the try block below, which ends
                    // the loop with a canceled task; Stop sees that as an AggregateException.
                    await Task.Delay(1000, ct);
                    if (ct.IsCancellationRequested)
                        break;

                    try
                    {
                        List<AspectTargetModel> targets;
                        // Copying under the lock lets the loop iterate a snapshot that edits to
                        // the settings list cannot invalidate; the target objects themselves are
                        // still shared with the settings store.
                        lock (FileStorageSingletonBase<SettingsModel>.Instance.AspectTargets)
                        {
                            targets = FileStorageSingletonBase<SettingsModel>.Instance.AspectTargets.ToList();
                        }

                        if (++missingTargetCheck >= missingTargetCheckTimeout)
                        {
                            missingTargetCheck = 0;
                            RemoveAlarmsAndFailureForMissingSites(targets, dispatcher);
                        }

                        foreach (AspectTargetModel target in targets)
                        {
                            if (ct.IsCancellationRequested)
                                break;
                            // Incremented on every tick for every target, whether or not the
                            // target is queried on that tick.
                            target.LastPolled++;

                            if (target.IsPollFlagged)
                            {
                                // The flag is cleared before the request, so a target is queried
                                // once per flag no matter what status comes back.
                                target.ClearPollFlag();
                                if (ct.IsCancellationRequested)
                                    break;

                                List<AlarmDataModel> alarmsFromAspect = null;
                                // alarmsFromAspect is reset to a new empty list before any early
                                // return, so it is never null here.
                                HTTPStatusEnum status = GetAlarmFromSite(target, ref alarmsFromAspect);
                                if (ct.IsCancellationRequested)
                                    break;

                                if (status == HTTPStatusEnum.OK)
                                {
                                    UpdateAlarmInformation(target, alarmsFromAspect, dispatcher);
                                }
                                else
                                {
                                    UpdateFailureInformation(target, status, dispatcher);
                                }
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        Console.WriteLine(e.Message);
                    }
                }
            }, ct).Unwrap();
        }

        /// <summary>
        /// Does nothing if Start was never called. Wait rethrows the loop's cancellation or fault
        /// wrapped in an AggregateException, which is logged here and not propagated.
        /// </summary>
        public void Stop()
        {
            if (_cancellation != null)
            {
                _cancellation.Cancel();
                try
                {
                    _task.Wait();
                }
                catch (AggregateException exception)
                {
                    foreach (var e in exception.InnerExceptions)
                    {
                        Console.WriteLine(exception.Message + " " + e.Message);
                    }
                }
                finally
                {
                    _cancellation.Dispose();
                }
            }
        }

        /// <summary>
        /// Maps each stage's failure to its own status: DNSLookupError, LoginFailed, RequestFailed
        /// or InvalidResponse. Exceptions that no inner catch handles, including ones thrown inside
        /// those handlers, reach the outer catch and become RequestFailed.
        /// </summary>
        public HTTPStatusEnum GetAlarmFromSite(AspectTargetModel target, ref List<AlarmDataModel> alarmsFromAspect)
        {
            alarmsFromAspect = new List<AlarmDataModel>();

            try
            {
                string ipAddress = "";
                try
                {
                    ipAddress = System.Net.IPAddress.Parse(target.HostName).ToString();
                }
                catch (Exception)
                {
                    try
                    {
                        List<string> ips = Dns.GetHostEntry(target.HostName).AddressList.Where(ip => ip.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork).Select(ip => ip.ToString()).ToList();
                        if(ips.Count == 0)
                        {
                            throw new Exception("Host name did not resolve.");
                        }
                        ipAddress = ips[0];
                    }
                    catch (Exception)
                    {
                        return HTTPStatusEnum.DNSLookupError;
                    }
                }

                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(String.Format("http://{0}:{1}/servlets/MapServices", ipAddress, target.Port));
                request.UserAgent = "Alarm Notifier";
                request.Method = "POST";
                request.ContentType = "application/json, text/plain, */*";

                byte[] credentialBuffer = null;
                try
                {
                    // A failure to decrypt the stored password reports LoginFailed before any
                    // network traffic takes place.
                    using (var encryption = new DataEncryption())
                    {
                        credentialBuffer = new UTF8Encoding().GetBytes(target.User + ":" + encryption.Decrypt(target.Password));
                    }
                }
                catch (Exception)
                {
                    return HTTPStatusEnum.LoginFailed;
                }

                // Basic authentication carries the Base64 form of the UTF-8 bytes of
                // "user:password".
                string base64 = Convert.ToBase64String(credentialBuffer);
                request.Headers.Add("Authorization", "Basic " + base64);

                // A cookie named "global" holds URL-encoded JSON with the user name and the same
                // Base64 credentials. It is registered for the target's host name and port.
                string cookieData = WebUtility.UrlEncode("{\"currentUser\":{\"username\":\"" + target.User + "\",\"authdata\":\"" + base64 + "\"},\"loggedIn\":true,\"lang\":\"en\" }");
                CookieContainer cookies = new CookieContainer();
                Cookie cookie = new Cookie("global", cookieData);
                cookies.Add(new Uri(String.Format("http://{0}:{1}", target.HostName, target.Port)), cookie);
                request.CookieContainer = cookies;

                // RequestTimeout is stored in seconds; for example, 10 becomes 10000 ms.
                request.Timeout = FileStorageSingletonBase<SettingsModel>.Instance.RequestTimeout * 1000;

                // The body is always the same activeAlarms command. ContentLength must be set to
                // its byte count before the request stream is opened.
                string data = "{\"cmd\":\"activeAlarms\"}";
                byte[] dataBytes = new UTF8Encoding().GetBytes(data);
                request.ContentLength = dataBytes.Length;

                try
                {
                    using (Stream stream = request.GetRequestStream())
                    {
                        stream.Write(dataBytes, 0, dataBytes.Length);
                    }
                }
                catch (Exception)
                {
                    return HTTPStatusEnum.RequestFailed;
                }

                WebResponse response = null;
                try
                {
                    response = request.GetResponse();
                }
                catch(WebException e)
                {
                    // A 401 response means the credentials were rejected; every other HTTP error
                    // is treated as a general request failure.
                    if (((HttpWebResponse)e.Response).StatusCode == HttpStatusCode.Unauthorized)
                    {
                        return HTTPStatusEnum.LoginFailed;
                    }
                    else
                    {
                        return HTTPStatusEnum.RequestFailed;
                    }
                }
                catch (Exception)
                {
                    return HTTPStatusEnum.RequestFailed;
                }

                String stringAlarms;
                // The response is disposed once its body has been read in full.
                using (response)
                {
                    stringAlarms = new StreamReader(response.GetResponseStream()).ReadToEnd();
                }

                try
                {
                    // Malformed JSON, or JSON without the expected fields, throws during
                    // conversion and is reported as InvalidResponse.
                    alarmsFromAspect = ConvertAlarmStringToAlarmDataObjects(target, stringAlarms);
                }
                catch (Exception)
                {
                    return HTTPStatusEnum.InvalidResponse;
                }

                return HTTPStatusEnum.OK;
            }
            catch (Exception)
            {
                return HTTPStatusEnum.RequestFailed;
            }
        }

        /// <summary>
        /// Reads the response dynamically, expecting a top-level activeAlarms array whose items
        /// have lower-case fields. Only alarms strictly past the target's priority threshold are
        /// kept. For example, with Priority 5 and GreaterThan, alarms with priority 7 are kept and
        /// those with 5 or 3 are dropped; any other comparison value keeps those below 5 instead.
        /// </summary>
        private List<AlarmDataModel> ConvertAlarmStringToAlarmDataObjects(AspectTargetModel target, string stringAlarms)
        {
            List<AlarmDataModel> alarmsFromAspect = new List<AlarmDataModel>();

            dynamic jsonObject = JsonConvert.DeserializeObject(stringAlarms);
            foreach (var alarm in jsonObject.activeAlarms)
            {
                dynamic priority = alarm.priority;
                bool foundMatch = false;
                if (target.PriorityComparison == PriorityComparisonEnum.GreaterThan)
                {
                    if (priority > target.Priority)
                    {
                        foundMatch = true;
                    }
                }
                else
                {
                    if (priority < target.Priority)
                    {
                        foundMatch = true;
                    }
                }

                if (foundMatch)
                {
                    AlarmDataModel newAlarm = new AlarmDataModel()
                    {
                        Target = target,
                        Id = alarm.alarmid,
                        OccurrenceDate = alarm.occurrencedate,
                        ApplicationName = alarm.applicationname,
                        AlarmName = alarm.alarmname,
                        Description = alarm.description,
                        Value = alarm.value,
                        Priority = priority,
                        Status = alarm.status
                    };

                    alarmsFromAspect.Add(newAlarm);
                }
            }

            return alarmsFromAspect;
        }

        /// <summary>
        /// Removes stored failures and alarms whose target hash matches no target in the snapshot;
        /// an empty snapshot removes every entry. Iterating a ToList copy lets entries be removed
        /// from the live list during the loop.
        /// </summary>
        public void RemoveAlarmsAndFailureForMissingSites(List<AspectTargetModel> targets, Dispatcher dispatcher)
        {
            bool removedFailure = false;
            lock (FileStorageSingletonBase<CommunicationFailuresModel>.Instance.CommunicationFailures)
            {
                foreach (var f in FileStorageSingletonBase<CommunicationFailuresModel>.Instance.CommunicationFailures.ToList().Where(a => !targets.Any(b => b.Hash == a.Target.Hash) || targets.Count == 0))
                {
                    removedFailure = true;
                    FileStorageSingletonBase<CommunicationFailuresModel>.Instance.CommunicationFailures.Remove(f);
                }

                if (removedFailure)
                {
                    // The store is saved only when something was actually removed.
                    FileStorageSingletonBase<CommunicationFailuresModel>.Instance.Save();
                }
            }

            if (removedFailure)
            {
                // Notifying after the lock is released means this thread never holds the lock
                // while it blocks waiting on the dispatcher thread.
                dispatcher.Invoke(() =>
                {
                    FileStorageSingletonBase<CommunicationFailuresModel>.Instance.NotifyCommunicationFailuresChanged();
                }, DispatcherPriority.Send, _cancellation.Token);
            }

            bool removedAlarms = false;
            lock (FileStorageSingletonBase<AlarmsModel>.Instance.Alarms)
            {
                foreach (var f in FileStorageSingletonBase<AlarmsModel>.Instance.Alarms.ToList().Where(a => !targets.Any(b => b.Hash == a.Target.Hash) || targets.Count == 0))
                {
                    removedAlarms = true;
                    FileStorageSingletonBase<AlarmsModel>.Instance.Alarms.Remove(f);
                }

                if (removedAlarms)
                {
                    FileStorageSingletonBase<AlarmsModel>.Instance.Save();
                }
            }

            if (removedAlarms)
            {
                dispatcher.Invoke(() =>
                {
                    FileStorageSingletonBase<AlarmsModel>.Instance.NotifyAlarmsChanged();
                }, DispatcherPriority.Send, _cancellation.Token);
            }
        }

        /// <summary>
        /// A successful poll clears every failure recorded for the target, then reconciles its
        /// stored alarms against the fetched ones by Id. For example, stored {1,2} and fetched
        /// {2,3}: alarm 2 keeps its object but takes the new Description and Status, 3 is added and
        /// 1 is removed.
        /// </summary>
        private void UpdateAlarmInformation(AspectTargetModel target, List<AlarmDataModel> alarmsFromAspect, Dispatcher dispatcher)
        {
            lock (FileStorageSingletonBase<CommunicationFailuresModel>.Instance.CommunicationFailures)
            {
                // FindAll returns a separate list, so removing from the live list inside this loop
                // is allowed.
                foreach (var f in FileStorageSingletonBase<CommunicationFailuresModel>.Instance.CommunicationFailures.FindAll(a => a.Target.Hash == target.Hash))
                {
                    FileStorageSingletonBase<CommunicationFailuresModel>.Instance.CommunicationFailures.Remove(f);
                }

                // Saved unconditionally, even when the target had no failures.
                FileStorageSingletonBase<CommunicationFailuresModel>.Instance.Save();
            }

            lock (FileStorageSingletonBase<AlarmsModel>.Instance.Alarms)
            {
                // Taken before the additions below, so newly added alarms are not removed again in
                // the last pass.
                List<AlarmDataModel> siteAlarmsFromMasterList = FileStorageSingletonBase<AlarmsModel>.Instance.Alarms.FindAll(a => a.Target.Hash == target.Hash);

                foreach (var f in siteAlarmsFromMasterList)
                {
                    AlarmDataModel alarmFromAspect = alarmsFromAspect.FirstOrDefault(a => a.Id == f.Id);
                    if (alarmFromAspect != null)
                    {
                        f.Description = alarmFromAspect.Description;
                        f.Status = alarmFromAspect.Status;
                    }
                }

                foreach (var f in alarmsFromAspect.Where(a => !siteAlarmsFromMasterList.Any(b => a.Id == b.Id)))
                {
                    FileStorageSingletonBase<AlarmsModel>.Instance.Alarms.Add(f);
                }

                foreach (var f in siteAlarmsFromMasterList.Where(a => !alarmsFromAspect.Any(b => a.Id == b.Id)))
                {
                    FileStorageSingletonBase<AlarmsModel>.Instance.Alarms.Remove(f);
                }

                FileStorageSingletonBase<AlarmsModel>.Instance.Save();
            }

            // Both notifications are raised on every successful poll, even when nothing changed.
            dispatcher.Invoke(() =>
            {
                FileStorageSingletonBase<CommunicationFailuresModel>.Instance.NotifyCommunicationFailuresChanged();
                FileStorageSingletonBase<AlarmsModel>.Instance.NotifyAlarmsChanged();
            }, DispatcherPriority.Send, _cancellation.Token);
        }

        /// <summary>
        /// Records a failed poll for the target. Existing entries get the new status but keep their
        /// OccurrenceDate, so the date marks the start of an unbroken run of failures. Otherwise a
        /// new entry stamped with the current local time is added. Stored alarms for the target are
        /// left untouched.
        /// </summary>
        public void UpdateFailureInformation(AspectTargetModel target, HTTPStatusEnum status, Dispatcher dispatcher)
        {
            lock (FileStorageSingletonBase<CommunicationFailuresModel>.Instance.CommunicationFailures)
            {
                List<CommunicationFailureDataModel> targetFailures = FileStorageSingletonBase<CommunicationFailuresModel>.Instance.CommunicationFailures.ToList().FindAll(a => a.Target.Hash == target.Hash);
                if (targetFailures.Count > 0)
                {
                    foreach (var f in targetFailures)
                    {
                        f.CommunicationFailureStatus = status;
                    }
                }
                else
                {
                    FileStorageSingletonBase<CommunicationFailuresModel>.Instance.CommunicationFailures.Add(new CommunicationFailureDataModel()
                    {
                        Target = target,
                        CommunicationFailureStatus = status,
                        OccurrenceDate = DateTime.Now
                    });
                }

                FileStorageSingletonBase<CommunicationFailuresModel>.Instance.Save();
            }
            // Raised after the lock is released, as in the other update methods.
            dispatcher.Invoke(() =>
            {
                FileStorageSingletonBase<CommunicationFailuresModel>.Instance.NotifyCommunicationFailuresChanged();
            }, DispatcherPriority.Send, _cancellation.Token);
        }
    }
}
