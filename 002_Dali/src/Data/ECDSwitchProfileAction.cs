/*
 * Maps one row of dbo.ECDSwitchProfileAction for LINQ to SQL and adds UI state that is never
 * stored: the list of action options, a description and a configurable flag. Property setters
 * raise change events, so both the data context and bound views see edits. The cached custom
 * action tag is filled as a side effect of reading IsCustom. ActionValueId and UpdateActionSet
 * depend on that, and on setting the options before the action. Save and Delete each open their
 * own connection manager and data context, then submit at once.
 */
#pragma warning disable 1591

namespace Dali.Data
{
	using System.Data.Linq;
	using System.Data.Linq.Mapping;
	using System.Data;
	using System.Collections.Generic;
	using System.Linq;
	using System.Linq.Expressions;
	using System.ComponentModel;
	using System;
    using Lorsalix.App.DALI.Common;
    using Dali.Common;

	[global::System.Data.Linq.Mapping.TableAttribute(Name="dbo.ECDSwitchProfileAction")]
    public class ECDSwitchProfileAction : INotifyPropertyChanging, INotifyPropertyChanged, IData
	{
		
		/// <summary>
		/// One shared args object with an empty property name is reused for every PropertyChanging
		/// event, so these events never say which property is changing.
		/// </summary>
		private static PropertyChangingEventArgs emptyChangingEventArgs = new PropertyChangingEventArgs(String.Empty);
		
		private int _SwitchProfileActionId;
		
		private int _SwitchProfileId;
		
		private int _Action;
		
		private System.Data.Linq.Binary _Timestamp;
		
		private EntityRef<ECDSwitchProfile> _ECDSwitchProfile;

        public ECDSwitchProfileAction()
		{
			// Starts with an empty reference, so no parent profile is loaded or assigned until the
			// association is set or read.
			this._ECDSwitchProfile = default(EntityRef<ECDSwitchProfile>);
		}
		
		/// <summary>
		/// The database assigns this identity value on insert and syncs it back, so it stays 0
		/// until Save inserts the row; IsInDatabase depends on that.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_SwitchProfileActionId", AutoSync=AutoSync.OnInsert, DbType="Int NOT NULL IDENTITY", IsPrimaryKey=true, IsDbGenerated=true, UpdateCheck=UpdateCheck.Never)]
		public int SwitchProfileActionId
		{
			get
			{
				return this._SwitchProfileActionId;
			}
			set
			{
				if ((this._SwitchProfileActionId != value))
				{
					this.SendPropertyChanging();
					this._SwitchProfileActionId = value;
					this.SendPropertyChanged("SwitchProfileActionId");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_SwitchProfileId", DbType="Int NOT NULL", UpdateCheck=UpdateCheck.Never)]
		public int SwitchProfileId
		{
			get
			{
				return this._SwitchProfileId;
			}
			set
			{
				if ((this._SwitchProfileId != value))
				{
					// Once the parent profile has been loaded or assigned, setting the key
					// directly throws; change it through the ECDSwitchProfile property instead.
					if (this._ECDSwitchProfile.HasLoadedOrAssignedValue)
					{
						throw new System.Data.Linq.ForeignKeyReferenceAlreadyHasValueException();
					}
					this.SendPropertyChanging();
					this._SwitchProfileId = value;
					this.SendPropertyChanged("SwitchProfileId");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_Action", DbType="Int NOT NULL", UpdateCheck=UpdateCheck.Never)]
		public int Action
		{
			get
			{
				return this._Action;
			}
			set
			{
				if ((this._Action != value))
				{
					this.SendPropertyChanging();
					this._Action = value;
					this.SendPropertyChanged("Action");
					// Also notifies IsCustom and ActionValueId, because both are worked out from
					// _Action.
					this.OnActionChanged();
				}
			}
		}
		
		/// <summary>
		/// Row version, refreshed from the database after every insert and update; it lets Save
		/// attach a detached instance as modified.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_Timestamp", AutoSync=AutoSync.Always, DbType="rowversion NOT NULL", CanBeNull=false, IsDbGenerated=true, IsVersion=true, UpdateCheck=UpdateCheck.Never)]
		public System.Data.Linq.Binary Timestamp
		{
			get
			{
				return this._Timestamp;
			}
			set
			{
				if ((this._Timestamp != value))
				{
					this.SendPropertyChanging();
					this._Timestamp = value;
					this.SendPropertyChanged("Timestamp");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.AssociationAttribute(Name="ECDSwitchProfile_ECDSwitchProfileAction", Storage="_ECDSwitchProfile", ThisKey="SwitchProfileId", OtherKey="SwitchProfileId", IsForeignKey=true)]
		public ECDSwitchProfile ECDSwitchProfile
		{
			get
			{
				return this._ECDSwitchProfile.Entity;
			}
			set
			{
				ECDSwitchProfile previousValue = this._ECDSwitchProfile.Entity;
				if ((previousValue != value))
				{
					this.SendPropertyChanging();
					this._ECDSwitchProfile.Entity = value;
					// Copies the parent's key straight into the backing field, which skips the
					// SwitchProfileId setter's check; a null parent gives key 0.
					this._SwitchProfileId = (value != null) ? value.SwitchProfileId : default(int);
					this.SendPropertyChanged("ECDSwitchProfile");
				}
			}
		}
		
		public event PropertyChangingEventHandler PropertyChanging;
		
		public event PropertyChangedEventHandler PropertyChanged;
		
		protected virtual void SendPropertyChanging()
		{
			if ((this.PropertyChanging != null))
			{
				this.PropertyChanging(this, emptyChangingEventArgs);
			}
		}
		
		protected virtual void SendPropertyChanged(String propertyName)
		{
			if ((this.PropertyChanged != null))
			{
				this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
			}
		}
        #region IData members

        /// <summary>
        /// Does this instance exist in the database
        /// </summary>
        public bool IsInDatabase
        {
            // Any instance whose identity is still 0 counts as not stored, so Save inserts it.
            get { return this.SwitchProfileActionId > 0; }
        }

        #endregion

        #region ECDSwitchProfileAction members

        /// <summary>
        /// Holds custom action tag description
        /// </summary>
        protected string _Description;

        /// <summary>
        /// Holds the set of applicable actions for this action
        /// </summary>
        protected IList<ActionTag> _ActionOptions;

        private bool _IsConfigurable;

        /// <summary>
        /// Set only by the IsCustom getter and cleared by UpdateActionSet; ActionValueId reads it.
        /// </summary>
        protected ActionTag CustomActionTag;

        /// <summary>
        /// Whether this action is custom / configurable
        /// </summary>
        public bool IsCustom
        {
            get
            {
                // With no usable options the action is never custom, and the cached tag is left
                // untouched.
                if (!IsApplicable) return false;

                var matchingAction = GetAssociatedActionTag();

                if ((null != matchingAction) && matchingAction.IsCustom)
                {
                    CustomActionTag = matchingAction;
                }

                // Also true when nothing matches: with options of ids 1 and 2, neither custom, and
                // _Action 5, the lookup returns null and this yields true.
                return (null == matchingAction) || matchingAction.IsCustom;
            }
        }

        /// <summary>
        /// Whether this action is applicable - ie: whether it has a set of available actions
        /// </summary>
        public bool IsApplicable
        {
            get
            {
                // Only the shared ActionTag.EmptyList instance counts as no options; the test is
                // by reference, so any other list, even an empty one, counts as applicable.
                return (null != _ActionOptions) && (_ActionOptions != ActionTag.EmptyList);
            }
        }

        /// <summary>
        /// The value of the action (if custom, then this is the selected action value)
        /// </summary>
        public int ActionValueId
        {
            // IsCustom runs first and refreshes CustomActionTag. Example: options holding only
            // custom id 3 and _Action 7 give no id match, fall back to id 3, and return 3. If no
            // tag was cached, the fixed value 150 is returned. When the action is not custom, the
            // stored _Action is returned.
            get { return IsCustom ? ((null != CustomActionTag) ? CustomActionTag.Id : 150) : _Action; }
            // Writes the mapped Action column, so the chosen value is what gets persisted.
            set { Action = value; }
        }

        /// <summary>
        /// The description of this action
        /// </summary>
        public string Description
        {
            get
            {
                return _Description;
            }
            set
            {
                if (_Description != value)
                {
                    _Description = value;
                    // Not a mapped column, so the description is never saved by Save.
                    SendPropertyChanged("Description");
                }
            }
        }

        /// <summary>
        /// Set of actions for this instance of the switch
        /// </summary>
        public IList<ActionTag> ActionOptions
        {
            get { return _ActionOptions; }
            set
            {
                if (_ActionOptions != value)
                {
                    _ActionOptions = value;
                    SendPropertyChanged("ActionOptions");
                    // IsApplicable is derived from the options, so bound views are told to re-read
                    // it.
                    SendPropertyChanged("IsApplicable");
                }
            }
        }

        /// <summary>
        /// Whether this action is configurable (ie: does it make sense to configure this action for this profile)
        /// </summary>
        public bool IsConfigurable
        {
            get { return _IsConfigurable; }
            // Only this class and subclasses can set it, for example through UpdateActionSet.
            protected set
            {
                if(_IsConfigurable != value)
                {
                    _IsConfigurable = value;
                    SendPropertyChanged("IsConfigurable");
                }
            }
        }

        /// <summary>
        /// Refresh state accordingly
        /// </summary>
        private void OnActionChanged()
        {
            SendPropertyChanged("IsCustom");
            SendPropertyChanged("ActionValueId");
        }

        public void UpdateActionSet(IList<ActionTag> actionOptions, int action, string description, bool isConfigurable)
        {
            // Forcing -1 means the Action assignment below differs from the stored value, unless
            // action is -1. The setter then raises notifications even when the new action equals
            // the old one.
            _Action = -1;    //set the backing field directly so no change notification fires here

            // Clears the cache so IsCustom works it out again from the new options, not from a
            // stale tag.
            CustomActionTag = null;
            // The options must be set before Action, so the IsCustom and ActionValueId
            // notifications raised by the Action setter see the new list.
            ActionOptions = actionOptions;
            Action = action;
            Description = description;
            IsConfigurable = isConfigurable;
        }

        protected ActionTag GetAssociatedActionTag()
        {
            // Prefers the option whose Id equals _Action, then the first custom option, and
            // returns null when neither exists or there are no options.
            return ((null != _ActionOptions) && _ActionOptions.Any(act => act.Id == _Action)) ? _ActionOptions.First(act => act.Id == _Action) : 
                ((null != _ActionOptions) && _ActionOptions.Any(act => act.IsCustom)) ? _ActionOptions.First(act => act.IsCustom) : null;
        }

        #endregion

        #region IData members
        /// <summary>
        /// Persist item to the database
        /// </summary>
        /// <returns></returns>
        public bool Save()
        {
            // Each call uses a fresh context that is disposed on exit, so this instance is never
            // tracked between calls.
            using (var connectionManager = ConnectionManager.GetManager())
            using (var context = connectionManager.GetDataContext())
            {
                if (!IsInDatabase)
                {
                    // On insert, the identity and rowversion values are written back into this
                    // instance.
                    context.ECDSwitchProfileAction.InsertOnSubmit(this);
                }
                else
                {
                    //we cant have the navigated parent on a update - raises a invalid operation exception
                    _ECDSwitchProfile = default(EntityRef<ECDSwitchProfile>);

                    //this ensures that the changes get pushed through to the database
                    context.ECDSwitchProfileAction.Attach(this, true);
                }

                // Any exception from submitting passes to the caller; true is returned only when
                // the submit finishes.
                context.SubmitChanges();
            }
            return true;
        }

        /// <summary>
        /// Delete the item from the database
        /// </summary>
        /// <returns></returns>
        public bool Delete()
        {
            using (var connectionManager = ConnectionManager.GetManager())
            using (var context = connectionManager.GetDataContext())
            {
                // Looks the row up by key in the new context, because this instance is not tracked
                // there.
                var toBeDeleted = from p in context.ECDSwitchProfileAction
                           where p.SwitchProfileActionId == this.SwitchProfileActionId
                           select p;

                // If no row matches, nothing is deleted and the method still returns true.
                context.ECDSwitchProfileAction.DeleteAllOnSubmit(toBeDeleted);
                context.SubmitChanges();
            }
            return true;
        }
        #endregion
    }
}
#pragma warning restore 1591
