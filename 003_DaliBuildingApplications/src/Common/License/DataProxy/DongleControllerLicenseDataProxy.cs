using System.Collections.Generic;
using System.Linq;
using Dali.Common.License.DataProxy;
using Dali.Data;

namespace DaliBuilding.Applications.Common.License.DataProxy
{
    /// <summary>
    /// Controller License Data Proxy.
    /// </summary>
    public class DongleControllerLicenseDataProxy : ILicenseDataProxyFilter<ControllerInfo>
    {
        /// <summary>
        /// The object that holds the license info
        /// </summary>
        protected Dali.Common.License.DongleSupport DongleSupport;

        public DongleControllerLicenseDataProxy(Dali.Common.License.DongleSupport dongleSupport)
        {
            DongleSupport = dongleSupport;
        }

        /// <summary>
        /// Filter the list to that supported by the hardware dongle means and return the proper filtered list. 
        /// </summary>
        /// <param name="originalList">The source to check.</param>
        /// <param name="isStrict"></param>
        /// <returns>Returns the filtered list.</returns>
        public IList<ControllerInfo> Filter(IList<ControllerInfo> originalList, bool isStrict)
        {
            if (DongleSupport != null)
            {
                // A failed license check replaces the m_DongleNetwork cap with 20000.
                int networkCtrlCount = (DongleSupport.CheckLicenseInfoByDongle() == Lorsalix.App.Common.LicenseInfo.NoError) ? (int)DongleSupport.m_DongleNetwork : 20000;
                // Take returns every item when the cap exceeds the list length, and none when the
                // cap is zero or negative. The result is always a new list.
                return originalList.Take(networkCtrlCount).ToList();
            }

            // Without a dongle, the same instance is returned.
            return originalList;
        }
    }
}
