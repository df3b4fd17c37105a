/*
 * Runs the utility library's web calls against a service address taken from the first argument, or
 * a local one on port 8731 if none is given. It sets the static sign-in credentials first, because
 * the requests sign themselves from them. It then sends a GET to a URI built with an encoded
 * search value, a POST of a Comment, and an upload of an in-memory stream, printing parts of each
 * reply. Last, it prints the log path.
 */
using System;
using System.IO;
using System.Net.Http;
using System.Runtime.Serialization;
using System.Text;
using Autodesk.SmartMonkey.Utility;
using Autodesk.SmartMonkey.Utility.SingleSignOn;

namespace Example
{
    /// <summary>
    /// Members are filled from the reply by name, so Method, Path and Body take the values the echo
    /// service returns under those keys.
    /// </summary>
    [DataContract]
    public class Reply
    {
        [DataMember]
        public string Method { get; set; }

        [DataMember]
        public string Path { get; set; }

        [DataMember]
        public string Body { get; set; }
    }

    [DataContract]
    public class Comment
    {
        [DataMember]
        public string Text { get; set; }
    }

    public class Program
    {
        public static void Main(string[] args)
        {
            string service = args.Length > 0 ? args[0] : "http://127.0.0.1:8731/";

            // What the program sets once its user has signed in.
            SingleSignOnManager.ConsumerKey = "example-consumer";
            SingleSignOnManager.ConsumerSecret = "example-consumer-secret";
            SingleSignOnManager.AccessToken = "example-token";
            SingleSignOnManager.AccessTokenSecret = "example-token-secret";

            // ConstructUri encodes each value, so "&" cannot split the query. "open & urgent" is
            // sent as open%20%26%20urgent, as the GET test checks for "a b&c".
            string uri = WebUtilities.ConstructUri("{0}tickets?search={1}", service, "open & urgent");
            // A GET has no body, so null is passed; the second type argument only names the body
            // type.
            Reply got = WebUtilities.ExecuteRequest<Reply, Comment>(uri, null, HttpMethod.Get);
            Console.WriteLine("GET  -> {0} {1}", got.Method, got.Path);

            Reply posted = WebUtilities.ExecuteRequest<Reply, Comment>(service + "comments", new Comment { Text = "Looks good." }, HttpMethod.Post);
            Console.WriteLine("POST -> {0} {1} {2}", posted.Method, posted.Path, posted.Body);

            using (MemoryStream file = new MemoryStream(Encoding.UTF8.GetBytes("attached notes")))
            {
                Console.WriteLine("File -> {0}", WebUtilities.PostFile(service + "files", file, "text/plain"));
            }

            Console.WriteLine("Log  -> {0}", LogUtilities.GetLogPath(typeof(Program)));
        }
    }
}
