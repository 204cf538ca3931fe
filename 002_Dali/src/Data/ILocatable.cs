/*
 * Declares an object with a readable and writable location string.
 */
namespace Dali.Data
{
  public interface ILocatable
  {
    string Location { get; set; }
  }
}
