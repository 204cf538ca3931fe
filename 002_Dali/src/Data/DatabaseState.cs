/*
 * Enumerates whether an object is stored, not stored, or created offline.
 */
namespace Dali.Data
{
  public enum DatabaseState
  {
    NotInDatabase = 0,
    InDatabase = 1,
    CreatedOffline = 2
  }
}
