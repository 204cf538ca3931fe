using System;
using Lorsalix.App.Common.Exceptions;

namespace Dali.Common
{
    /// <summary>
    /// Information of the Dali exception which can be used to log and to communicate over tcp.
    /// </summary>
    public class DaliException : CustomException
    {
        /// <summary>
        /// Initialises a new instance of the DaliException with default message and fatal value to true.
        /// </summary>
        public DaliException(bool isFatal = true) : base(true) { IsFatal = isFatal; }

        /// <summary>
        /// Initialises a new instance of the DaliException with a customised message and fatal value.
        /// </summary>
        public DaliException(string message, bool isFatal = true) : base(message, true) { IsFatal = isFatal; }

        /// <summary>
        /// Initialises a new instance of the DaliException with a customised message.
        /// </summary>
        public DaliException(string message, Exception ex, bool isFatal = true) : base(message, ex, true) { IsFatal = isFatal; }

    }
}
