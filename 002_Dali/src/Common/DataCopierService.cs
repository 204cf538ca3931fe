namespace Dali.Common
{
  /// <summary>
  /// Holds the copier that every copy and paste of the desktop program goes through.
  /// </summary>
  public class DataCopierService
  {
    /// <summary>
    /// Stays null until Initialise is called at start-up.
    /// </summary>
    public static IDataCopier DefaultService { get; protected set; }

    public static void Initialise()
    {
      DefaultService = new BehaviourDataCopier();
    }
  }
}
