using System;
using System.ComponentModel.Composition;
using Lorsalix.App.Common.Loggers;
using Dali.Data;
using DaliBuilding.Applications.ViewModels;

namespace DaliBuilding.Applications.Common
{
    /// <summary>
    /// Saves new controllers and tells the tree and the controller list of each one saved or
    /// marked online.
    /// </summary>
    [Export(typeof(IControllerService))]
    public class ControllerService : IControllerService
    {
        public event NewControllerAddedHandler OnNewControllerAdded;
        public event ControllerMarkedOnline OnControllerMarkedOnline;

        /// <summary>
        /// Raises OnNewControllerAdded only when the controller was saved; a failed save is
        /// logged and gives false.
        /// </summary>
        public bool SaveNewController(ControllerInfo newControllerInfo)
        {
            bool saved;
            try
            {
                saved = newControllerInfo.Save();
            }
            catch (Exception ex)
            {
                AppLoggerService.DefaultService.Error(string.Format("Saving new controller CTRL:{0} failed.", newControllerInfo.ControllerId), ex);
                return false;
            }

            var handler = OnNewControllerAdded;
            if (saved && handler != null)
            {
                handler(newControllerInfo);
            }
            return saved;
        }

        public void MarkAsOnline(ControllerInfo controller)
        {
            var handler = OnControllerMarkedOnline;
            if (handler != null)
            {
                handler(controller);
            }
        }
    }
}
