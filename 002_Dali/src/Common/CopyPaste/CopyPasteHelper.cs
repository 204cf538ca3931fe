/*
 * Holds one process-wide copy-paste service, which Initialise sets and callers then read through
 * DefaultService.
 */
namespace Dali.Common.CopyPaste
{
    public class CopyPasteHelper
    {
        public static ICopyPasteService DefaultService { get; protected set; }

        public static void Initialise(ICopyPasteService defaultService)
        {
            DefaultService = defaultService;
        }
    }
}
