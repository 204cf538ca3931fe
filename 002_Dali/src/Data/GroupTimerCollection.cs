/*
 * Keeps the timers linked to one group, together with the GroupTimer link record (and its mask)
 * for each timer id. Create loads both from the database, Sync writes back the additions and
 * removals recorded by the base collection, and GenerateMasks packs every link's mask into two
 * fixed-length schedule strings. Link records are cached in a dictionary keyed by timer id, and
 * Get creates and caches a default record for any id it has not seen.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dali.Common;
using System.ComponentModel;
using System.Text;


namespace Dali.Data
{
    public class GroupTimerCollection : ChildCollection<Group, Timer>
    {
        /// <summary>
        /// Starting templates for GenerateMasks, which overwrites two characters per timer slot and
        /// leaves the rest unchanged.
        /// </summary>
        public const string DEFAULT_SCHEDULE = "FFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFF";
        public const string DEFAULT_SCHEDULE_FLAG = "00000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000";

        /// <summary>
        /// Set by Create's object initializer, not by the constructor. Sync and CreateNewGroupTimer
        /// read GroupId from it, so it must be set before either is used.
        /// </summary>
        protected Group _Group;
        protected IDictionary<int, GroupTimer> _GroupTimers;

        #region Constructor -----------------------
        /// <summary>
        /// Starts with an empty link cache; Create replaces it with the records loaded from the
        /// database.
        /// </summary>
        protected GroupTimerCollection(Group parent, IList<Timer> children) : base(parent, children) 
        {
            _GroupTimers = new Dictionary<int, GroupTimer>();
        }
        #endregion

        /// <summary>
        /// Runs under the base collection's lock so that the added and deleted lists cannot change
        /// during the write. Added timers get their link record, created on demand by Get, inserted
        /// only if it is not already in the database. Removed timers delete only the first matching
        /// row for this group. Always returns true.
        /// </summary>
        public override bool Sync()
        {
            lock (SyncRoot)
            {
                using (DALIBuildings db = DaliHelper.GetDB())
                {
                    foreach (Timer timer in _ChildrenAdded)
                    {
                        GroupTimer gt = Get(timer.TimerId);
                        if (gt.IsInDatabase == false)
                        {
                            db.GroupTimer.InsertOnSubmit(gt);
                        }
                    }
                    foreach (Timer timer in _ChildrenDeleted)
                    {
                        IEnumerable<GroupTimer> groupTimers = db.GroupTimer.Where(gt => gt.GroupId == _Group.GroupId).Where(gt => gt.TimerId == timer.TimerId);
                        if (groupTimers.Count() > 0)
                        {
                            db.GroupTimer.DeleteOnSubmit(groupTimers.First());
                        }
                    }
                    _ChildrenAdded.Clear();
                    _ChildrenDeleted.Clear();
                    db.SubmitChanges();
                    _IsDirty = false;
                }
            }
            return true;
        }

        /// <summary>
        /// Never returns null: an unknown id produces a new link record with the default mask, and
        /// that record is cached.
        /// </summary>
        public GroupTimer Get(int timerId)
        {
            GroupTimer result = null;
            if (_GroupTimers.ContainsKey(timerId))
            {
                result = _GroupTimers[timerId];

            }
            else
            {
                result = CreateNewGroupTimer(timerId);
            }
            return result;
        }


        /// <summary>
        /// Returns false for a timer id that is already present, and keeps the existing record.
        /// </summary>
        public bool Add(GroupTimer groupTimer)
        {
            if (!_GroupTimers.ContainsKey(groupTimer.TimerId))
            {
                _GroupTimers.Add(groupTimer.TimerId, groupTimer);
                return true;
            }
            return false;
        }

        /// <summary>
        /// New links start with mask "8000". The matching child Timer, if there is one, is attached
        /// so the link can reach its timer.
        /// </summary>
        protected GroupTimer CreateNewGroupTimer(int timerId)
        {
            var result = new GroupTimer()
            {
                GroupId = _Group.GroupId,
                TimerId = timerId,
                Mask = "8000",
            };

           
            //add timer instance for timer invocation
            IList<Timer> timers = Children.OfType<Timer>().Where<Timer>(timer => timer.TimerId == result.TimerId).ToList();
            if (timers.Any())
            {
                result.TimerInstance = timers.First();
            }
           
            Add(result);
            return result;
        }

        /// <summary>
        /// Each child's slot starts at (timer.Id - 1) * 2, so it uses Id, not TimerId. The mask's
        /// second character pair goes into schedule and its first pair into scheduleFlag. For
        /// example, with Id 3 and mask "8000", pos is 4, schedule characters 4–5 become "00", and
        /// scheduleFlag characters 4–5 become "80".
        /// </summary>
        public void GenerateMasks(out string schedule, out string scheduleFlag)
        {
            StringBuilder sbSchedule = new StringBuilder(DEFAULT_SCHEDULE);
            StringBuilder sbFlags = new StringBuilder(DEFAULT_SCHEDULE_FLAG);

            foreach (INotifyPropertyChanged child in this.Children)
            {
                Timer timer = child as Timer;
                GroupTimer gt = Get(timer.TimerId);
                if (gt != null)
                {
                    // A null mask falls back to GroupTimer.DEFAULT_MASK. Substring needs at least
                    // four characters.
                    string mask = gt.Mask ?? GroupTimer.DEFAULT_MASK;
                    string maskSchedule = mask.Substring(0, 2);
                    string maskScheduleFlag = mask.Substring(2, 2);
                    int pos = (timer.Id.Value - 1) * 2;
                    sbSchedule.Remove(pos, 2);
                    sbSchedule.Insert(pos, maskScheduleFlag);
                    sbFlags.Remove(pos, 2);
                    sbFlags.Insert(pos, maskSchedule);
                }
            }
            schedule = sbSchedule.ToString();
            scheduleFlag = sbFlags.ToString();
        }

        #region Static Methods -----------------

        /// <summary>
        /// Loads the group's link rows into a dictionary keyed by TimerId, where a duplicate
        /// TimerId would make Dictionary.Add throw. It then joins timers to links for this group,
        /// attaches each timer to its link, and passes the same timers to the base collection as
        /// children. Both enumerations run while the database context is still open.
        /// </summary>
        public static GroupTimerCollection Create(Group selectedGroup)
        {
            IDictionary<int, GroupTimer> groupTimerDictionary = new Dictionary<int, GroupTimer>();
            GroupTimerCollection result;
            using (DALIBuildings db = DaliHelper.GetDB())
            {
                //Fill out group timers first
                IEnumerable<GroupTimer> groupTimers = db.GroupTimer.Where(gs => gs.GroupId == selectedGroup.GroupId);
                foreach (GroupTimer groupTimer in groupTimers)
                {
                    groupTimerDictionary.Add(groupTimer.TimerId, groupTimer);
                }


                //Now get the timers joined to their GroupTimer records
                var timerEnum = from t in db.Timer join gt in db.GroupTimer on t.TimerId equals gt.TimerId
                                select new { t, gt };

                var groupTimerFilter = from e in timerEnum where e.gt.GroupId == selectedGroup.GroupId select e.t;

                foreach (Timer timer in groupTimerFilter)
                {
                    if (groupTimerDictionary.ContainsKey(timer.TimerId))
                    {
                        groupTimerDictionary[timer.TimerId].TimerInstance = timer;
                    }
                }

                result = new GroupTimerCollection(selectedGroup, groupTimerFilter.ToList())
                {
                    _Group = selectedGroup,
                    _GroupTimers = groupTimerDictionary
                };
            }


            return result;
        }






        #endregion

    }
}
