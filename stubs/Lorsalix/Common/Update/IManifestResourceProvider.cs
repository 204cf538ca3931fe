// Stand-in for the maker's application library (Lorsalix.App): where a manifest's scripts are read from.
namespace Lorsalix.App.Common.Update
{
    public interface IManifestResourceProvider
    {
        /// <summary>The text of the resource a manifest names.</summary>
        string GetResourceText(string name);
    }
}
