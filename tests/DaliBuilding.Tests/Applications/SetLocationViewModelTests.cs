/*
 * Saves two LED points on one controller, one of them already at a location. It then checks that
 * OK in the set-location dialog writes the chosen location to both rows and hides the dialog once.
 * The rows are read back through Point.FindByControllerId rather than taken from the objects in
 * memory.
 */
namespace DaliBuilding.Tests.Applications
{
    using System.Collections.Generic;
    using System.Linq;
    using Dali.Data;
    using DaliBuilding.Applications.ViewModels;
    using DaliBuilding.Applications.Views;
    using Lorsalix.App.Common;
    using Xunit;

    [Collection("Database")]
    public class SetLocationViewModelTests
    {
        /// <summary>
        /// Windowless view; Hidden counts Hide calls so the test can see the dialog closed once.
        /// </summary>
        private class SetLocationView : ISetLocationView
        {
            public object DataContext { get; set; }

            public int Hidden { get; private set; }

            public void ShowDialog(object owner) { }

            public void Hide() { Hidden++; }
        }

        [Fact]
        public void ChosenLocationIsSavedOnEverySelectedDevice()
        {
            var devices = new List<Point>
            {
                new Point { SiteId = 1, ControllerId = 173, Line = 0, Address = 1, DeviceType = (int)DeviceModel.LED, Enabled = true, Location = "Store" },
                new Point { SiteId = 1, ControllerId = 173, Line = 1, Address = 2, DeviceType = (int)DeviceModel.LED, Enabled = true }
            };
            devices.ForEach(d => d.Save());
            var view = new SetLocationView();
            var viewModel = new SetLocationViewModel(view);

            viewModel.SelectedItems = devices.Cast<ILocatable>().ToList();
            // Both names are offered and Level 2 is picked, so the device already at Store must be
            // overwritten too.
            viewModel.Reset(new[] { "Store", "Level 2" }, "Level 2");
            viewModel.OKCommand.Execute(null);

            Assert.All(Point.FindByControllerId(173), p => Assert.Equal("Level 2", p.Location));
            // A count of two shows that OK updated the existing rows; added rows would make it
            // four.
            Assert.Equal(2, Point.FindByControllerId(173).Count);
            Assert.Equal(1, view.Hidden);
        }
    }
}
