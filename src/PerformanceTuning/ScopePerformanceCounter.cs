/*
 * Times a scope from construction to Dispose, so a using block around code logs "scope counter: N
 * ms" at Info level. With a null logger it only stops the watch.
 */
using System;
using System.Diagnostics;
using log4net;

namespace Autodesk.SmartMonkey.Utility.PerformanceTuning
{
    public class ScopePerformanceCounter : IDisposable
    {
        private readonly string m_scope;
        private readonly string m_counterName;
        private readonly ILog m_logger;
        /// <summary>
        /// A field initializer runs before the constructor body, so timing starts as soon as the
        /// object is created.
        /// </summary>
        private readonly Stopwatch m_stopwatch = Stopwatch.StartNew();

        public ScopePerformanceCounter(string scope, string counterName, ILog logger)
        {
            m_scope = scope;
            m_counterName = counterName;
            m_logger = logger;
        }

        public void Dispose()
        {
            m_stopwatch.Stop();
            if (m_logger != null)
            {
                m_logger.Info(string.Format("{0} {1}: {2} ms", m_scope, m_counterName, m_stopwatch.ElapsedMilliseconds));
            }
        }
    }
}
