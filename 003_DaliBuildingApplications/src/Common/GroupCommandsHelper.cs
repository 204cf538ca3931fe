using System.ComponentModel.Composition.Hosting;
using Lorsalix.App.Common;
using Dali.Common.License;
using Dali.Common;
using Dali.Data;
using System;
using System.Windows;
using DaliBuilding.Applications.ViewModels;

namespace DaliBuilding.Applications.Common
{
	/// <summary>
	/// Helper to enable easy query of group inputs and outputs
	/// </summary>
    public class GroupCommandsHelper
    {
        /// <summary>
        /// Underlying instance of the group command VM
        /// </summary>
        protected static GroupCommandViewModel _GroupCommandsVM;

        protected static object _MainWindow;

        /// <summary>
        /// Initialise this class
        /// </summary>
        /// <param name="mainWindow"></param>
        /// <param name="container"></param>
        public static void Initialise(object mainWindow, CompositionContainer container)
        {
            // Creates the shared view model up front. Prompt also creates it if this was never
            // called.
            PrepareDialog();
        }

        /// <summary>
        /// Prompt the user to provide inputs and outputs
        /// </summary>
        /// <param name="owner"></param>
        /// <param name="info"></param>
        /// <returns></returns>
        public static InputProfileAction Prompt(object owner, ControllerInfo info)
        {
            InputProfileAction action = null;

            PrepareDialog();

            // One view model serves every call, so the controller is overwritten on each prompt.
            _GroupCommandsVM.LineController = info;
            _GroupCommandsVM.ShowDialog(owner);

            // Returns null when the user cancels.
            if (!_GroupCommandsVM.IsUserCancelled)
            {
                action = _GroupCommandsVM.Action;
            }

            return action;
        }

        /// <summary>
        /// Prepare the dialog for use.
        /// </summary>
        protected static void PrepareDialog()
        {
            // Created once and then reused, so any other view model state carries over from one
            // prompt to the next.
            if (_GroupCommandsVM == null)
            {
                _GroupCommandsVM = ViewModels.ViewModelFactory.DefaultFactory.Get<GroupCommandViewModel>();
            }
        }
    }
}
