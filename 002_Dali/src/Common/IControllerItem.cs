/*
 * Declares an item tied to a site and controller, with an enabled flag, a code and a description.
 * It also declares delegates for enabled changes, saves and property changes.
 */
namespace Dali.Common
{
  public delegate void EnabledStatusChangedHandler(IControllerItem item);

  public delegate void SavedToDatabaseHandler(IControllerItem item);

  public delegate void ItemPropertyChangedEventHandler(object item, string propertyName);

  public interface IControllerItem
  {
    int SiteId { get; set; }

    int ControllerId { get; set; }

    bool Enabled { get; set; }

    string Code { get; }

    string Description { get; set; }
  }
}
