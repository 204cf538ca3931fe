/*
 * Exception carrying a DaliCommStatus, with a fixed message chosen from it in the constructor:
 * NoCommunication and NoInterface each have their own text, and any other status gets the
 * unknown-error text.
 */
namespace Dali.Common
{
    public class DaliNetworkException : DaliException
    {
        private const string NO_COMMUNICATION_ERR_MSG = "Communication failed. Please check the network connection.";
        private const string NO_INTERFACE_ERR_MSG = "Communication failed. No interface!";
        private const string UNKNOWN_ERR_MSG = "Unknown communication error.";

        private DaliCommStatus _Error;
        private string _ErrorMessage;

        public DaliNetworkException(DaliCommStatus error)
            : base(true)
        {
            _Error = error;

            // The message is fixed here once; the Message override returns it instead of any base
            // message.
            switch (error)
            { 
                case DaliCommStatus.NoCommunication:
                    _ErrorMessage = NO_COMMUNICATION_ERR_MSG;
                    break;
                case DaliCommStatus.NoInterface:
                    _ErrorMessage = NO_INTERFACE_ERR_MSG;
                    break;
                default:
                    _ErrorMessage = UNKNOWN_ERR_MSG;
                    break;
            }
        }

        public DaliCommStatus Error
        {
            get { return _Error; }
        }

        public override string Message
        {
            get { return _ErrorMessage; }
        }
    }
}
