using System.ComponentModel.Composition.Hosting;

namespace Dali.Common
{    
    /// <summary>
    /// Help class to manage the lifetime of DaliCommService instance if it is managed by MEF
    /// </summary>
    public class DaliCommServiceHelper
    {
        /// <summary>
        /// Holds whichever service the last Initialise call supplied; the two overloads overwrite
        /// each other, so the later call wins.
        /// </summary>
        private static IDaliCommService _CommService;

        /// <summary>
        /// Gets the default dali comm service from the container
        /// </summary>
        public static IDaliCommService DefaultService
        {
            get
            {
                // Returns null until one of the Initialise overloads has run, so callers that read
                // this early receive no service.
                return _CommService;
            }
        }

        /// <summary>
        /// Initialises the default dali comm service instance from the container service.
        /// </summary>
        /// <param name="container">The container service to cache this instance.</param>
        public static void Initialise(CompositionContainer container)
        {
            // inject the instance from container
            _CommService = container.GetExportedValue<IDaliCommService>();
        }

        /// <summary>
        /// Initialises the default dali comm service instance manully.
        /// </summary>
        /// <param name="defautlDaliCommService">An instance of IDaliCommService.</param>
        public static void Initialise(IDaliCommService defautlDaliCommService)
        {
            // Accepts any instance, including null, which would reset the default service to
            // nothing.
            _CommService = defautlDaliCommService;
        }
    }
}
