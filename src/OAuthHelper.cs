using System.Security.Cryptography;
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
}
