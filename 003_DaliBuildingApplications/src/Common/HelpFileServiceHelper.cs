/*
 * Resolves the help file service from a MEF container at startup and initialises it with the help
 * file's location. DefaultService stays null until Initialise is called.
 */
using System.ComponentModel.Composition.Hosting;
using Dali.Common;
using DaliBuilding.Applications.Controllers;

namespace DaliBuilding.Applications.Common
{
    /// <summary>
    /// Helper for help file service controller.
    /// </summary>
    public class HelpFileServiceHelper
    {
        private static IHelpFileService _helpFileService;
        public static IHelpFileService DefaultService
        {
            get
            {
                return _helpFileService;
            }
        }

        public static void Initialise(CompositionContainer container)
        {
            _helpFileService = container.GetExportedValue<IHelpFileService>();

            if (_helpFileService != null)
            {
                // The path is the base path, then a Help folder, then the file name, so base B and
                // name N give "B\Help\N".
                string helpFileLocation = string.Format("{0}\\Help\\{1}", DaliHelper.GetBasePath(), ApplicationController.HelpFileName);

                // start up the service at Application startup
                _helpFileService.Initialise(helpFileLocation);
            }
        }
    }
}
