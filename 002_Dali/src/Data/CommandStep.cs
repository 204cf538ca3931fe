namespace Dali.Data
{
	using System;
	using System.Collections.Generic;
	using System.ComponentModel;
	using System.Globalization;
	using System.Text;
	using Dali.Common;
	using Lorsalix.App.Common;

	/// <summary>
	/// One step of a sequence or a command list: an action with its value, and the delay (in
	/// seconds) before the next step. It has no table of its own.
	/// </summary>
	public class CommandStep : INotifyPropertyChanged, Common.IData
	{
		/// <summary>
		/// The characters of one encoded step.
		/// </summary>
		private const int StepLength = 8;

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

		/// <summary>
		/// The steps of a sequence (Sequence.Steps, 8 steps) or a command list (ActionList.Actions,
		/// 20 steps) as the controller takes them (PrimeSeq, PrimeList): 8 hex digits a step, the
		/// action word first (value in bits 0 to 7, type in bits 8 to 11, flags in bits 12 to 15 as
		/// DaliFormatHelper.StoreInputProfileAction lays them out, the enabled flag being the step's
		/// IsEnabled), then the delay in seconds. A missing or unreadable step is empty.
		/// </summary>
		public static IList<CommandStep> Decode(string steps, int count)
		{
			IList<CommandStep> list = new List<CommandStep>();
			for (int i = 0; i < count; i++)
			{
				int action = 0, delay = 0;
				if (steps != null && steps.Length >= (i + 1) * StepLength)
				{
					if (!int.TryParse(steps.Substring(i * StepLength, 4), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out action)
						|| !int.TryParse(steps.Substring(i * StepLength + 4, 4), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out delay))
					{
						action = delay = 0;
					}
				}

				list.Add(new CommandStep
				{
					StepNo = i + 1,
					ActionValue = action.Extract(0, 8),
					ActionType = action.Extract(8, 4),
					IsEnabled = action.Extract(12, 4).GetBit(3) == 1,
					Delay = delay
				});
			}

			return list;
		}

		/// <summary>
		/// The reverse of <see cref="Decode"/>: <paramref name="count"/> steps, the missing ones empty.
		/// </summary>
		public static string Encode(IList<CommandStep> steps, int count)
		{
			StringBuilder text = new StringBuilder();
			for (int i = 0; i < count; i++)
			{
				int action = 0, delay = 0;
				if (steps != null && i < steps.Count)
				{
					CommandStep step = steps[i];
					DaliFormatHelper.StoreInputProfileAction(step.ActionType, step.ActionValue, false, false, false, step.IsEnabled, out action);
					delay = step.Delay;
				}

				text.AppendFormat(CultureInfo.InvariantCulture, "{0:X4}{1:X4}", action & 0xFFFF, delay & 0xFFFF);
			}

			return text.ToString();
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
