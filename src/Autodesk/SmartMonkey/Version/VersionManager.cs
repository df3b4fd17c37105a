/*
 * Reports the client version as the version of the assembly holding VersionManager.
 */
namespace Autodesk.SmartMonkey.Version
{
    public class VersionManager
    {
        public static System.Version GetClientVersion()
        {
            return typeof(VersionManager).Assembly.GetName().Version;
        }
    }
}
