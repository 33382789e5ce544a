/*
 * Static wrapper that sends info, warning and error messages, with an optional exception, to one
 * shared log4net logger.
 */
using log4net;
using System.Reflection;

namespace CommonUtility
{
    public static class AppLogger
    {
        /// <summary>
        /// Runs in the type initializer, so the declaring type is AppLogger and every message is
        /// logged under that one logger name, whoever calls.
        /// </summary>
        public static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public static void Info(string message)
        {
            log.Info(message);
        }

        public static void Error(string message, System.Exception ex)
        {
            log.Error(message, ex);
        }

        public static void Warning(string message)
        {
            log.Warn(message);
        }
    }
}
