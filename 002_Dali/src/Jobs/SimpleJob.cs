/*
 * Job whose work is a three-second pause followed by a console line with its id; its constructor
 * finds the controller by id and builds its source from it.
 */
using System;
using System.Threading;
using Dali.Data;

namespace Dali.Jobs
{
    public class SimpleJob : AbstractJob
    {
        private int _ControllerId;

        public SimpleJob(int jobId, int controllerId)
        {
            _Id = jobId;
            _ControllerId = controllerId;

            var activeController = ControllerInfo.FindById(controllerId);
            _Source = ControllerSource.Create(activeController);
        }

        protected override void DoExecute()
        {
            Thread.Sleep(3000);
            Console.WriteLine("Executed " + _Id);
        }
    }
}
