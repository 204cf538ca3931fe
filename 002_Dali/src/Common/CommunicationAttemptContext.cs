using System;
namespace Dali.Common
{
    /// <summary>
    /// The context object used to initiate and manage the dalicomm communication attempt cycle.
    /// </summary>
    internal class CommunicationAttemptContext
    {
        /// <summary>
        /// Gets or sets the dalicomm call method that kicks-off the dalicomm communication attempt cycle.
        /// </summary>
        /// <value>The delegate that points to the dalicomm method to initiate the dalicomm communication attempt cycle</value>
        public Func<int, CommunicationStatusInfo> Delegate { get; set; }

        /// <summary>
        /// Gets or sets the id of the controller which is the target of the communication attempt
        /// </summary>
        /// <value>The id of the target controller</value>
        public int ControllerId { get; set; }
    }
}
