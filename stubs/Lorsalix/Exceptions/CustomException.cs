// Stand-in for the maker's application library (Lorsalix.App): the base of the application's exceptions.
namespace Lorsalix.App.Common.Exceptions
{
    using System;

    public class CustomException : Exception
    {
        public const string DefaultMessage = "Unknown Error";

        public CustomException(bool isFatal)
            : this(DefaultMessage, isFatal)
        {
        }

        public CustomException(string message, bool isFatal)
            : base(message)
        {
            IsFatal = isFatal;
        }

        public CustomException(string message, Exception innerException, bool isFatal)
            : base(message, innerException)
        {
            IsFatal = isFatal;
        }

        /// <summary>Whether the error stops the task that raised it.</summary>
        public bool IsFatal { get; protected set; }
    }
}
