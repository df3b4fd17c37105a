/*
 * Holds two settable statics, a TaskScheduler and a DependencyObject, that are null until some
 * code assigns them.
 */
using System.Windows;
using System.Threading.Tasks;

namespace Autodesk.SmartMonkey.Utility
{
    public class WPFUtility
    {

        public static TaskScheduler UITaskScheduler
        {
            get;
            set;
        }

        public static DependencyObject MainWindow
        {
            get;
            set;
        }
    }
}
