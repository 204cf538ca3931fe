/*
 * Drives two selector dialogs against a windowless view that counts Hide calls. The first test
 * follows the select-all toggle of ObjectCheckSelectorViewModel as items are checked by the
 * command and then cleared by hand. The second feeds an address range to
 * DiscoveryRangeSelectViewModel and checks how the range is filled in, kept and put in order.
 */
namespace DaliBuilding.Tests.Applications
{
    using System.Collections.Generic;
    using System.Linq;
    using DaliBuilding.Applications.Common;
    using DaliBuilding.Applications.ViewModels;
    using DaliBuilding.Applications.Views;
    using Lorsalix.App.Common;
    using Xunit;

    public class SelectorViewModelTests
    {
        /// <summary>
        /// One class serves both view interfaces; Hidden counts Hide calls so that closing can be
        /// asserted.
        /// </summary>
        private class SelectorView : IObjectCheckSelectorView, IDiscoveryRangeSelectView
        {
            public object DataContext { get; set; }

            public int Hidden { get; private set; }

            public void ShowDialog(object owner) { }

            public void Hide() { Hidden++; }
        }

        [Fact]
        public void SelectToggleFollowsTheItems()
        {
            var view = new SelectorView();
            var viewModel = new ObjectCheckSelectorViewModel(view);
            var items = Enumerable.Range(1, 3).Select(i => new SelectableObject<string> { Id = i, RawObject = "item" + i }).ToList();
            viewModel.ObjectsSelection = items.Cast<ISelectableObject>().ToList();
            // After ResetToDefaultValues the view's DataContext must be this view model.
            viewModel.ResetToDefaultValues();
            Assert.Same(viewModel, view.DataContext);

            viewModel.SelectCommand.Execute(null);

            Assert.All(items, i => Assert.True(i.IsSelected));
            // Once everything is selected the mode reads None, and the next press of the toggle
            // clears instead of selecting.
            Assert.Equal(SelectionMode.None, viewModel.CurrentSelectionMode);

            // A partial selection leaves the toggle as it was; the last one cleared by hand turns it back.
            items[0].IsSelected = false;
            items[1].IsSelected = false;
            Assert.Equal(SelectionMode.None, viewModel.CurrentSelectionMode);
            Assert.Equal(new ISelectableObject[] { items[2] }, viewModel.ObjectsSelected);

            // With one item still checked and the mode still None, the toggle clears it, leaving
            // nothing selected and the mode back at All.
            viewModel.SelectCommand.Execute(null);
            Assert.Empty(viewModel.ObjectsSelected);
            Assert.Equal(SelectionMode.All, viewModel.CurrentSelectionMode);

            viewModel.CloseCommand.Execute(null);
            Assert.Equal(1, view.Hidden);
        }

        [Fact]
        public void DiscoveryRangeIsCompletedAndOrdered()
        {
            var viewModel = new DiscoveryRangeSelectViewModel(new SelectorView());
            viewModel.Address1 = "127";
            viewModel.Address2 = "0";
            // Only two of the leading address parts are set, which is not enough for the data to
            // validate.
            Assert.False(viewModel.ValidateData());

            viewModel.Address3 = "0";
            // An empty end takes the start's value: start 129 gives end 129.
            viewModel.StartRange = "129";
            Assert.Equal("129", viewModel.EndRange);

            // A later, lower start leaves an end that is already set unchanged.
            viewModel.StartRange = "125";
            Assert.Equal("129", viewModel.EndRange);

            // Start 130 is above end 129; after ValidateData the pair reads in order, 129 to 130.
            viewModel.StartRange = "130";
            Assert.True(viewModel.ValidateData());
            Assert.Equal("129", viewModel.StartRange);
            Assert.Equal("130", viewModel.EndRange);
        }
    }
}
