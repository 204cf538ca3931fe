// Stand-in for the maker's application library (Lorsalix.App): reads a manifest's scripts from the embedded
// resources of an assembly, named "<prefix>.<name>".
namespace Lorsalix.App.Common.Update
{
    using System.IO;
    using System.Reflection;

    public class EmbeddedManifestResourceProvider : IManifestResourceProvider
    {
        private readonly string _Prefix;
        private readonly Assembly _Assembly;

        public EmbeddedManifestResourceProvider(string prefix, Assembly assembly)
        {
            _Prefix = prefix;
            _Assembly = assembly;
        }

        public string GetResourceText(string name)
        {
            string resourceName = _Prefix + "." + name;
            using (Stream stream = _Assembly.GetManifestResourceStream(resourceName))
            {
                if (stream == null)
                {
                    throw new FileNotFoundException("The manifest's resource is not embedded.", resourceName);
                }
                using (var reader = new StreamReader(stream))
                {
                    return reader.ReadToEnd();
                }
            }
        }
    }
}
