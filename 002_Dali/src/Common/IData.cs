/*
 * Declares contracts for persistence (presence, save, delete), for copying same-typed data, and
 * for a string identification.
 */
namespace Dali.Common
{
  public interface IData
  {
    bool IsInDatabase { get; }

    bool Save();

    bool Delete();
  }

  public interface IDataCopier
  {
    void Copy<T>(T source, T destination) where T : IData;
  }

  public interface IIdentifiable
  {
    string IdentificationId { get; }
  }
}
