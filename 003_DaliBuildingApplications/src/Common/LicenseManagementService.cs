/*
 * Static holder for the application's license manager, plus the warning texts shown when the
 * license dongle limits controllers.
 */
using Dali.Common.License;
namespace DaliBuilding.Applications.Common
{
    /// <summary>
    /// License Management Service static class.
    /// </summary>
    public class LicenseManagementService
    {
        /// <summary>
        /// The default license management service
        /// </summary>
        private static ILicenseManager _defaultService;

        /// <summary>
        /// Returns null until Initialise is called, and a later Initialise call replaces the
        /// earlier manager.
        /// </summary>
        public static ILicenseManager DefaultService { get { return _defaultService; } }

        public static void Initialise(ILicenseManager defaultService)
        {
            _defaultService = defaultService;
        }

        public static string ControllersOutOfRangeWarningMessage =
            "This controller is restricted due to license dongle limitation.";

        public static string MaxControllersReachedWarningMessage =
           "Maximum controllers allowed by license dongle has been reached.";

        /// <summary>
        /// A format template in which {0} takes the count of controllers left unloaded, so 3 gives
        /// "3 controller(s) are not loaded due to license dongle limitation."
        /// </summary>
        public static string LimitedControllerWarningMessage =
           "{0} controller(s) are not loaded due to license dongle limitation.";

        public static string DongleInvalidMessage =
            "License dongle not found or invalid.";
    }
}
