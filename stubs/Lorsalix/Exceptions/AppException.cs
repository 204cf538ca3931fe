// Stand-in for the maker's application library (Lorsalix.App): an error the application shows the user.
namespace Lorsalix.App.Common.Exceptions
{
    using System;

    public class AppException : CustomException
    {
        public AppException(string message, bool isFatal)
            : base(message, isFatal)
        {
        }

        public AppException(string message, Exception innerException, bool isFatal)
            : base(message, innerException, isFatal)
        {
        }
    }
}
