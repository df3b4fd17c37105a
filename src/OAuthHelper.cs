/*
 * Builds OAuth Authorization header values from the credentials held by SingleSignOnManager.
 * GetSignedUrl gathers the protocol parameters and merges in the URL's query parameters for
 * signing only. It hands the parameter lists to ParseParameters, once in signature-base form and
 * once in header form. The header carries only the oauth_ parameters, so the query string must
 * still travel in the URL itself.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Web;
using Autodesk.SmartMonkey.Utility.SingleSignOn;
using log4net;
using Autodesk.SmartMonkey.Utility.Log;

namespace Autodesk.SmartMonkey.Utility
{
    public enum ParsingMode
    {
        ParseForRequestContent,
        ParseForInlineQuery,
        ParseForHeaderArguments,
        ParseForSignatureBaseString,
    }

    public class OAuthHelper
    {
        private static readonly ILog s_logger = LogFactory.GetLogger(typeof(OAuthHelper));

        // Returns the OAuth 1.0 (RFC 5849) Authorization header value that signs the request with HMAC-SHA1,
        // or string.Empty when the user is signed out.
        public static string GetSignedUrl(string url, string httpMethod)
        {
            // A missing access token means the user is signed out. The empty result is how
            // CreateHttpRequest in WebUtilities detects this.
            if (string.IsNullOrEmpty(SingleSignOnManager.AccessToken))
            {
                return string.Empty;
            }

            try
            {
                Uri uri = new Uri(url);
                List<KeyValuePair<string, string>> oauthParameters = new List<KeyValuePair<string, string>>
                {
                    new KeyValuePair<string, string>("oauth_consumer_key", SingleSignOnManager.ConsumerKey),
                    new KeyValuePair<string, string>("oauth_nonce", Guid.NewGuid().ToString("N")),
                    new KeyValuePair<string, string>("oauth_signature_method", "HMAC-SHA1"),
                    new KeyValuePair<string, string>("oauth_timestamp", DateTimeOffset.UtcNow.ToUnixTimeSeconds().ToString()),
                    new KeyValuePair<string, string>("oauth_token", SingleSignOnManager.AccessToken),
                    new KeyValuePair<string, string>("oauth_version", "1.0"),
                };

                // Signing covers the oauth parameters plus every query parameter, but the
                // signature is added only to oauthParameters, which become the header.
                List<KeyValuePair<string, string>> signatureParameters = new List<KeyValuePair<string, string>>(oauthParameters);
                // Query pairs are decoded here and re-encoded in ParseParameters, so each value is
                // encoded exactly once in the parameter string. For example, "?q=a%20b&x"
                // contributes q = "a b" and x = "".
                foreach (string pair in uri.Query.TrimStart('?').Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    string[] nameValue = pair.Split(new[] { '=' }, 2);
                    signatureParameters.Add(new KeyValuePair<string, string>(HttpUtility.UrlDecode(nameValue[0]),
                        nameValue.Length > 1 ? HttpUtility.UrlDecode(nameValue[1]) : string.Empty));
                }

                // The base string is the upper-cased method, the encoded scheme, host and path,
                // and the encoded sorted parameter string, joined by '&'. GetLeftPart drops the
                // query and fragment.
                string signatureBase = string.Format("{0}&{1}&{2}", httpMethod.ToUpper(),
                    CommonUtilities.EncodeQueryString(uri.GetLeftPart(UriPartial.Path)),
                    CommonUtilities.EncodeQueryString(ParseParameters(signatureParameters, ParsingMode.ParseForSignatureBaseString)));
                // The key is the encoded consumer secret and the encoded token secret joined by
                // '&'.
                string signingKey = CommonUtilities.EncodeQueryString(SingleSignOnManager.ConsumerSecret) + "&"
                    + CommonUtilities.EncodeQueryString(SingleSignOnManager.AccessTokenSecret);

                using (HMACSHA1 hmac = new HMACSHA1(Encoding.ASCII.GetBytes(signingKey)))
                {
                    string signature = Convert.ToBase64String(hmac.ComputeHash(Encoding.ASCII.GetBytes(signatureBase)));
                    oauthParameters.Add(new KeyValuePair<string, string>("oauth_signature", signature));
                }

                return "OAuth " + ParseParameters(oauthParameters, ParsingMode.ParseForHeaderArguments);
            }
            catch (UriFormatException ex)
            {
                s_logger.Warn(string.Format("Cannot sign the request to {0}", url), ex);
                return string.Empty;
            }
        }

        // Encodes the parameters and sorts them by name, then by value: name="value" pairs joined by ", " for the header,
        // name=value pairs joined by '&' otherwise.
        private static string ParseParameters(IEnumerable<KeyValuePair<string, string>> parameters, ParsingMode mode)
        {
            // For example, oauth_token=ab and oauth_nonce=1 become oauth_nonce="1",
            // oauth_token="ab" in header mode, and oauth_nonce=1&oauth_token=ab in any other mode.
            string format = mode == ParsingMode.ParseForHeaderArguments ? "{0}=\"{1}\"" : "{0}={1}";
            string separator = mode == ParsingMode.ParseForHeaderArguments ? ", " : "&";

            return string.Join(separator, parameters
                .Select(p => new KeyValuePair<string, string>(CommonUtilities.EncodeQueryString(p.Key), CommonUtilities.EncodeQueryString(p.Value)))
                .OrderBy(p => p.Key, StringComparer.Ordinal)
                .ThenBy(p => p.Value, StringComparer.Ordinal)
                .Select(p => string.Format(format, p.Key, p.Value)));
        }
    }
}
