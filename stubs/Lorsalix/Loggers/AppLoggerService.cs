// Stand-in for the maker's application library (Lorsalix.App): the application's logger service.
namespace Lorsalix.App.Common.Loggers
{
    using System;
    using System.Diagnostics;

    public interface IAppLogger
    {
        void Trace(string message);

        void Debug(string message);

        void Info(string message);

        void Warn(string message);

        void Error(string message);

        void Error(string message, Exception exception);
    }

    /// <summary>
    /// Holds the logger the application registers; until one is registered, messages go to
    /// System.Diagnostics.Trace.
    /// </summary>
    public static class AppLoggerService
    {
        private static IAppLogger _DefaultService = new TraceLogger();

        public static IAppLogger DefaultService
        {
            get { return _DefaultService; }
        }

        public static void Initialise(IAppLogger logger)
        {
            _DefaultService = logger;
        }

        private class TraceLogger : IAppLogger
        {
            public void Trace(string message) { System.Diagnostics.Trace.WriteLine(message, "Trace"); }

            public void Debug(string message) { System.Diagnostics.Trace.WriteLine(message, "Debug"); }

            public void Info(string message) { System.Diagnostics.Trace.TraceInformation(message); }

            public void Warn(string message) { System.Diagnostics.Trace.TraceWarning(message); }

            public void Error(string message) { System.Diagnostics.Trace.TraceError(message); }

            public void Error(string message, Exception exception) { System.Diagnostics.Trace.TraceError(message + ": " + exception); }
        }
    }
}
