// Stand-in for the building-control server that a target points at: a small HTTP server that
// answers the notifier's activeAlarms request with the alarms in a JSON file. Not the real server.
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace AlarmServer
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            if (args.Length != 4)
            {
                Console.WriteLine("usage: AlarmServer PORT USER PASSWORD ALARMS_FILE");
                return;
            }

            Start(int.Parse(args[0]), args[1], args[2], args[3]);
            Console.WriteLine("Listening on port " + args[0] + "; Ctrl+C stops.");
            Thread.Sleep(Timeout.Infinite);
        }

        /// <summary>
        /// Answers requests on the port until the returned listener is stopped. The alarms file is a
        /// JSON array of alarms in the wire form, read again at each request.
        /// </summary>
        public static HttpListener Start(int port, string user, string password, string alarmsFile)
        {
            var listener = new HttpListener();
            listener.Prefixes.Add("http://*:" + port + "/");
            listener.Start();

            string authorization = "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(user + ":" + password));
            Task.Run(() =>
            {
                while (listener.IsListening)
                {
                    try
                    {
                        Answer(listener.GetContext(), authorization, alarmsFile);
                    }
                    catch (Exception e) when (listener.IsListening)
                    {
                        // A bad alarms file leaves that request unanswered; stopping ends the loop.
                        Console.WriteLine(e.Message);
                    }
                }
            });
            return listener;
        }

        private static void Answer(HttpListenerContext context, string authorization, string alarmsFile)
        {
            var request = context.Request;
            string body = "";
            int status;
            if (request.HttpMethod != "POST" || request.Url.AbsolutePath != "/servlets/MapServices")
            {
                status = 404;
            }
            else if (request.Headers["Authorization"] != authorization)
            {
                status = 401;
            }
            else if (Command(request) == "activeAlarms")
            {
                status = 200;
                body = new JObject { ["activeAlarms"] = JArray.Parse(File.ReadAllText(alarmsFile)) }.ToString();
            }
            else
            {
                status = 400;
            }

            Console.WriteLine(request.HttpMethod + " " + request.Url.AbsolutePath + " " + status);
            var bytes = Encoding.UTF8.GetBytes(body);
            context.Response.StatusCode = status;
            context.Response.ContentType = "application/json";
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }

        private static string Command(HttpListenerRequest request)
        {
            try
            {
                return (string)JObject.Parse(new StreamReader(request.InputStream).ReadToEnd())["cmd"];
            }
            catch (JsonException)
            {
                return null;
            }
        }
    }
}
