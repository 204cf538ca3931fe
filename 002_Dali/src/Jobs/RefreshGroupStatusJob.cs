/*
 * Job that reads the live status of a set of groups from their controller and writes it onto the
 * Group objects. The constructor fixes its source to the one controller all the groups share.
 * DoExecute opens a socket to that controller, reads each bank of groups once, and copies each
 * group's flags and timer from the entry at its index. Jobs for the same controller can be merged,
 * so one run refreshes the union of their groups.
 */
using System;
using System.Collections.Generic;
using Dali.Common;
using Dali.Data;
using DrameDex;

using System.Linq;

namespace Dali.Jobs
{
	public class RefreshGroupStatusJob : AbstractJob, IJobMergeable<RefreshGroupStatusJob>
	{
		protected IList<Group> _Groups;

		public RefreshGroupStatusJob(int jobId, IList<Group> groups)
		{
			_Id = jobId;
            _Groups = groups;

            CreateSource();
        }

        protected void CreateSource()
        {
            // Keeps one entry per distinct controller id: ids 5 and 5 pass, ids 5 and 7 throw, and
            // an empty list fails at ElementAt(0).
            var enumerableGroups = _Groups.GroupBy(grp => grp.ControllerId).Select(grp => grp.First());
            if (enumerableGroups.Count() > 1)
            {
                throw new ArgumentException("Only Groups from one Controller can be passed as an argument");
            }

            var controller = ControllerInfo.FindById(enumerableGroups.ElementAt(0).ControllerId);
            _Source = new ControllerSource(controller);
		}

		/// <summary>
		/// Execute the job
		/// </summary>
		protected override void DoExecute()
		{
			try
			{
				GroupInfo[] infos = null;
				
				ControllerInfo controller = _Source.Controller;

				_Socket.IPAddress = controller.IPAddress;
				_Socket.Open();

				var groupByBank = GetGroupsByBank(controller);

				foreach (int bank in groupByBank.Keys)
				{
					// Reads each bank once, however many requested groups lie in it; infos is then
					// indexed by each group's GroupIndex.
					_Socket.ReadGroups(bank, out infos);

					var list = groupByBank[bank];

					foreach (var grp in list)
					{
						var parsedGroup = infos[grp.GroupIndex];

						grp.Enabled = parsedGroup.Enabled;
						grp.IsOn = parsedGroup.IsOn;
						grp.IsOverriden = parsedGroup.IsOverriden;
						grp.IsOccupied = parsedGroup.IsOccupied;
						grp.TimerElapsed = parsedGroup.Timer;
					}
				}

				_Socket.Close();
			}
			catch (Exception ex)
			{
				throw ex;
			}
			finally
			{
				if (_Socket.IsOpen())
				{
					_Socket.Close();
				}
			}
		}

		protected IDictionary<int, IList<Group>> GetGroupsByBank(ControllerInfo controller)
		{
			int groupIndex;
			int bank;

			var groupByBank = new Dictionary<int, IList<Group>>();
            var groups = _Groups.Where(grp => grp.ControllerId == controller.ControllerId);

            foreach (var grp in groups) 
			{
                // The code yields the group's index and bank, which are stored on the group
                // because DoExecute uses GroupIndex later.
                DaliHelper.GroupIndex(grp.Code, out groupIndex, out bank);
           
                grp.GroupIndex = groupIndex;
                grp.Bank = bank;

				IList<Group> grps = null;
				if (!groupByBank.ContainsKey(bank))
				{
					grps = new List<Group>();
					groupByBank.Add(bank, grps);
				}
				else grps = groupByBank[bank];

				grps.Add(grp);
			}

			return groupByBank;
		}

		#region IJobMergeable<RefreshGroupStatusJob> Members

		public bool IsSimilar(RefreshGroupStatusJob other)
		{
            if(_Source == null || other._Source == null)
                return false;

			return _Source.Controller.ControllerId == other._Source.Controller.ControllerId;
		}

		public void Merge(RefreshGroupStatusJob similarJob)
		{
			if (_Source.Controller.ControllerId != similarJob._Source.Controller.ControllerId)
				return;

			//load the property
			var otherGroups = similarJob._Groups;

            foreach (Group otherGroup in otherGroups)
            {
                // A group is added only if no group with the same controller and code is present,
                // so merging twice adds no duplicates.
                var existingGroup = _Groups.Where(
                    grp => grp.ControllerId == otherGroup.ControllerId && grp.Code == otherGroup.Code);
                if (existingGroup.Count() == 0)
                    _Groups.Add(otherGroup);
            }
		}

		#endregion
	}
}
