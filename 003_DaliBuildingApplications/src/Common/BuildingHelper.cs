/*
 * Static helpers that connect stored data to the UI. RetrieveECGTypes reads an index XML under the
 * application base path and builds PointDevice entries keyed by description. FormatControllerList
 * and ExtractControllerList pack controllers into, and unpack them from, fixed 11-character hex
 * chunks. GetNavigationalPath climbs the main view model's tree from one node to build a
 * root-first breadcrumb list. The class holds no state.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using Dali.Common;
using Dali.Data;
using DaliBuilding.Applications.Common.TreeView;
using DaliBuilding.Applications.ViewModels;

namespace DaliBuilding.Applications.Common
{
	public class BuildingHelper
	{
		/// <summary>
		/// Retrieve list of ECG types from datasheet
		/// </summary>
		public static IDictionary<string, PointDevice> RetrieveECGTypes()
		{
			IDictionary<string, PointDevice> devices = new Dictionary<string, PointDevice>();
			string daliRoot = DaliHelper.GetBasePath();
			// The index sits in a datasheet folder under the base path, and each entry's Datasheet
			// element is also joined to the base path, so both are relative to the same root.
			string infoXmlPath = string.Format("{0}\\datasheet\\info.xml", daliRoot);
			XElement contactChannels = XElement.Load(infoXmlPath);
			IEnumerable<XElement> eceDevices = contactChannels.Elements();
			foreach (var eceDevice in eceDevices)
			{
				// The empty catch skips any entry with a missing element or a non-numeric
				// DeviceId. It also skips an entry whose Description is already in the dictionary,
				// because Add throws on duplicates, so the first entry with a given description
				// wins.
				try
				{
					string datasheet = string.Format("{0}\\{1}", daliRoot, eceDevice.Element("Datasheet").Value);
					PointDevice device = new PointDevice()
					{
						DeviceId = int.Parse(eceDevice.Element("DeviceId").Value),
						Description = eceDevice.Element("Description").Value,
						Datasheet = datasheet
					};
					if (!string.IsNullOrEmpty(device.Description))
					{
						devices.Add(device.Description, device);
					}
				}
				catch (Exception)
				{
				}
			}
			return devices;
		}

		/// <summary>
		/// Each included controller becomes 8 hex digits of SiteId followed by 3 of ControllerId,
		/// with no separator. For example, SiteId 26 and ControllerId 5 give 0000001A005.
		/// ControllerId must fit in three hex digits for ExtractControllerList to split the result
		/// correctly.
		/// </summary>
		public static string FormatControllerList(IList<ControllerInfo> controllers, bool excludeOfflineControllers)
		{
			StringBuilder controllerList = new StringBuilder();
			foreach (ControllerInfo controller in controllers)
			{
				if (!excludeOfflineControllers || !controller.IsOffline)
				{
					controllerList.AppendFormat("{0:X8}{1:X3}", controller.SiteId, controller.ControllerId);
				}
			}
			return controllerList.ToString();
		}

		/// <summary>
		/// The string is consumed in 11-character chunks, and a trailing remainder shorter than 11
		/// is ignored. Each chunk is looked up by its controller id through
		/// ControllerInfo.FindById, and ids not found are dropped, so the result can be shorter
		/// than the chunk count.
		/// </summary>
		public static IList<ControllerInfo> ExtractControllerList(string list)
		{
			IList<ControllerInfo> controllers = new List<ControllerInfo>();
			if (!string.IsNullOrEmpty(list))
			{
				while (list.Length >= 11)
				{
					string item = list.Substring(0, 11);
					int siteId = int.Parse(item.Substring(0, 8), NumberStyles.HexNumber);
					int controllerId = int.Parse(item.Substring(8, 3), NumberStyles.HexNumber);

					ControllerInfo controller = ControllerInfo.FindById(controllerId);
					if (controller != null)
					{
						controllers.Add(controller);
					}

					if (list.Length >= 11)
					{
						list = list.Substring(11, list.Length - 11);
					}
				}
			}
			return controllers;
		}

		/// <summary>
		/// Returns an empty list when there is no main view model, no tree, or no node with that
		/// id. Each node is inserted at the front while climbing through Parent, so the list runs
		/// from root to target. The target, inserted first, is the item marked IsLastItem. The
		/// climb stops at any node that is not an AbstractTreeViewItem.
		/// </summary>
		public static IList<NavigationPathItem> GetNavigationalPath(string identifierId)
		{
			NavigationPathItem navPathItem = null;
			IList<NavigationPathItem> path = new List<NavigationPathItem>();
			MainViewModel mainVM = ViewModelFactory.DefaultFactory.MainViewModelInstance;
			if (mainVM != null)
			{
				TreeViewItemViewModel treeTop = mainVM.TreeView;
				if (treeTop != null)
				{
					ITreeViewItem node = treeTop.GetNodeById(identifierId);
					while (node != null)
					{
						string text = node.Label;
						// Site and controller nodes show a prefixed data value instead of their
						// label.
						if (node is SiteTreeViewItem) {
							text = string.Format("SITE:{0}", ((SiteTreeViewItem)node).Data);
						}
						else if(node is ControllerTreeViewItem){
							text = string.Format("CTRL:{0}", ((ControllerTreeViewItem)node).Data.ControllerId);
						}
						navPathItem = new NavigationPathItem()
							{
								Text = text,
								ViewId = node.Key
							};
						path.Insert(0, navPathItem);
					
						if (path.Count() == 1)
						{
							navPathItem.IsLastItem = true;
						}

						node = node is AbstractTreeViewItem ? ((AbstractTreeViewItem)node).Parent : null;
					}
				}
			}
			return path;
		}
	}
}
