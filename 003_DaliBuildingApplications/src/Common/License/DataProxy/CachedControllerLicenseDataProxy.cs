using System.Collections.Generic;
using System.Linq;
using Dali.Common.License.DataProxy;
using Dali.Data;

namespace DaliBuilding.Applications.Common.License.DataProxy
{
    /// <summary>
    /// Controller Cached License Data Proxy.
    /// </summary>
    public class CachedControllerLicenseDataProxy : ILicenseDataProxyFilter<ControllerInfo>
    {
        /// <summary>
        /// The object that holds the license info
        /// </summary>
        protected Dali.Common.License.DongleSupport DongleSupport;

        /// <summary>
        /// The viewmodel that has the filtered controllers
        /// </summary>
        protected DaliBuilding.Applications.ViewModels.TreeViewItemViewModel TreeViewModel;

        public CachedControllerLicenseDataProxy(Dali.Common.License.DongleSupport dongleSupport, DaliBuilding.Applications.ViewModels.TreeViewItemViewModel treeViewModel)
        {
            DongleSupport = dongleSupport;
            TreeViewModel = treeViewModel;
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
                // m_DongleNetwork, cast to int, caps how many controllers may be allowed.
                int maxCtrlsAllowed = (int)DongleSupport.m_DongleNetwork;

                if (TreeViewModel != null && TreeViewModel.Controllers != null)
                {
                    IEnumerable<ControllerInfo> allowedControllers = TreeViewModel.Controllers;

                    //always sort by ID
                    if (isStrict)
                    {
                        // Strict mode keeps only online controllers, lowest ids first. With a cap
                        // of 2 and online ids 7, 3 and 5, ids 3 and 5 are allowed. Non-strict mode
                        // allows every tree controller with no cap.
                        allowedControllers = allowedControllers.Where(ctrl => !ctrl.IsOffline).OrderBy(ctrl => ctrl.ControllerId).Take(maxCtrlsAllowed);
                    }

                    // Matching is by ControllerId and keeps the order of originalList.
                    // allowedControllers is a deferred query, so it is evaluated again for each
                    // item.
                    return originalList.Where(ctrl => allowedControllers.Any(allowedCtrl => allowedCtrl.ControllerId == ctrl.ControllerId)).ToList();
                }
                else
                {
                    //open default
                    return originalList.Take(maxCtrlsAllowed).ToList();
                }
            }

            // Without a dongle, the same list instance comes back unfiltered.
            return originalList;
        }
    }
}
