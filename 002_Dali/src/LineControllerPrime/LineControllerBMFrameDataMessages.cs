/*
 * Holds values read from a DALI line controller. BMClock carries the controller's clock and day
 * flags, and BMECGStatus and BMGlueStatus each hold a status byte tested against bit masks.
 * BMBallast parses a hex reply into bindable properties: Prime resets the shared _Msg and _Pos
 * cursor, then ExtractNextValue reads it two hex characters at a time, so fields are filled in a
 * fixed order. Setters raise change notifications only when a value actually changes, and
 * ArcPowerLevel children pass their own changes on through SetDirtyFlag.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Dali.Common;
using Lorsalix.App.Common;
using Dali.Data;

namespace Dali.LineControllerPrime
{
	//DB flattened controller clock status sync
	public class BMClock
	{
		//clock and date related
		public DateTime ControllerTime;
		//the actual clock time and date on the controller and synced with here

		public Boolean Holiday;
		//if today is a public holiday, this is true, it is based on the standard setting in the controller and be overriden by user days.

		public Boolean StandardTime;
		//if today has daylight saving on. Based on today's date and the configured day settings in the controller.

		public byte Flags;

		public override string ToString()
		{
			// Produces the short date and time, then StandardTime and Holiday as True/False, then
			// Flags as two upper-case hex digits, so Flags 0x0A prints as "0A".
			return ControllerTime.ToShortDateString() + ":" + ControllerTime.ToShortTimeString() + " " + StandardTime.ToString() + ":" + Holiday.ToString() + " " + Flags.ToString("X2");
		}
	}

	public class BMECGStatus
	{
		//the communication can have an error that is masking the others
		public const byte COMMSERROR_FALSE = 0;
		/// <summary>
		/// CommsError holds one of these three codes; the values below it are bit masks for the
		/// separate Status byte.
		/// </summary>
		public const byte COMMSERROR_TRUE = 1;
		public const byte COMMSERROR_UNKNOWN = 2;
		/// <summary>
		/// Status bits can be combined, so Status 0x05 means ballast failure together with lamp on.
		/// </summary>
		public const byte STATUS_BALLAST_FAILURE = 0x01;
		public const byte STATUS_LAMP_FAILURE = 0x02;
		public const byte STATUS_ON = 0x04;
		public const byte STATUS_LIMIT_REACHED = 0x08;
		public const byte STATUS_FADE_RUNNING = 0x10;
		public const byte STATUS_RESET = 0x20;
		public const byte STATUS_MISSING_ADDRESS = 0x40;
		public const byte STATUS_POWER_RESTORED = 0x80;

		public byte ID;
		public byte Status;
		public byte CommsError;
		public byte Level;
		public int RuntimeHours;

		/// <summary>
		/// Starts as unknown, so IsStatusKnown is false until CommsError is set to 0 or 1.
		/// </summary>
		public BMECGStatus()
		{
			CommsError = BMECGStatus.COMMSERROR_UNKNOWN;
		}

		/// <summary>
		/// True only for COMMSERROR_FALSE (0) or COMMSERROR_TRUE (1); 2 and any higher value count
		/// as unknown.
		/// </summary>
		public bool IsStatusKnown()
		{
			return CommsError < BMECGStatus.COMMSERROR_UNKNOWN;
		}

		public override string ToString()
		{
			return CommsError.ToString("X2") + ":" + Status.ToString("X2") + "-" + Level.ToString("X2");
		}
	}
							
	public class BMGlueStatus
	{
		public const byte GROUPSTATUS_ENABLED = 0x80;		//i.e on 128, off 0 that means it can be turned on
		public const byte GROUPSTATUS_ON = 0x01;				//is the glue on, 1 for on, 0 for off
		public const byte GROUPSTATUS_OCCUPIED = 0x02;		//(When scene lock engaged) gets the ECG status result.  Occupied means the ECG is either on OR automatically turned off. Either way, you cannot overwrite it. 
		public const byte GROUPSTATUS_OVERRIDE = 0x04;		//(When a Scene is Engaged) - Switch the ECGs to a Scene, but the glue says to individually hold the ECGs NOT to engage the scene. 

		public byte ID;
		public byte Status;
		public byte TimerValue;

		public BMGlueStatus()
		{
			Status = 0;
			TimerValue = 0;
			ID = 0;
		}

		/// <summary>
		/// Tests only the 0x80 bit, so Status 0x81 is enabled and on, and 0x01 is on but not
		/// enabled.
		/// </summary>
		public bool IsEnabled()
		{
      return (Status & BMGlueStatus.GROUPSTATUS_ENABLED) == BMGlueStatus.GROUPSTATUS_ENABLED;
		}

		public override string ToString()
		{
			var sbString = Status.ToString("X2") + "-" + TimerValue.ToString("X2");
			return sbString;
		}
	}

	/// <summary>
	/// Ballast settings built from a controller reply by Prime; each setter notifies both the value
	/// and any text property derived from it.
	/// </summary>
	public class BMBallast : BasePropertyAwareObject, IData
	{
    private Boolean _Valid;
    private byte _Version;
    /// <summary>
    /// Stays null until a device type is parsed; DeviceTypeText checks this, while the DeviceTypeId
    /// getter reads .Value directly.
    /// </summary>
    private byte? _DeviceTypeId = null;
    private byte _PhysicalMinimum;
    private byte _ActualLevel;
    private ArcPowerLevel _Maximum;
    private ArcPowerLevel _Minimum;
    private ArcPowerLevel _PowerOnLevel;
    private ArcPowerLevel _SystemFail;
    private byte _FadeTimeFadeRate;
    private byte _Group0_7;
    private byte _Group8_15;
    private string _Msg;
    private int _Pos;
    private Int16? _OriginalMaximumValue = null;
    private Int16? _OriginalMinimumValue = null;

		#region Public Properties

		/// <summary>
		/// Prime sets this from PhysicalMinimum, so a physical minimum of 0, including one from a
		/// short message, marks the ballast invalid.
		/// </summary>
		public bool Valid
		{
			get { return _Valid; }
			set
			{
				if (_Valid != value)
				{
					_Valid = value;
					SendPropertyChanged(() => Valid);
				}
			}
		}

    public byte Version
    {
      get { return _Version; }
      set
      {
        if (_Version != value)
        {
          _Version = value;
          SendPropertyChanged(() => Version);
        }
      }
    }

    public byte DeviceTypeId
    {
      // Reading before any value is set throws InvalidOperationException, because Nullable.Value
      // requires HasValue.
      get { return _DeviceTypeId.Value; }
      set
      {
        // Null never equals a byte, so the first assignment always raises both notifications, even
        // when the value is 0.
        if (_DeviceTypeId != value)
        {
          _DeviceTypeId = value;
          SendPropertyChanged(() => DeviceTypeId);
          SendPropertyChanged(() => DeviceTypeText);
        }
      }
    }

    public String DeviceTypeText
    {
      get
      {
        if (_DeviceTypeId.HasValue)
        {
          return DeviceType.FindDescriptionByDeviceId(_DeviceTypeId.Value);
        }
        return String.Empty;
      }
    }

    public byte PhysicalMinimum
    {
      get { return _PhysicalMinimum; }
      set
      {
        if (_PhysicalMinimum != value)
        {
          _PhysicalMinimum = value;
          SendPropertyChanged(() => PhysicalMinimum);
          SendPropertyChanged(() => PhysicalMinimumText);
        }
      }
    }

    public String PhysicalMinimumText
    {
      get
      {
        return DaliQueryHelper.GetArcLevelPercentage(_PhysicalMinimum, false, "-");
      }
    }

    public byte ActualLevel
    {
      get { return _ActualLevel; }
      set
      {
        if(_ActualLevel != value)
        {
          _ActualLevel = value;
          SendPropertyChanged(() => ActualLevel);
          SendPropertyChanged(() => ActualLevelText);
        }
      }
    }

    public String ActualLevelText
    {
      get
      {
        return DaliQueryHelper.GetArcLevelPercentage(_ActualLevel, false, "-");
      }
    }

    /// <summary>
    /// Hooks SetDirtyFlag onto the old and new ArcPowerLevel before swapping, so later property
    /// changes inside a level reach this object's listeners.
    /// </summary>
    public ArcPowerLevel Maximum
    {
      get { return _Maximum; }
      set
      {
        if (_Maximum != value)
        {
          PropagateIsDirtyFlag(_Maximum, value);
          _Maximum = value;
          SendPropertyChanged(() => Maximum);
        }
      }
    }

    public ArcPowerLevel Minimum
    {
      get { return _Minimum; }
      set
      {
        if (_Minimum != value)
        {
          PropagateIsDirtyFlag(_Minimum, value);
          _Minimum = value;
          SendPropertyChanged(() => Minimum);
        }
      }
    }

    public ArcPowerLevel PowerOnLevel
    {
      get { return _PowerOnLevel; }
      set
      {
        if (_PowerOnLevel != value)
        {
          PropagateIsDirtyFlag(_PowerOnLevel, value);
          _PowerOnLevel = value;
          SendPropertyChanged(() => PowerOnLevel);
        }
      }
    }

    public ArcPowerLevel SystemFail
    {
      get { return _SystemFail; }
      set
      {
        if (_SystemFail != value)
        {
          PropagateIsDirtyFlag(value, _SystemFail);
          _SystemFail = value;
          SendPropertyChanged(() => SystemFail);
        }
      }
    }

    /// <summary>
    /// FadeTime and FadeRate are packed into this one byte. Their setters write back through this
    /// property, so every derived view is notified whichever half changes.
    /// </summary>
    public byte FadeTimeFadeRate
    {
      get { return _FadeTimeFadeRate; }
      set
      {
        if (_FadeTimeFadeRate != value)
        {
          _FadeTimeFadeRate = value;
          SendPropertyChanged(() => FadeTimeFadeRate);
          SendPropertyChanged(() => FadeTime);
          SendPropertyChanged(() => FadeTimeText);
          SendPropertyChanged(() => FadeRate);
          SendPropertyChanged(() => FadeRateText);
        }
      }
    }

    public byte FadeTime
    {                           
      get { return (byte)BitwiseHelper.Extract(_FadeTimeFadeRate, 4, 4); }
      set { FadeTimeFadeRate = (byte)BitwiseHelper.Store(_FadeTimeFadeRate, value, 4, 4); }
    }

    public String FadeTimeText
    {
      get { return DaliQueryHelper.GetFadeTimeText((byte)BitwiseHelper.Extract(_FadeTimeFadeRate, 4, 4), false, true); }
    }

    public byte FadeRate
    {
      get { return (byte)BitwiseHelper.Extract(_FadeTimeFadeRate, 0, 4); }
      set { FadeTimeFadeRate = (byte)BitwiseHelper.Store(_FadeTimeFadeRate, value, 0, 4); }
    }

    public String FadeRateText
    {
      get { return DaliQueryHelper.GetFadeRateText((byte)BitwiseHelper.Extract(_FadeTimeFadeRate, 0, 4), false, true); }
    }

    public Int16? OriginalMaximumValue
    {
      get { return _OriginalMaximumValue; }
      set
      {
        if(_OriginalMaximumValue != value)
        {
          _OriginalMaximumValue = value;
          SendPropertyChanged(() => OriginalMaximumValue);
        }
      }
    }

    public Int16? OriginalMinimumValue
    {
      get { return _OriginalMinimumValue; }
      set
      {
        if(_OriginalMinimumValue != value)
        {
          _OriginalMinimumValue = value;
          SendPropertyChanged(() => OriginalMinimumValue);
        }
      }
    }

    public byte Group0_7
    {
      get { return _Group0_7; }
      set
      {
        if (_Group0_7 != value)
        {
          _Group0_7 = value;
          SendPropertyChanged(() => Group0_7);
          SendPropertyChanged(() => Group0_7Text);
        }
      }
    }

    public String Group0_7Text
    {
      get { return GetGroupSummary(_Group0_7); }
    }

    public byte Group8_15
    {
      get { return _Group8_15; }
      set
      {
        if (_Group8_15 != value)
        {
          _Group8_15 = value;
          SendPropertyChanged(() => Group8_15);
          SendPropertyChanged(() => Group8_15Text);
        }
      }
    }

    public String Group8_15Text
    {
      get { return GetGroupSummary(_Group8_15, 8); }
    }

    /// <summary>
    /// The bits of groupData are numbered from the last character of the bit string, starting at 1
    /// plus offset. For the bit string "00000101" the result is "01, 03", and with offset 8 it is
    /// "09, 11".
    /// </summary>
    protected String GetGroupSummary(byte groupData, byte offset = 0)
    {
      var sBuilder = new StringBuilder();
      var sGroupData = BitwiseHelper.ToBitString(groupData);
      for (int i = sGroupData.Length - 1; i >= 0; i--)
      {
        if (sGroupData.Substring(i, 1) == "1")
        {
          // Position i counts back from the end, so i = 7 in an 8-character string gives group 1 +
          // offset.
          sBuilder.AppendFormat("{0:00}", sGroupData.Length - i + offset);
          sBuilder.Append(", ");
        }
      }

      // Cuts the trailing ", " after the last group; when no bit is set the result is " - "
      // instead.
      if (sBuilder.Length > 0)
      {
        sBuilder.Remove(sBuilder.Length - 2, 2);
      }
      else
      {
        sBuilder.Append(" - ");
      }

      return sBuilder.ToString();
    }

    /// <summary>
    /// One entry for each of the 16 scenes. Because the setter compares array references, only
    /// assigning a new array raises Scenes; changing an element does not.
    /// </summary>
    private ArcPowerLevel[] _Scenes = new ArcPowerLevel[16];
    public ArcPowerLevel[] Scenes
    {
      get { return _Scenes; }
      set
      {
        if (_Scenes != value)
        {
          PropagateIsDirtyFlag(_Scenes, value);
          _Scenes = value;
          SendPropertyChanged(() => Scenes);
        }
      }
    }

		#endregion Public Properties

		#region Public Methods

		/// <summary>
		/// Decodes the bytes as ASCII and skips the first 12 characters, which hold the controller
		/// framing, before hex parsing.
		/// </summary>
		public void Prime(byte[] btMsg)
		{
			var sMsg = Encoding.ASCII.GetString(btMsg);
			Prime(sMsg.Substring(12));
		}

		/// <summary>
		/// Wire order is Version, DeviceTypeId, PhysicalMinimum, ActualLevel, Maximum, Minimum,
		/// PowerOnLevel, SystemFail, FadeTimeFadeRate, Group0_7, Group8_15, then 16 scene levels.
		/// That is 27 bytes, or 54 hex characters.
		/// </summary>
		public void Prime(String sMsg)
		{
			//parses a Dali ballast line controller reply hex string message into the `this` object.
			//
			//the message is expected to be a reply from a "ballast get curve" request
			//and should be formatted with the correctly framed reply.
			//the message should be in the format myString = "010000000001FFFF"+ ;
			//*note the preceding controller framing*
			_Msg = sMsg;
			_Pos = 0;

			// Any parse error is swallowed; properties assigned before the failing read keep their
			// new values, and the rest keep their old ones.
			try
			{
				byte btArcValue;
				var levels = new ArcPowerLevel[16];
        Version = ExtractNextValue();
        DeviceTypeId = ExtractNextValue();

				PhysicalMinimum = ExtractNextValue();
				// Must follow the PhysicalMinimum assignment, since it reads the backing field
				// that was just set.
				Valid = _PhysicalMinimum > 0;

				ActualLevel = ExtractNextValue();

				btArcValue = ExtractNextValue();
				Maximum = new ArcPowerLevel(btArcValue);

				btArcValue = ExtractNextValue();
				Minimum = new ArcPowerLevel(btArcValue);

				btArcValue = ExtractNextValue();
				PowerOnLevel = new ArcPowerLevel(btArcValue);

				btArcValue = ExtractNextValue();
				SystemFail = new ArcPowerLevel(btArcValue);

        FadeTimeFadeRate = ExtractNextValue();

        Group0_7 = ExtractNextValue();
        Group8_15 = ExtractNextValue();

				// All 16 scenes are collected in a new array and assigned once, so Scenes raises a
				// single notification and hooks the new levels.
				for (var i = 0; i < 16; i++)
				{
					btArcValue = ExtractNextValue();
					levels[i] = new ArcPowerLevel(btArcValue);
				}
				Scenes = levels;
			}
			catch (Exception)
			{
			}
		}

		/// <summary>
		/// Returns the next byte from two hex characters at _Pos and advances the cursor by 2; this
		/// is why Prime resets _Pos first.
		/// </summary>
		private byte ExtractNextValue()
		{
			// Past the end of the message it returns 0 rather than failing, so a reply with only 4
			// characters gives Version and DeviceTypeId and leaves 0 for everything after. An odd
			// leftover character still reaches byte.Parse and throws.
			if (_Pos + 1 > _Msg.Length)
			{
				return 0;
			}

			var iTemp = byte.Parse(_Msg.Substring(_Pos, 2), System.Globalization.NumberStyles.HexNumber);
			_Pos += 2;
			return iTemp;
		}

    /// <summary>
    /// Ballast data is not stored here: IsInDatabase is false, and Save and Delete return false.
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
    /// Passes each new element to the single-level overload with either a previous element or null,
    /// so every non-null new level gets the handler.
    /// </summary>
    private void PropagateIsDirtyFlag(ArcPowerLevel[] previousPowerLevels, ArcPowerLevel[] nextPowerLevels)
    {
      if (nextPowerLevels != null)
      {
        for (int i = 0; i < nextPowerLevels.Count(); i++)
        {
          PropagateIsDirtyFlag(((previousPowerLevels != null) && (previousPowerLevels.Count() < i)) ? previousPowerLevels[i] : null, nextPowerLevels[i]);
        }
      }
    }

    /// <summary>
    /// Subscribes SetDirtyFlag on both levels, skipping whichever is null.
    /// </summary>
    private void PropagateIsDirtyFlag(ArcPowerLevel previousPowerLevel, ArcPowerLevel nextPowerLevel)
    {
      if (previousPowerLevel != null)
      {
        previousPowerLevel.PropertyChanged += SetDirtyFlag;
      }
      if (nextPowerLevel != null)
      {
        nextPowerLevel.PropertyChanged += SetDirtyFlag;
      }
    }

    /// <summary>
    /// Raises the child's property name on this object, so a change inside an ArcPowerLevel looks
    /// to listeners like a change on the ballast.
    /// </summary>
    private void SetDirtyFlag(object sender, System.ComponentModel.PropertyChangedEventArgs propertyChangedEventArgs)
    {
      SendPropertyChanged(propertyChangedEventArgs.PropertyName);
    }

		#endregion

	}
}
