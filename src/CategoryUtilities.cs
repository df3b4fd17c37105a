/*
 * Recognizes two special category ids by exact comparison against fixed strings. A null or empty
 * id matches neither.
 */
using System;

namespace Autodesk.SmartMonkey.Utility
{
    public class CategoryUtilities
    {
        public static bool IsUncategorizedCategory(string categoryId)
        {
            if (string.IsNullOrEmpty(categoryId))
            {
                return false;
            }
            // The comparison is ordinal and case-sensitive, so a lowercase or braced form of the
            // same GUID returns false.
            return string.Equals(categoryId, "CF622917-CA58-4F4B-80E0-2D52A9276E8F");
        }

        public static bool IsFrequentCategory(string categoryId)
        {
            if (string.IsNullOrEmpty(categoryId))
            {
                return false;
            }
            return string.Equals(categoryId, "E8BCC83E-7415-4115-92C6-A7C56760DD76");
        }
    }
}
