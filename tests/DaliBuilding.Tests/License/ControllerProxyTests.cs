/*
 * Checks that each ControllerProxy finder sends its result through the filter given to
 * SetupFilter, passing on the finder's strict flag. The counts are read before four controllers
 * are saved and again afterwards, so the proxy must see rows saved after it was built. Strict
 * calls get at most Kept items back, while non-strict calls get the full list.
 */
namespace DaliBuilding.Tests.License
{
    using System.Collections.Generic;
    using System.Linq;
    using Dali.Common.License.DataProxy;
    using Dali.Data;
    using Xunit;

    /// <summary>
    /// The controller proxy over the stored controllers 172-175 (site 18, level 3, address
    /// "licence"), with a filter that keeps the first two when strict.
    /// </summary>
    [Collection("Database")]
    public class ControllerProxyTests
    {
        /// <summary>
        /// Kept is both how many items the strict filter keeps and the expected size of strict
        /// results, so changing it changes both together.
        /// </summary>
        private const int Kept = 2;

        [Fact]
        public void EachFinderHandsItsListThroughTheFilter()
        {
            var proxy = new ControllerProxy();
            proxy.SetupFilter(new KeepFirst());
            int controllers = proxy.CurrentControllerCount;
            int online = proxy.CurrentOnlineControllerCount;
            for (int id = 172; id <= 175; id++)
            {
                new ControllerInfo { SiteId = 18, ControllerId = id, IPAddress = "127.0.0." + (id - 71), ActualBuildingLevel = 3, Address = "licence", IsOffline = id == 175 }.Save();
            }

            Assert.Equal(controllers + 4, proxy.CurrentControllerCount);
            Assert.Equal(online + 3, proxy.CurrentOnlineControllerCount);
            // The strict result is cut to the first two rows, 172 and 173.
            Assert.Equal(new[] { 172, 173 }, proxy.FindBySite(18, true).Select(c => c.ControllerId));
            Assert.Equal(new[] { 172, 173 }, proxy.FindByAddress(23, "licence", true).Select(c => c.ControllerId));
            Assert.Equal(Kept, proxy.FindAll(true).Count);
            Assert.Equal(Kept, proxy.FindByLevel(23, true).Count);
            Assert.Null(proxy.FindByControllerId(175, true));

            Assert.Equal(new[] { 172, 173, 174, 175 }, proxy.FindBySite(18, false).Select(c => c.ControllerId));
            Assert.Equal(4, proxy.FindByAddress(-21, "licence", false).Count);
            // With the list unfiltered, FindAll holds every stored controller.
            Assert.Equal(proxy.CurrentControllerCount, proxy.FindAll(false).Count);
            Assert.Contains(proxy.FindByLevel(23, false), c => c.ControllerId == 175);
            Assert.Equal(175, proxy.FindByControllerId(175, false).ControllerId);
        }

        private class KeepFirst : ILicenseDataProxyFilter<ControllerInfo>
        {
            public IList<ControllerInfo> Filter(IList<ControllerInfo> originalList, bool isStrict)
            {
                // Strict calls keep only the first Kept items, and non-strict calls return the
                // list unchanged.
                return isStrict ? originalList.Take(Kept).ToList() : originalList;
            }
        }
    }
}
