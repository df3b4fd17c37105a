/*
 * Writes warnings through log4net loggers taken from LogFactory, for either a type or an object's
 * runtime type. It also finds the log file path from the first file appender on the root logger. A
 * null logger, a null object or an empty message is ignored without logging.
 */
using Autodesk.SmartMonkey.Utility.Log;
using log4net;
using log4net.Appender;
using log4net.Repository.Hierarchy;
using System;

namespace Autodesk.SmartMonkey.Utility
{
    public class LogUtilities
    {
        public static void LogWarn(Type type, string errMsg, Exception ex = null)
        {
            ILog logger = LogFactory.GetLogger(type);
            // An empty message drops the entry even when an exception is supplied.
            if (logger == null || string.IsNullOrEmpty(errMsg))
            {
                return;
            }

            if (ex == null)
            {
                logger.Warn(errMsg);
            }
            else
            {
                logger.Warn(errMsg, ex);
            }
        }

        public static void LogWarn(object obj, string errMsg, Exception ex = null)
        {
            if (obj == null)
            {
                return;
            }

            LogWarn(obj.GetType(), errMsg, ex);
        }

        public static string GetLogPath(Type type)
        {
            ILog logger = LogFactory.GetLogger(type);
            if (logger == null || logger.Logger == null)
            {
                return string.Empty;
            }

            // Get Log path from the file appender of the log4net config.
            Hierarchy h = logger.Logger.Repository as Hierarchy;
            if (h == null)
            {
                return string.Empty;
            }

            Logger rootLogger = h.Root;
            // Only appenders attached directly to the root logger are checked. The first
            // FileAppender wins, including derived types such as RollingFileAppender; if there is
            // none, the result is an empty string.
            foreach (var appender in rootLogger.Appenders)
            {
                var fa = appender as FileAppender;
                if (fa != null)
                {
                    return fa.File;
                }
            }

            return string.Empty;
        }
    }
}
