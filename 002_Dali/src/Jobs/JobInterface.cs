namespace Dali.Jobs
{
  using System.Collections.Generic;
  using System.Linq;

  using Dali.Data;
  using RenleLio;

  /// <summary>
  /// GroupStatus is the only kind so far.
  /// </summary>
  public enum DataType
  {
    /// <summary>
    /// Group Status of configured groups
    /// </summary>
    GroupStatus
  }

  /// <summary>
  /// Interface of the data proxy client (consumer). Any new data proxy client must implement this interface, so any exchange between DataProxy and variety of data proxy clients are taken care of.
  /// </summary>
  
  public interface IDataProxy
  {
    ///// <summary>
    ///// Update Device data
    ///// </summary>
    void GetController(int controllerId, DataType wanted);
    /// <summary>
    /// Returns a success flag.
    /// </summary>
    bool SaveController();

    ///// <summary>
    ///// Update device status and tag data
    ///// </summary>
    DataProxyReceipt GetGroup(int controllerId, string groupNo); // Get group status and tag 
    /// <summary>
    /// Returns a success flag after GetGroup.
    /// </summary>
    bool SaveGroup();
  }

  /// <summary>
  /// Lets jobs lock controllers one at a time or as a list.
  /// </summary>
  public interface IEnvironment
  {
    bool LockController(ControllerInfo controller);
    bool UnlockController(ControllerInfo controller);
    
    bool LockControllers(IList<ControllerInfo> controllers);
    bool UnlockControllers(IList<ControllerInfo> controllers);
  }

  public interface IJob
  {
    event JobDoneEventHandler JobDone;

    /// <summary>
    /// A unique id for identification
    /// </summary>
    int Id { get; }

    /// <summary>
    /// Taken by a worker to execute
    /// </summary>
    bool Taken { get; }

    /// <summary>
    /// Job has finished execution and the result can be accessed from source object. If something went wrong with the job, the source object don't reflect much.
    /// </summary>
    bool Finished { get; }

    /// <summary>
    /// Job has started execution, but perhaps haven't finished
    /// </summary>
    bool Running { get; }

    /// <summary>
    /// Job's sequence of steps to be executed by worker. 
    /// </summary>
    void Execute();

    /// <summary>
    /// Worker is taking this job to execute. Taken job will not accept any new job when it's busy.
    /// </summary>
    /// <param name="environment">A necessary environment for a job provides all variety of checking options</param>
    /// <returns>Returns TRUE if job is successfully taken by a worker; FALSE if everything is not ready</returns>
    bool Take(IEnvironment environment);
  }

  // NOTE - In order to finish merge and JobDone properly, the object that job was initialised with should be referring reference type or pointer object.
  public interface IJobMergeable<T> where T : IJob
  {
    /// <summary>
    /// Checks if the given job is similar to this job. In addition to end result, its parameters must be the same to get it identified as 'similar'.
    /// </summary>
    /// <param name="other">Other job checking against</param>
    /// <returns>Returns TRUE if called with some job which has same objective as this job.</returns>
    bool IsSimilar(T other);
    
    /// <summary>
    /// Merging means that one job finishing covers the similar job as well.
    /// </summary>
    void Merge(T similarJob);
  }

  public interface IJobQueue
  {
    // Lower priority number means higher priority
    void Add(IJob job, int priority);

    void Add(IJob job);

    /// <summary>
    /// Returns the next job in priority order.
    /// </summary>
    IJob RequestNextJob();
  }

  public interface ISource
  {
    ControllerInfo Controller { get; }

    /// <summary>
    /// Locking goes through an environment, which checks availability.
    /// </summary>
    bool Lock(IEnvironment environment);
    bool Unlock(IEnvironment environment);
  }

  public interface IWorker
  {
    /// <summary>
    /// Setting Job and then calling BeginExecute runs that job, and OnWorkerIdle fires when the
    /// worker is free again.
    /// </summary>
    IJob Job { get; set; }

    event WorkerIdleEventHandler OnWorkerIdle;

    void BeginExecute();
  }

  /// <summary>
  /// Takes AbstractJob rather than IJob, so handlers get the concrete job.
  /// </summary>
  public delegate void JobDoneEventHandler(AbstractJob job);
  public delegate void WorkerIdleEventHandler(IWorker worker);
}
