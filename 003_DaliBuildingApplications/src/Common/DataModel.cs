using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq.Expressions;
using AutoMapper;
using Dali.Common;

namespace DaliBuilding.Applications.Common
{
	/// <summary>
	/// Keeps an AutoMapper copy of the data so edits can be rolled back. Any property change on
	/// Data or on a monitored child sets IsDirty unless tracking is suspended.
	/// </summary>
	public class DataModel<T> : System.Waf.Applications.DataModel where T : INotifyPropertyChanged, IData, new()
	{
		#region Variables

		protected T _Data;
		protected T _CachedData;
		// The values of the last successful Save, which CancelEdit restores once there is one.
		protected T _SavedData;
		protected bool _IsTrackingSuspended = false;

		#endregion Variables

		#region Properties

		/// <summary>
		/// Determines whether the data is suspended
		/// </summary>
		public bool IsTrackingSuspended
		{
			get { return _IsTrackingSuspended; }
		}
		/// <summary>
		/// The actual data
		/// </summary>
		public T Data
		{
			get { return _Data; }
			protected set { _Data = value; }
		}

		/// <summary>
		/// Cache data. The most recently loaded data.
		/// </summary>
		public T CachedData
		{
			get { return _CachedData; }
			protected set { _CachedData = value; }
		}

		#endregion Properties

		#region Constructor

		public DataModel(T data)
		{
			if (data == null)
			{
				throw new ArgumentNullException("data") ;
			}
			_Data = data;
			base.AddWeakEventListener(_Data, Data_PropertyChanged);
			// The snapshot is taken after the listener is attached. Tracking is suspended while
			// mapping so that a freshly built model is not dirty.
			CacheData();
		}

		#endregion Constructor

		#region Methods

		protected void CacheData()
		{
			try
			{
				SuspendTracking();
				_CachedData = new T();
				// Mapping goes into the fresh copy, so the tracking suspension only matters if the
				// map raises events on _Data.
				Mapper.Map(_Data, _CachedData);
				ResumeTracking();
			}
			catch (Exception ex)
			{
				DaliLogger.Error("Failed to cache DataModel", ex);
				// Failures are both logged and rethrown, so a constructor whose cache step fails
				// throws.
				throw new DaliException("Failed to cache DataModel", ex, true);
			}
		}

		protected void RestoreCachedData()
		{
			// Tracking is not suspended here, so the mapping marks the model dirty until
			// CancelEdit clears the flag.
			Mapper.Map(_SavedData != null ? _SavedData : _CachedData, _Data);
		}

		protected void Data_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			MarkAsDirty();
		}

		private void MarkAsDirty()
		{
			if (!(_IsTrackingSuspended))//If it's not suspended
			{
				this.IsDirty = true;
				RaisePropertyChanged(() => IsDirty);
			}
		}

		/// <summary>
		/// Calls the IData.Save
		/// </summary>
		public bool Save()
		{
			// IsDirty is cleared only when Save succeeds. CachedData keeps the values from before
			// the edit, which callers compare against after Save; a later CancelEdit restores the
			// values saved here.
			bool returnValue = Data.Save();
			if (returnValue)
			{
				_SavedData = new T();
				Mapper.Map(_Data, _SavedData);
				this.IsDirty = false;
			}
			return returnValue;
		}

		public void CancelEdit()
		{
			RestoreCachedData();
			// Unlike MarkAsDirty, clearing the flag here does not raise PropertyChanged for
			// IsDirty.
			this.IsDirty = false;
		}

		/// <summary>
		/// This is a plain flag, not a counter. Nested suspend and resume calls end at the first
		/// resume.
		/// </summary>
		public void SuspendTracking()
		{
			_IsTrackingSuspended = true;
		}
		/// <summary>
		/// Tells the DataModel to resume monitoring PropertyChanged and marking the model as IsDirty
		/// </summary>
		public void ResumeTracking()
		{
			_IsTrackingSuspended = false;
		}


		/// <summary>
		/// Creates a list of datamodel based on the provided list of data.
		/// </summary>
		public static IList<DataModel<T>> CreateList(IList<T> listOfData)
		{
			IList<DataModel<T>> returnValue = new List<DataModel<T>>();
			// A null list throws. An empty list gives an empty result.
			foreach(var data in listOfData)
			{
				var groupVM = DataModelFactory<T>.CreateNew(data);
				returnValue.Add(groupVM);
			}
			return returnValue;
		}

		/// <summary>
		/// If you want to monitor the changes to the child
		/// Once subscribed to it will automatically mark the current data model as dirty when one of its child
		/// has changed.
		/// </summary>
		/// <param name="child">The model you want to monitor when it's changed</param>
		public void MonitorChild(INotifyPropertyChanged child)
		{
			base.AddWeakEventListener(child, OnChildPropertyChanged);
		}

		/// <summary>
		/// If you want to stop monitoring a child's property change
		/// </summary>
		public void UnmonitorChild(INotifyPropertyChanged child)
		{
            base.RemoveWeakEventListener(child, OnChildPropertyChanged);
		}

		private void OnChildPropertyChanged(object sender, PropertyChangedEventArgs propertyChangedEventArgs)
		{
			MarkAsDirty();
		}

		#endregion
	}
}
