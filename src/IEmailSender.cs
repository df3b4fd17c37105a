/*
 * Declares two email-sending operations; the second also takes a WPF DependencyObject parent.
 */
using System.Windows;

namespace Autodesk.SmartMonkey.Utility
{
    public interface IEmailSender
    {
        void SendEmail(string mailTo);
        void SendEmailWithAlert(string mailTo, DependencyObject parent);
    }
}
