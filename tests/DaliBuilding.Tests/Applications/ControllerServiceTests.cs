/*
 * Checks that SaveNewController, given an offline controller, returns true, passes that same
 * instance to each OnNewControllerAdded handler and stores it so ControllerInfo.FindById reads it
 * back still offline.
 */
namespace DaliBuilding.Tests.Applications
{
    using System.Collections.Generic;
    using Dali.Data;
    using DaliBuilding.Applications.Common;
    using Xunit;

    /// <summary>
    /// xUnit runs the classes of one named collection one after another, so tests that share the
    /// database do not run at the same time.
    /// </summary>
    [Collection("Database")]
    public class ControllerServiceTests
    {
        [Fact]
        public void SavingANewOfflineControllerStoresItAndRaisesTheEvent()
        {
            var service = new ControllerService();
            var added = new List<ControllerInfo>();
            service.OnNewControllerAdded += added.Add;
            var controller = new ControllerInfo { SiteId = 1, ControllerId = 151, IPAddress = "127.0.0.115", Address = "Plant room", IsOffline = true };

            Assert.True(service.SaveNewController(controller));

            Assert.Same(controller, Assert.Single(added));
            Assert.True(ControllerInfo.FindById(151).IsOffline);
        }
    }
}
