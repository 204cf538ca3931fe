namespace Dali.LineControllerPrime
{
    using System;
    using System.Transactions;

    // Delegate accept no parameter
    public delegate void MethodNoParam();

    // Delegate accept a string parameter
    public delegate void MethodWithParam(string State);

    /*  
    - This interface provides a proper method to the manager thread to use independent thread mechanism with Line Controller class. 
    - Implemented Interface's functions can be used to set callback routines.
    - Start(), Stop and SendMessageToMain functions can be used to control the manager thread.
    */
    public interface IThreadManager
    {
      /// <summary>
      /// ThreadCount is read-only, and Start and Stop control the threads.
      /// </summary>
      int ThreadCount
      {
        get;
      }

      // Set Run(String State) method as a callback member, to the manager thread's Run(...) method use
      void SetRunMethod(MethodNoParam Run);

      //Set Receive(String message) method as a callback member, to the manager thread's Run(...) method use
      void SetMessageReceiveMethod(MethodWithParam Receive);

      // Raise the manager thread's Start(...)
      void Start();

      // Raise the manager thread's Stop(...)
      void Stop();

      // Public method called by LineController.SendMessageToThread
      void SendMessageToMain(object Message);
    }
}
