using Dali.Data;
using DrameDex;
using Dali.Common;
using System.Data.Linq;

namespace Dali.Jobs
{
    ///<summary>
    /// Job queue which doesn't have any restriction
    /// All incomming job will be executed whenever possible
    /// </summary>
    public class JobQueue : AbstractJobQueue
    {
        public JobQueue(IEnvironment environment)
            : base(environment)
        {
        }
    }
}
