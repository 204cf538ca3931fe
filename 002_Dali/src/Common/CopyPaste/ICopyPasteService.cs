namespace Dali.Common.CopyPaste
{
  
  /// <summary>
  /// Copy paste service, to make copy paste function easier to share between different objects (such as sites, controllers, groups, bins...)
  /// </summary>
  public interface ICopyPasteService
  {
    /// <summary>
    /// Indication to check whether the copy paste service already has any items in the clipboard (e.g. user has copied something in the application)
    /// </summary>
    /// <returns>True if empty, otherwise returns false</returns>
    bool IsClipboardEmpty();

    /// <summary>
    /// Copy given item to internal clipboard
    /// </summary>
    /// <param name="copyable"></param>
    void Copy(CopyPasteInfo copyable);

    /// <summary>
    /// Retrieve tclipboard object
    /// </summary>
    /// <returns>Returns the copied object</returns>
    CopyPasteInfo GetClipboard();
  }
}
