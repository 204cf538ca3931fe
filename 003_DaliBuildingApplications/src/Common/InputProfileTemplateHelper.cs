using Dali.Data;
using DrameDex;
using Lorsalix.App.Common;

namespace DaliBuilding.Applications.Common
{
    /// <summary>
    /// Fills an input profile and its four actions from a template, as the input profile editor's
    /// "apply template" does.
    /// Stated by the code: which actions a template leaves enabled
    /// (InputProfileViewModel.UpdateInputTemplate: occupancy sensor 1 and 2, maintained switch all
    /// but 3, light level sensor only 3, the others all four); that BMS is a SwitchPair
    /// (InputProfileActionViewModel.RefreshHeaderText); that SwitchPair leaves action 3 unused and
    /// ResetAction only action 3 (RefreshStatus); that action 4 offers only (None) or a sequence
    /// (ActionCollection.LimitedActionTypeList), and that (None) has the value 255.
    /// Read, not stated: the other input types (the switch and the sensors take the type whose
    /// actions match those they leave enabled; buttons and dimmers follow their names and the
    /// action headers) and each action's DALI command (on is RECALL MAX, a scene button goes to
    /// scene 0; the dimmers follow the order of their names over Short Down, Short Up, Long Down;
    /// the light level sensor switches off).
    /// </summary>
    public static class InputProfileTemplateHelper
    {
        private const int NoValue = 255;

        /// <summary>
        /// NoTemplate leaves the profile as it is. The actions a template uses are enabled and get
        /// its type and value (the type first: a new type resets the value in the editor); the
        /// others are disabled.
        /// </summary>
        public static void UseTemplate(InputTemplate template, InputProfile profile, InputProfileAction action1,
            InputProfileAction action2, InputProfileAction action3, InputProfileAction action4)
        {
            InputProfileInputType inputType;
            // Per action: the DALI command, NoValue for (None), or null when the template leaves it unused.
            int?[] commands;

            switch (template)
            {
                case InputTemplate.MaintainedSwitch:
                case InputTemplate.BMS:
                    inputType = InputProfileInputType.SwitchPair;
                    commands = new int?[] { DaliSocket.CMD_RECALL_MAX, DaliSocket.CMD_OFF, null, NoValue };
                    break;
                case InputTemplate.OccupancySensor:
                    inputType = InputProfileInputType.SwitchPair;
                    commands = new int?[] { DaliSocket.CMD_RECALL_MAX, DaliSocket.CMD_OFF, null, null };
                    break;
                case InputTemplate.LightLevelSensor:
                    inputType = InputProfileInputType.ResetAction;
                    commands = new int?[] { null, null, DaliSocket.CMD_OFF, null };
                    break;
                case InputTemplate.SceneButton:
                    inputType = InputProfileInputType.PushButton;
                    commands = new int?[] { DaliSocket.CMD_GOTO_SCENE0, NoValue, NoValue, NoValue };
                    break;
                case InputTemplate.MultiSceneButton:
                    inputType = InputProfileInputType.Auto_Paired;
                    commands = new int?[] { DaliSocket.CMD_GOTO_SCENE0, DaliSocket.CMD_GOTO_SCENE1, NoValue, NoValue };
                    break;
                case InputTemplate.ToggleButton:
                    inputType = InputProfileInputType.Auto_Paired;
                    commands = new int?[] { DaliSocket.CMD_RECALL_MAX, DaliSocket.CMD_OFF, NoValue, NoValue };
                    break;
                case InputTemplate.SingleButtonDimmer:
                    inputType = InputProfileInputType.Auto_Paired;
                    commands = new int?[] { DaliSocket.CMD_RECALL_MAX, DaliSocket.CMD_OFF, DaliSocket.CMD_UP, NoValue };
                    break;
                case InputTemplate.DimmerUpDown:
                    inputType = InputProfileInputType.ThreeWay;
                    commands = new int?[] { DaliSocket.CMD_RECALL_MAX, NoValue, DaliSocket.CMD_UP, NoValue };
                    break;
                case InputTemplate.DimmerDownUp:
                    inputType = InputProfileInputType.ThreeWay;
                    commands = new int?[] { DaliSocket.CMD_OFF, NoValue, DaliSocket.CMD_DOWN, NoValue };
                    break;
                case InputTemplate.DimmerMinOffDown:
                    inputType = InputProfileInputType.ThreeWay;
                    commands = new int?[] { DaliSocket.CMD_RECALL_MIN, DaliSocket.CMD_OFF, DaliSocket.CMD_DOWN, NoValue };
                    break;
                default:
                    return;
            }

            profile.InputType = (short)inputType;
            InputProfileAction[] actions = { action1, action2, action3, action4 };
            for (int i = 0; i < actions.Length; i++)
            {
                actions[i].Enabled = commands[i].HasValue;
                if (!commands[i].HasValue)
                    continue;

                actions[i].ActionType = (int)(commands[i] == NoValue ? InputActionType.Do_Nothing : InputActionType.Command);
                actions[i].ActionValue = commands[i].Value;
                actions[i].OnlyIfUnoccupied = false;
                actions[i].OnlyIfOn = false;
                actions[i].OnlyIfOff = false;
            }
        }
    }
}
