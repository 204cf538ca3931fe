/*
 * Adapts the static DaliLogger to the IAppLogger interface, so code expecting a logger instance
 * can use it; each method passes its arguments unchanged to the DaliLogger method of the same
 * level and holds no state.
 */
using System;
using Lorsalix.App.Common.Loggers;

namespace Dali.Common
{
    public class DaliLoggerWrapper : IAppLogger
    {
        public void Debug(string message)
        {
            DaliLogger.Debug(message);
        }

        public void Error(string message, System.Exception exception)
        {
            DaliLogger.Error(message, exception);
        }

        public void Error(string message)
        {
            DaliLogger.Error(message);
        }

        public void Info(string message)
        {
            DaliLogger.Info(message);
        }

        public void Trace(string message)
        {
            DaliLogger.Trace(message);
        }

        public void Warn(string message)
        {
            DaliLogger.Warn(message);
        }
    }
}
