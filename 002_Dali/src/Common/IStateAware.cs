/*
 * Declares an object exposing its data state and invalid-data state, which UpdateState changes.
 */
namespace Dali.Common
{
  using Lorsalix.App.Common;

  public interface IStateAware
  {
    DataState CurrentDataState { get; }

    InvalidDataState CurrentInvalidDataState { get; }

    void UpdateState(InvalidDataState invalidDataState);
  }
}
