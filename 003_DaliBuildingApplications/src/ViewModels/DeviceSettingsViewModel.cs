using System.ComponentModel.Composition;
using System.Waf.Applications;
using Lorsalix.App.Common;
using Dali.Common;
using Dali.Data;
using DaliBuilding.Applications.Common;
using DaliBuilding.Applications.Views;
using RenleLio;

namespace DaliBuilding.Applications.ViewModels
{
	/// <summary>
	/// NonShared gives each import its own instance, so state from one configured device never
	/// leaks into the next dialog.
	/// </summary>
	[PartCreationPolicy(CreationPolicy.NonShared)]
	[Export]
	public class DeviceSettingsViewModel : ViewModel<IDeviceSettingsView>
	{
		private LineInfo _SelectedLine;
		private Point _SelectedECD;
		private Comms _DALIComms;

		#region Constructor

		[ImportingConstructor]
		public DeviceSettingsViewModel(IDeviceSettingsView view)
			: base(view)
		{
			// A placeholder line with no controller exists from construction, because Configure
			// writes into SelectedLine rather than replacing it.
			SelectedLine = new LineInfo(null, DaliLine.CYVETIAOnly);
		}
		#endregion

		#region Properties
		public LineInfo SelectedLine
		{
			get { return _SelectedLine; }
			set
			{
				if (_SelectedLine != value)
				{
					_SelectedLine = value;
					RaisePropertyChanged(() => SelectedLine);
				}
			}
		}
		public Point SelectedECD
		{
			get { return _SelectedECD; }
			set
			{
				if (_SelectedECD != value)
				{
					_SelectedECD = value;
					RaisePropertyChanged(() => SelectedECD);
				}
			}
		}
		public Comms DALIComms
		{
			get { return _DALIComms; }
			set
			{
				if (_DALIComms != value)
				{
					_DALIComms = value;
					RaisePropertyChanged(() => DALIComms);
				}
			}
		}
		#endregion
		
		#region Public Functions

		/// <summary>
		/// Configures up the Device Settings Dialog and Displays it. When the window is closed, the Point that is considered the
		/// selected device is Returned.
		/// </summary>
		/// <param name="controller">The controller</param>
		/// <param name="lineType">The Line for the Point</param>
		/// <param name="device">The Point that represents the device which is to be displayed and configured</param>
		/// <returns></returns>
		public Point Configure(ControllerInfo controller, DaliLine lineType, Point device, Comms daliComms)
		{
			// The existing LineInfo is mutated in place, so no SelectedLine change notification is
			// raised for these two assignments.
			SelectedLine.Controller = controller;
			SelectedLine.Line = lineType;
			SelectedECD = device;
			// A caller-supplied connection is reused; only when none is given is one obtained for
			// this controller and line.
			if (daliComms != null)
				DALIComms = daliComms;
			else
			{
				DALIComms = DaliHelper.GetComms(controller, lineType, false);
			}

			/* get the mainview and pass it to the showdialog method
			 * so that the dialog is shown modally.
			 * */
			object viewOwner;
			viewOwner = ViewModelFactory.DefaultFactory.MainView;
			// Blocks until the dialog closes, so SelectedECD read afterwards reflects whatever the
			// dialog set it to.
			this.ShowDialog(viewOwner);

			return SelectedECD;
		}

		public void ShowDialog(object owner)
		{
			this.ViewCore.ShowDialog(owner);
		}
		#endregion
	}
}
