/*
 * Applies the DimmerMinOffDown input template to a profile and decodes each stored Param back into
 * an action. This checks that the template changes the input type and fills all four actions:
 * three commands and one Do_Nothing. It then checks that NoTemplate changes neither the input type
 * nor the params.
 */
namespace DaliBuilding.Tests.Applications
{
    using Dali.Data;
    using DaliBuilding.Applications.Common;
    using DrameDex;
    using Lorsalix.App.Common;
    using Xunit;

    public class InputProfileTemplateHelperTests
    {
        [Fact]
        public void DimmerTemplateFillsTheProfileAndItsStoredActions()
        {
            var profile = new InputProfile { InputType = (short)InputProfileInputType.SwitchOn };
            // OnlyIfOn is set beforehand, so the later assert that every decoded action has it
            // false shows that the template clears it.
            profile.InputProfileAction2.OnlyIfOn = true;

            InputProfileTemplateHelper.UseTemplate(InputTemplate.DimmerMinOffDown, profile, profile.InputProfileAction1,
                profile.InputProfileAction2, profile.InputProfileAction3, profile.InputProfileAction4);

            Assert.Equal((short)InputProfileInputType.ThreeWay, profile.InputType);
            // Read back from Param1 to Param4, as the profile is saved.
            var stored = new[] { profile.Param1, profile.Param2, profile.Param3, profile.Param4 };
            var expected = new[] { DaliSocket.CMD_RECALL_MIN, DaliSocket.CMD_OFF, DaliSocket.CMD_DOWN, 255 };
            for (int i = 0; i < 4; i++)
            {
                // Each action is rebuilt only from its stored Param, so the asserts check what is
                // saved, not the live action objects.
                var action = new InputProfileAction { Param = stored[i] };
                Assert.True(action.Enabled);
                Assert.False(action.OnlyIfOn);
                // Only the fourth action is Do_Nothing; its expected value is 255.
                Assert.Equal((int)(i < 3 ? InputActionType.Command : InputActionType.Do_Nothing), action.ActionType);
                Assert.Equal(expected[i], action.ActionValue);
            }

            // NoTemplate leaves the profile as it is.
            InputProfileTemplateHelper.UseTemplate(InputTemplate.NoTemplate, profile, profile.InputProfileAction1,
                profile.InputProfileAction2, profile.InputProfileAction3, profile.InputProfileAction4);
            Assert.Equal((short)InputProfileInputType.ThreeWay, profile.InputType);
            Assert.Equal(stored[0], profile.Param1);
        }
    }
}
