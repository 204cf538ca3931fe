/*
 * Checks that InputProfileActionViewModel stops following an action once another replaces it:
 * after switching from first through null to second, a type change on first leaves second's value
 * at 9, while a type change on second resets its value to 0.
 */
namespace DaliBuilding.Tests.Applications
{
    using Dali.Data;
    using DaliBuilding.Applications.ViewModels;
    using DaliBuilding.Applications.Views;
    using Lorsalix.App.Common;
    using Xunit;

    public class InputProfileActionViewModelTests
    {
        private class InputProfileActionView : IInputProfileActionView
        {
            public object DataContext { get; set; }
        }

        /// <summary>
        /// The input editor hands its action boxes each profile's action in turn, and none while
        /// no profile is chosen.
        /// </summary>
        [Fact]
        public void AnActionLeftBehindNoLongerResetsTheShownOne()
        {
            var viewModel = new InputProfileActionViewModel(new InputProfileActionView());
            var first = new InputProfileAction { ActionType = (int)InputActionType.Command, ActionValue = 7 };
            var second = new InputProfileAction { ActionType = (int)InputActionType.Command, ActionValue = 9 };

            viewModel.ManagedInputProfileAction = first;
            viewModel.ManagedInputProfileAction = null;
            viewModel.ManagedInputProfileAction = second;
            // If the view model still listened to first, this change would reset the shown
            // action's value.
            first.ActionType = (int)InputActionType.Move;

            Assert.Equal(9, second.ActionValue);
            second.ActionType = (int)InputActionType.Move;
            Assert.Equal(0, second.ActionValue);
        }
    }
}
