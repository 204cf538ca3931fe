/*
 * Builds a group command string for a controller. It asks the user for an action through
 * GroupCommandsHelper.Prompt, owned by the main window, then encodes the action with
 * LineControllerStringBuilder.
 */
using System.ComponentModel.Composition;
using System.Threading;
using System.Waf.Applications.Services;
using DaliBuilding.Applications.Common;
using Dali.Data;
using Dali.Common;

namespace DaliBuilding.Common
{
    [Export(typeof(IGroupCommandsService))]
    public class GroupCommandsService : IGroupCommandsService
	{
        object _MainWindow;

        public object MainWindow
		{
            get { return _MainWindow; }
            set { _MainWindow = value; }
        }
        SynchronizationContext _SynchronizationContext = SynchronizationContext.Current;

        #region IGroupCommandsService Members
        public string GetGroupCommandString(ControllerInfo info, byte groupID)
        {
            var actionInfo = GroupCommandsHelper.Prompt(_MainWindow, info);
            string result = string.Empty;

            // If the prompt returns null, the method returns an empty string.
            if (actionInfo != null)
            {
                // Keeps the low four bits of the action type and sets the high bit; for example,
                // action type 3 gives 0x83 and 0x15 gives 0x85.
                byte actionCode = (byte)(((byte)actionInfo.ActionType & 0x0F) | 0x80);

                result = LineControllerStringBuilder.BuildDaliGlueCommand(info.ControllerId, groupID, actionCode, (byte)actionInfo.ActionValue);
            }

            return result;
        }
        #endregion

        public int GetGroupCommand(int controllerID, int groupID)
        {
            int result = 0;
            return result;
        }

    }
}
