// Stand-in for the maker's application library (Lorsalix.App.IO.Common): a device on a DALI line.
namespace Lorsalix.App.IO.Common
{
    public interface IDALIDevice
    {
        /// <summary>The device's short address on its line.</summary>
        short Address { get; }
    }
}
