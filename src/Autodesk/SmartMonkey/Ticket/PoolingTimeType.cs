/*
 * Lists four PoolingTimeType levels: instant, fast, medium and slow.
 */
using System.Windows;
using Autodesk.SmartMonkey.Utility;

namespace Autodesk.SmartMonkey.Ticket
{
    public enum PoolingTimeType
    {
        InstantPoolingTime,
        FastPoolingTime,
        MediumPoolingTime,
        SlowPoolingTime,
    }
}
