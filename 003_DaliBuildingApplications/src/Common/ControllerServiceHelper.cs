using System.ComponentModel.Composition.Hosting;

namespace DaliBuilding.Applications.Common
{
    /// <summary>
    /// Holds the one controller service of the process for code without the composition container.
    /// </summary>
    public class ControllerServiceHelper
    {
        private static IControllerService _ControllerService;

        /// <summary>
        /// Null until Initialise has run.
        /// </summary>
        public static IControllerService DefaultService
        {
            get { return _ControllerService; }
        }

        public static void Initialise(CompositionContainer container)
        {
            _ControllerService = container.GetExportedValue<IControllerService>();
        }
    }
}
