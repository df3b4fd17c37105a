using System;

namespace Autodesk.SmartMonkey.Utility
{
    public class GUIDUtility
    {
        public static string CreateGUIDStr()
        {
            return Guid.NewGuid().ToString();
        }

        /// <summary>
        /// The leading '-' is the only marker IsTempGUIDStr checks.
        /// </summary>
        public static string CreateTempleGUIDStr()
        {
            return "-" + CreateGUIDStr();
        }

        /// <summary>
        /// A null argument throws.
        /// </summary>
        public static bool IsTempGUIDStr(string tempGuid)
        {
            //Temp guid starts with '-', otherwise it should be a formal guid.
            return tempGuid.StartsWith("-");
        }
    }
}
