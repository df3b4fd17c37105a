/*
 * Checks the library's signed requests end to end. The OAuth header's format is checked, and its
 * HMAC-SHA1 signature is recomputed independently here. GET, POST and file upload are sent to the
 * in-process echo service, whose JSON reply shows the method, path, body, content type and headers
 * as they were received. Each test signs in first, because another test clears the access token.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using Autodesk.SmartMonkey.Utility.SingleSignOn;
using Autodesk.SmartMonkey.Version;
using ServiceStub;
using Xunit;

namespace Autodesk.SmartMonkey.Utility.Tests
{
    // The sign-in credentials are static: every test that sets them stays in this class, which xunit runs serially.
    public class SignedRequestTests
    {
        /// <summary>
        /// Runs once, when the class is first used, so every test shares one echo service.
        /// </summary>
        private static readonly string s_service = StartService();

        private static string StartService()
        {
            // Binding port 0 lets the system choose a free port. The probe is stopped again so
            // that the HttpListener can bind the same port.
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();

            string prefix = string.Format("http://127.0.0.1:{0}/", port);
            Program.Start(prefix);
            return prefix;
        }

        /// <summary>
        /// The secrets contain "&amp;" and "/", which lets the signature check prove that each
        /// secret is percent-encoded before the two are joined.
        /// </summary>
        private static void SignIn()
        {
            SingleSignOnManager.ConsumerKey = "consumer key";
            SingleSignOnManager.ConsumerSecret = "consumer&secret";
            SingleSignOnManager.AccessToken = "token";
            SingleSignOnManager.AccessTokenSecret = "token/secret";
        }

        [Fact]
        public void SignedHeaderCarriesAnHmacSha1SignatureOverUrlAndQuery()
        {
            SignIn();
            // The URL has a mixed-case host, unsorted parameters, a repeated name "a" and an
            // encoded space, so normalization is exercised.
            string header = OAuthHelper.GetSignedUrl("https://Example.com/api/items?b=2&a=x%20y&a=1", "GET");

            Assert.StartsWith("OAuth ", header);
            // The header is split at ", " and each pair only at its first "=", so an "=" inside a
            // value stays in the value.
            string[][] pairs = header.Substring("OAuth ".Length).Split(new[] { ", " }, StringSplitOptions.None)
                .Select(p => p.Split(new[] { '=' }, 2)).ToArray();
            Assert.All(pairs, p => Assert.Matches("^\"[^\"]*\"$", p[1]));
            Dictionary<string, string> args = pairs.ToDictionary(p => p[0], p => p[1].Trim('"'));
            // The parameters must appear sorted by name.
            Assert.Equal(new[] { "oauth_consumer_key", "oauth_nonce", "oauth_signature", "oauth_signature_method",
                "oauth_timestamp", "oauth_token", "oauth_version" }, pairs.Select(p => p[0]));
            Assert.Equal("consumer%20key", args["oauth_consumer_key"]);
            Assert.Equal("HMAC-SHA1", args["oauth_signature_method"]);
            Assert.Equal("token", args["oauth_token"]);
            Assert.Equal("1.0", args["oauth_version"]);
            long now = (long)(DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalSeconds;
            // The timestamp must be in Unix seconds, from one minute ago up to one second ahead.
            Assert.InRange(long.Parse(args["oauth_timestamp"]), now - 60, now + 1);

            // Parameters are sorted by name and then by value, so a=1 comes before a=x%20y. Query
            // values stay encoded as they were in the URL, and oauth_signature is left out.
            string parameters = "a=1&a=x%20y&b=2&oauth_consumer_key=consumer%20key&oauth_nonce=" + args["oauth_nonce"]
                + "&oauth_signature_method=HMAC-SHA1&oauth_timestamp=" + args["oauth_timestamp"]
                + "&oauth_token=token&oauth_version=1.0";
            // The base string is the method, the URL with a lowercased host and no query, and the
            // encoded parameters, joined by "&".
            string signatureBase = "GET&https%3A%2F%2Fexample.com%2Fapi%2Fitems&" + Uri.EscapeDataString(parameters);
            // The key is the encoded consumer secret and the encoded token secret joined by "&":
            // consumer%26secret&token%2Fsecret.
            using (HMACSHA1 hmac = new HMACSHA1(Encoding.ASCII.GetBytes("consumer%26secret&token%2Fsecret")))
            {
                string signature = Convert.ToBase64String(hmac.ComputeHash(Encoding.ASCII.GetBytes(signatureBase)));
                Assert.Equal(Uri.EscapeDataString(signature), args["oauth_signature"]);
            }

            // Splitting at quotes puts the second quoted value at index 3, which by the order
            // checked above is oauth_nonce. Two calls must get different nonces.
            Assert.NotEqual(args["oauth_nonce"], OAuthHelper.GetSignedUrl("https://example.com/api/items", "GET").Split('"')[3]);
        }

        [Fact]
        public void PostSendsJsonBodyWithSignatureAndClientVersion()
        {
            SignIn();
            // The body is serialized as JSON with its members in alphabetical order, which is why
            // Count precedes Name below.
            Echo echo = WebUtilities.ExecuteRequest<Echo, UtilityTests.Settings>(s_service + "items",
                new UtilityTests.Settings { Name = "new item", Count = 2 }, HttpMethod.Post);

            Assert.Equal("POST", echo.Method);
            Assert.Equal("/items", echo.Path);
            Assert.Equal("{\"Count\":2,\"Name\":\"new item\"}", echo.Body);
            Assert.Equal("application/json; charset=utf-8", echo.ContentType);
            Assert.StartsWith("OAuth oauth_consumer_key=\"consumer%20key\"", echo.Authorization);
            Assert.Contains("oauth_signature=", echo.Authorization);
            // The ClientVersion header must carry the assembly version.
            Assert.Equal(VersionManager.GetClientVersion().ToString(), echo.ClientVersion);
            // The request and its response time must be written to the shared log file.
            Assert.Contains("DoHttpRequest: " + s_service + "items Response time: ", UtilityTests.ReadLog());
        }

        [Fact]
        public void GetToConstructedUriSendsEncodedQueryValues()
        {
            SignIn();
            // The prefix is inserted unencoded, while "a b&c" becomes a%20b%26c and "x/y" becomes
            // x%2Fy.
            string uri = WebUtilities.ConstructUri("{0}search?q={1}&tag={2}", s_service, "a b&c", "x/y");
            Echo echo = WebUtilities.ExecuteRequest<Echo, UtilityTests.Settings>(uri, null, HttpMethod.Get);

            Assert.Equal("GET", echo.Method);
            Assert.Equal("/search?q=a%20b%26c&tag=x%2Fy", echo.Path);
            Assert.StartsWith("OAuth ", echo.Authorization);
        }

        [Fact]
        public void PostFileUploadsTheStream()
        {
            SignIn();
            using (MemoryStream stream = new MemoryStream(Encoding.UTF8.GetBytes("file content")))
            {
                // PostFile returns the raw response text, so it is parsed here.
                Echo echo = JsonUtilities.JsonToObj<Echo>(WebUtilities.PostFile(s_service + "files", stream, "text/plain"));

                Assert.Equal("POST", echo.Method);
                Assert.Equal("file content", echo.Body);
                Assert.Equal("text/plain", echo.ContentType);
                Assert.StartsWith("OAuth ", echo.Authorization);
            }
        }

        [Fact]
        public void SignedOutGivesNoHeaderAndNoResponse()
        {
            SignIn();
            // Clearing the access token alone counts as signed out: the header is empty and
            // ExecuteRequest returns null.
            SingleSignOnManager.AccessToken = null;
            Assert.Equal(string.Empty, OAuthHelper.GetSignedUrl("https://example.com/api/items", "GET"));
            Assert.Null(WebUtilities.ExecuteRequest<Echo, UtilityTests.Settings>(s_service + "items",
                new UtilityTests.Settings { Name = "new item" }, HttpMethod.Post));
        }
    }
}
