/*
 * Tree master for the network view. Its constructor subscribes to the sync list, the firmware
 * upgrade list and the controller service. After Initialise, queued and completed events look up
 * controller nodes by ControllerTreeViewItem.GenerateKey and disable or enable them. Initialise
 * adds three permanent root nodes after the base setup. GetById falls back to the discovery node's
 * constant when the base lookup finds nothing.
 */
using System.Collections.Generic;
using Lorsalix.App.Common;
using Dali.Common;
using Dali.Data;
using DaliBuilding.Applications.ViewModels;
using System;
using Lorsalix.App.UI.WPF.Helper;

namespace DaliBuilding.Applications.Common.TreeView
{
	public class NetworkTreeViewMaster : AbstractTreeViewMaster
	{
		protected DiscoveryResultTreeViewItem _DiscoveryResultNode;
		protected SyncOverviewTreeViewItem _SyncListNode;
		private FirmwareUpgradeTreeViewItem _FirmwareUpgradeListNode;

		public NetworkTreeViewMaster()
		{
			var syncListVm = ViewModelFactory.DefaultFactory.Get<SyncListViewModel>();
			syncListVm.SyncQueued += SyncListVM_SyncQueued;
			syncListVm.SyncCompleted += SyncListVM_SyncCompleted;

			var upgradeListVm = ViewModelFactory.DefaultFactory.Get<FirmwareUpgradeListViewModel>();
			upgradeListVm.UpgradeQueued += UpgradeListVM_UpgradeQueued;
			upgradeListVm.UpgradeCompleted += UpgradeListVM_UpgradeCompleted;

			IControllerService service = ControllerServiceHelper.DefaultService;
			// The online notification is wired only when a default controller service exists.
			// Without one, nodes are never marked online from here.
			if(service != null)
			{
				service.OnControllerMarkedOnline += MarkControllerAsOnline;
			}
		}

		#region Properties

		public DiscoveryResultTreeViewItem DiscoveryResultNode
		{
			get { return _DiscoveryResultNode; }
		}

		public SyncOverviewTreeViewItem SyncListNode
		{
			get { return _SyncListNode; }
		}

		public FirmwareUpgradeTreeViewItem FirmwareUpgradeListNode
		{
			get { return _FirmwareUpgradeListNode; }
		}
		#endregion

		public override void Initialise(AsyncObservableCollection<ITreeViewItem> mainTreeView, IList<ControllerInfo> controllersAvailable)
		{
			base.Initialise(mainTreeView, controllersAvailable);
			_DiscoveryResultNode = new DiscoveryResultTreeViewItem(this, null);
			AddChildToRoot(_DiscoveryResultNode, true);

			_SyncListNode = new SyncOverviewTreeViewItem(this, null);
			// The sync overview node is added hidden. The discovery and upgrade nodes keep their
			// default visibility.
			_SyncListNode.IsVisible = false;
			AddChildToRoot(_SyncListNode, true);

			_FirmwareUpgradeListNode = new FirmwareUpgradeTreeViewItem(this, null);
			AddChildToRoot(_FirmwareUpgradeListNode, true);
		}

		/// <summary>
		/// A queued sync disables the matching controller node with Syncing status.
		/// </summary>
		protected void SyncListVM_SyncQueued(int siteId, int controllerId)
		{
			DisableControllerNode(siteId, controllerId, ControllerAvailability.Syncing);
		}

		/// <summary>
		/// A queued upgrade disables the matching node with the Upgradating status.
		/// </summary>
		protected void UpgradeListVM_UpgradeQueued(int siteId, int controllerId)
		{
			DisableControllerNode(siteId, controllerId, ControllerAvailability.Upgradating);
		}

		/// <summary>
		/// Success, message and error details are not used. Any completed sync re-enables the node.
		/// </summary>
		protected void SyncListVM_SyncCompleted(int siteId, int controllerId, bool success, string message, IList<SyncErrorInfo> errorDetails)
		{
			EnableControllerNode(siteId, controllerId);
		}

		protected void UpgradeListVM_UpgradeCompleted(int siteId, int controllerId, bool success, string message)
		{
			EnableControllerNode(siteId, controllerId);
		}

		/// <summary>
		/// Does nothing when no node has the key. Any exception from Enable is logged and not
		/// passed on.
		/// </summary>
		protected void EnableControllerNode(int siteId, int controllerId)
		{
			try
			{
				string key = ControllerTreeViewItem.GenerateKey(siteId, controllerId);
				if (_ControllerNodes.ContainsKey(key))
				{
					var node = _ControllerNodes[key];
					// Unlike Disable and MarkControllerAsOnline, this call does not go through
					// CommandHelper.Execute.
					node.Enable();
				}
			}
			catch (Exception ex)
			{
				DaliLogger.Error("Error when enabling ControllerNode.", ex);
			}
		}

		protected void DisableControllerNode(int siteId, int controllerId, ControllerAvailability status)
		{
			var key = ControllerTreeViewItem.GenerateKey(siteId, controllerId);
			if (_ControllerNodes.ContainsKey(key))
			{
				// The node is looked up again inside the action passed to CommandHelper.Execute.
				CommandHelper.Execute(() =>
				{
					var node = _ControllerNodes[key];
					node.Disable(status);
				});
			}
		}

		protected void MarkControllerAsOnline(ControllerInfo controller)
		{
			// A null controller, or one with no node in the tree, is ignored.
			if (null != controller)
			{
				var key = ControllerTreeViewItem.GenerateKey(controller.SiteId, controller.ControllerId);
				if (_ControllerNodes.ContainsKey(key))
				{
					CommandHelper.Execute(() =>
					{
						var node = _ControllerNodes[key];
						node.MarkControllerAsOnline();
					});
				}
			}
		}

		public override ITreeViewItem GetById(string identifierId)
		{
			ITreeViewItem treeViewItem = base.GetById(identifierId);
			if(treeViewItem == null)
			{
				// Only the discovery identifier is matched here. Any other unknown id returns
				// null.
				switch(identifierId)
				{
						case DiscoveryResultTreeViewItem.DiscoveryResultIdentifier:
						treeViewItem = _DiscoveryResultNode;
						break;
				}
			}
			return treeViewItem;
		}
		}
}
