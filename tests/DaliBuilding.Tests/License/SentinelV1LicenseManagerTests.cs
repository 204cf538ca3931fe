/*
 * Builds the licence manager the way the desktop program does. The dongle object runs its
 * initialise, challenge and prime-runtime steps in that order, and the proxy's filter keeps every
 * controller. With no dongle present, every licence query must come back empty: no key found,
 * network 0, capacity 0, reported full, and no controller licensed.
 */
namespace DaliBuilding.Tests.License
{
    using System.Collections.Generic;
    using Dali.Common.License;
    using Dali.Common.License.DataProxy;
    using Dali.Data;
    using Lorsalix.App.Common;
    using Xunit;

    /// <summary>
    /// The licence manager built as the desktop program builds it, with no dongle attached
    /// (controller 171 on 127.0.0.100).
    /// </summary>
    [Collection("Database")]
    public class SentinelV1LicenseManagerTests
    {
        [Fact]
        public void WithNoDongleNoControllerIsLicensedEvenWhenTheFilterKeepsAll()
        {
            new ControllerInfo { SiteId = 17, ControllerId = 171, IPAddress = "127.0.0.100" }.Save();
            var dongle = new DongleSupport();
            dongle.DongleInitialise();
            dongle.DoChallenge();
            dongle.DonglePrimeRuntime();
            var proxy = new ControllerProxy();
            proxy.SetupFilter(new KeepAll());
            var manager = new SentinelV1LicenseManager { LicenseDongle = dongle, ControllerDataProxy = proxy };
            // ReEvaluate runs after both the dongle and the proxy are assigned and before any
            // query.
            manager.ReEvaluate();

            Assert.Equal(LicenseInfo.noKeyFind, manager.RetrieveLicenseInfo());
            Assert.Equal(0u, dongle.m_DongleNetwork);
            Assert.Equal(0, manager.GetMaximumCapacity());
            Assert.True(manager.IsFullCapacity());
            Assert.False(manager.CheckLicense());
            // The strict proxy lookup still finds controller 171, so the false check that follows
            // comes from the missing dongle and not from the filter.
            Assert.NotNull(proxy.FindByControllerId(171, true));
            Assert.False(manager.CheckLicense(171));
            Assert.NotEqual("DALIBuildings", manager.RetrieveLicenseName());
        }

        private class KeepAll : ILicenseDataProxyFilter<ControllerInfo>
        {
            public IList<ControllerInfo> Filter(IList<ControllerInfo> originalList, bool isStrict)
            {
                // Passes every list through unchanged, whatever the strict flag.
                return originalList;
            }
        }
    }
}
