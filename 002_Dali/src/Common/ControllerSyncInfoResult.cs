/*
 * Enumerates the possible outcomes of a controller sync, with NotAvailable as 0.
 */
namespace Dali.Common
{
  public enum ControllerSyncInfoResult
  {
    NotAvailable = 0,
    Success = 1,
    Failed = 2,
    Warning = 3
  }
}
