namespace DaliBuilding.Tests.Support
{
    using DaliBuilding.Applications.Controllers;

    /// <summary>
    /// The desktop program's AutoMapper maps (ObjectMapping, as ApplicationController sets them up
    /// at start-up), made once for every test class that needs them: AutoMapper 8 takes one
    /// Initialize per process.
    /// </summary>
    public static class ProgramMaps
    {
        private static readonly object Lock = new object();
        private static bool _Created;

        public static void Ensure()
        {
            lock (Lock)
            {
                if (!_Created)
                {
                    ObjectMapping.Create();
                    _Created = true;
                }
            }
        }
    }
}
