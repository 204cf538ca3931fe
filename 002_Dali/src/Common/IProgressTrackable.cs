/*
 * Declares progress reporting for a task: a status, a busy flag and a stop command.
 */
namespace Dali.Common
{
  using System.Windows.Input;

  using Lorsalix.App.Common;

  public interface IProgressTrackable
  {
    IProgressStatus CurrentProgressStatus { get; }

    bool IsBusy { get; }

    ICommand StopTaskCommand { get; }
  }
}
