namespace Autodesk.SmartMonkey.Utility.SingleSignOn
{
    // The signed-in session's OAuth 1.0 credentials, set by the program once its user has signed in.
    // No access token means that the user is signed out.
    public class SingleSignOnManager
    {
        public static string ConsumerKey { get; set; }

        public static string ConsumerSecret { get; set; }

        public static string AccessToken { get; set; }

        public static string AccessTokenSecret { get; set; }
    }
}
