/*
 * Enumerates three named default delays whose values are 35, 50 and 100.
 */
namespace Dali.Data
{
  public enum ECDDelayDefault
  {
    Lorsalix = 35,
    ThirdParty = 50,
    Custom = 100
  }
}
