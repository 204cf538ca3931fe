/*
 * Holds the group commands service taken from a MEF container and exposes it statically;
 * DefaultService is null until Initialise runs.
 */
using System.ComponentModel.Composition.Hosting;

namespace DaliBuilding.Applications.Common
{
    internal class GroupCommandsServiceHelper
    {
        private static IGroupCommandsService _GroupCommands;
        public static IGroupCommandsService DefaultService
        {
            get
            {
                return _GroupCommands;
            }
        }

        public static void Initialise(object owner, CompositionContainer container)
        {
            _GroupCommands = container.GetExportedValue<IGroupCommandsService>();
            // The owner passed in becomes the service's main window.
            _GroupCommands.MainWindow = owner;
        }
    }
}
