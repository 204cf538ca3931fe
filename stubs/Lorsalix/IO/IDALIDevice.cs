// Stand-in for the maker's application library (Lorsalix.App): a DALI device as the sorting
// helpers see it.
namespace Lorsalix.App.IO.Common
{
    /// <summary>
    /// A device on a DALI line, known by its short address.
    /// </summary>
    public interface IDALIDevice
    {
        short Address { get; set; }
    }
}
