/*
 * Keeps a single in-memory clipboard entry: Copy overwrites any earlier entry, GetClipboard
 * returns it, and null means empty.
 */
namespace Dali.Common.CopyPaste
{
    public class BaseCopyPasteService : ICopyPasteService
    {
        private CopyPasteInfo _Clipboard;

        public bool IsClipboardEmpty()
        {
            return _Clipboard == null;
        }

        public void Copy(CopyPasteInfo copyable)
        {
            _Clipboard = copyable;
        }

        public CopyPasteInfo GetClipboard()
        {
            return _Clipboard;
        }
    }
}
