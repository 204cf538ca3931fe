namespace Dali.Data
{
	using System;
	using System.ComponentModel;

	/// <summary>
	/// One step of a sequence or a command list: an action with its value, and the delay (in
	/// seconds) before the next step. It has no table of its own.
	/// </summary>
	public class CommandStep : INotifyPropertyChanged, Common.IData
	{
		private int _StepNo;

		private int _ActionType;

		private int _ActionValue;

		private int _Delay;

		private bool _IsEnabled;

		public event PropertyChangedEventHandler PropertyChanged;

		public int StepNo
		{
			get { return _StepNo; }
			set { if (_StepNo != value) { _StepNo = value; SendPropertyChanged("StepNo"); } }
		}

		public int ActionType
		{
			get { return _ActionType; }
			set { if (_ActionType != value) { _ActionType = value; SendPropertyChanged("ActionType"); } }
		}

		public int ActionValue
		{
			get { return _ActionValue; }
			set { if (_ActionValue != value) { _ActionValue = value; SendPropertyChanged("ActionValue"); } }
		}

		/// <summary>
		/// The delay before the next step, in seconds.
		/// </summary>
		public int Delay
		{
			get { return _Delay; }
			set { if (_Delay != value) { _Delay = value; SendPropertyChanged("Delay"); } }
		}

		public bool IsEnabled
		{
			get { return _IsEnabled; }
			set { if (_IsEnabled != value) { _IsEnabled = value; SendPropertyChanged("IsEnabled"); } }
		}

		/// <summary>
		/// A step is saved with its sequence or list, never on its own.
		/// </summary>
		public bool IsInDatabase { get { return false; } }

		public bool Save()
		{
			return false;
		}

		public bool Delete()
		{
			return false;
		}

		/// <summary>
		/// Clears the step in place: no action, no delay, disabled; the step number stays.
		/// </summary>
		public void Reset()
		{
			ActionType = 0;
			ActionValue = 0;
			Delay = 0;
			IsEnabled = false;
		}

		/// <summary>
		/// A delay of a minute or more is shown in minutes.
		/// </summary>
		public static bool IsDelayMeasuredInMinute(TimeSpan delay)
		{
			return delay.TotalSeconds >= 60;
		}

		protected virtual void SendPropertyChanged(String propertyName)
		{
			if ((this.PropertyChanged != null))
			{
				this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
			}
		}
	}
}
