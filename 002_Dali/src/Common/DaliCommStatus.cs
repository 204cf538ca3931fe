/*
 * Enumerates communication states: unknown, none, no interface, and three interface kinds.
 */
namespace Dali.Common
{
  public enum DaliCommStatus
  {
    Unknown = 0,
    NoCommunication = 1,
    NoInterface = 2,
    RS232 = 3,
    SCI = 4,
    Generic = 5
  }
}
