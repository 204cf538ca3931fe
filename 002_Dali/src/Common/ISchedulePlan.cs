/*
 * Declares a named and described schedule entry with a trigger time.
 */
namespace Dali.Common
{
  using System;

  public interface ISchedulePlan
  {
    string SchName { get; set; }

    string SchDescription { get; set; }

    DateTime TriggerTime { get; set; }
  }
}
