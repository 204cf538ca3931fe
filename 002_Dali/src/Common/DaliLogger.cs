/*
 * Static facade that forwards each message to a single NLog logger named "General", created once
 * when the class is first used.
 */
using System;
using NLog;

namespace Dali.Common
{
    public class DaliLogger
    {
        private static Logger _Logger = LogManager.GetLogger("General");

        public static void Trace(string message)
        {
            _Logger.Trace(message);
        }

        public static void Debug(string message)
        {
            _Logger.Debug(message);
        }

        public static void Info(string message)
        {
            _Logger.Info(message);
        }

        public static void Warn(string message)
        {
            _Logger.Warn(message);
        }

        public static void Error(string message)
        {
            _Logger.Error(message);
        }

        public static void Error(string message, Exception exception)
        {
            // The exception overload uses NLog's ErrorException so the exception is logged
            // together with the message.
            _Logger.ErrorException(message, exception);
        }
    }
}
