// A stand-in for the program's web service, which can't be had here. It is not that service: it answers
// every request with JSON that echoes what it received, so that WebUtilities' requests can be seen end to end.
using System;
using System.IO;
using System.Net;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.Threading;

namespace ServiceStub
{
    [DataContract]
    public class Echo
    {
        [DataMember]
        public string Method { get; set; }

        [DataMember]
        public string Path { get; set; }

        [DataMember]
        public string Authorization { get; set; }

        [DataMember]
        public string ClientVersion { get; set; }

        [DataMember]
        public string ContentType { get; set; }

        [DataMember]
        public string Body { get; set; }
    }

    public class Program
    {
        public static void Main(string[] args)
        {
            string prefix = args.Length > 0 ? args[0] : "http://127.0.0.1:8731/";
            Start(prefix);
            Console.WriteLine("Service stand-in listening on " + prefix);
            Thread.Sleep(Timeout.Infinite);
        }

        // Answers the listener's requests on a background thread; the tests start the stand-in in-process this way.
        public static void Start(string prefix)
        {
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add(prefix);
            listener.Start();
            new Thread(() =>
            {
                while (true)
                {
                    Answer(listener.GetContext());
                }
            }) { IsBackground = true }.Start();
        }

        private static void Answer(HttpListenerContext context)
        {
            HttpListenerRequest request = context.Request;
            Echo echo = new Echo
            {
                Method = request.HttpMethod,
                Path = request.RawUrl,
                Authorization = request.Headers["Authorization"],
                ClientVersion = request.Headers["ClientVersion"],
                ContentType = request.ContentType,
            };
            using (StreamReader reader = new StreamReader(request.InputStream, request.ContentEncoding))
            {
                echo.Body = reader.ReadToEnd();
            }

            Console.WriteLine("{0} {1}", echo.Method, echo.Path);
            context.Response.ContentType = "application/json; charset=utf-8";
            using (Stream output = context.Response.OutputStream)
            {
                new DataContractJsonSerializer(typeof(Echo)).WriteObject(output, echo);
            }
        }
    }
}
