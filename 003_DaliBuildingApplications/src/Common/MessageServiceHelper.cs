/*
 * Holds one process-wide message service taken from a MEF composition container and gives it the
 * main window object. Later callers reach it through the static DefaultService property.
 */
using System;
using System.ComponentModel.Composition.Hosting;

namespace DaliBuilding.Applications.Common
{
    public class MessageServiceHelper
    {
        #region Member Variables
        static IDaliMessageService _MessageService;
        #endregion

        #region Properties
        public static IDaliMessageService DefaultService
        {
            // Returns null until Initialise has run, and a later Initialise call replaces the
            // stored service.
            get { return _MessageService; }
        }
        #endregion

        #region Methods
        public static void Initialise(Object mainWindow, CompositionContainer container)
        {
            _MessageService = container.GetExportedValue<IDaliMessageService>();
            if (_MessageService != null)
            {
                _MessageService.MainWindow = mainWindow;
            }
        }
        #endregion
    }
}
