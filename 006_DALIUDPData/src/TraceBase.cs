using System;
using System.Globalization;
using System.Text;
using Dali.Data;

namespace DALIUDPData
{
    /// <summary>
    /// One trace record. The plain form, used by the kinds that state no layout of their own,
    /// reads the data as up to seven two-digit hex values, saved as Param1 to Param7 of the trace
    /// history. The command helpers read an action's type byte as the controller stores it
    /// (DaliFormatHelper.StoreInputProfileAction shifted down by eight): the action type
    /// (InputProfileActionType) in bits 0 to 3 and the flags in bits 4 to 7, bit 4 only if
    /// unoccupied, bit 5 only if off, bit 6 only if on, bit 7 enabled.
    /// </summary>
    public class TraceBase
    {
        public const int MaxParams = 7;

        const int CMD_TYPE_NONE = 0;
        const int CMD_TYPE_DALI = 1;
        const int CMD_TYPE_LEVEL = 2;
        const int CMD_TYPE_START_SEQUENCE = 3;
        const int CMD_TYPE_MOVE_STEP = 4;
        const int CMD_TYPE_EMERGENCY = 5;
        const int CMD_TYPE_ACTION_LIST = 6;
        const int CMD_TYPE_PROFILE = 7;
        const int CMD_TYPE_IO_CONTROL = 8;
        const int CMD_TYPE_GUARD_OVERRIDE = 9;
        const int CMD_TYPE_GROUP_SETTINGS = 10;
        const int CMD_TYPE_TIMER_CONTROL = 11;
        const int CMD_TYPE_ENHANCED_SWITCH = 12;
        const int CMD_TYPE_ENHANCED_SEQ = 13;
        const int CMD_TYPE_ENHANCED_PROFILE = 14;
        const int CMD_TYPE_ENHANCED_EXTENDED = 15;

        const int CMD_FLAG_IF_UNOCC = 0x10;
        const int CMD_FLAG_IF_OFF = 0x20;
        const int CMD_FLAG_IF_ON = 0x40;

        protected DateTime m_TimeStamp;
        protected int m_PanelID;
        protected int m_TransID;
        protected int m_TraceType;

        /// <summary>
        /// The values of the plain form; m_ParamCount of them came with the record, the rest are 0.
        /// </summary>
        protected int[] m_Params = new int[MaxParams];
        protected int m_ParamCount;

        #region "Methods"
        /// <summary>
        /// A non-hex pair makes int.Parse throw and the record is dropped; characters beyond the
        /// seventh pair, or an odd last one, are ignored.
        /// </summary>
        public virtual void Prime(DateTime timeStamp, int PanelID, int TransID, int TraceType, string Data)
        {
            m_TimeStamp = timeStamp;
            m_PanelID = PanelID;
            m_TransID = TransID;
            m_TraceType = TraceType;

            m_ParamCount = Math.Min(Data.Length / 2, MaxParams);
            for (int i = 0; i < m_ParamCount; i++)
            {
                m_Params[i] = int.Parse(Data.Substring(i * 2, 2), NumberStyles.HexNumber);
            }
        }

        public virtual void Save(TraceHistory db)
        {
            db.InsertTrace(m_TimeStamp, m_PanelID, m_TransID, m_TraceType,
                           m_Params[0], m_Params[1], m_Params[2], m_Params[3], m_Params[4], m_Params[5], m_Params[6],
                           string.Empty);
        }

        /// <summary>
        /// The plain text: time, panel, trace type and the values in hex.
        /// </summary>
        public override string ToString()
        {
            return FormatLine("TYPE:" + m_TraceType.ToString("00"), 0);
        }

        /// <summary>
        /// The line every record starts with, as TraceGroup writes it, then the subject and the
        /// values from the given one on.
        /// </summary>
        protected string FormatLine(string subject, int firstParam)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(m_TimeStamp.ToShortDateString()).Append(' ')
              .Append(m_TimeStamp.ToLongTimeString())
              .Append(" Panel:").Append(m_PanelID.ToString("000"))
              .Append(' ').Append(subject);

            for (int i = firstParam; i < m_ParamCount; i++)
            {
                sb.Append(' ').Append(m_Params[i].ToString("X2"));
            }

            return sb.ToString();
        }

        /// <summary>
        /// Line 0 is DALI-A, 1 DALI-B and 2 all lines, as in a group record.
        /// </summary>
        protected static string FormatLoop(int loop)
        {
            if (loop == 2)
            {
                return "All Lines";
            }

            return loop == 0 ? "DALI-A" : "DALI-B";
        }

        protected static int CommandType(int cmdType)
        {
            return cmdType & 0x0F;
        }

        /// <summary>
        /// A DALI command or an arc level.
        /// </summary>
        protected static bool IsCommandDali(int cmdType)
        {
            return CommandType(cmdType) == CMD_TYPE_DALI || CommandType(cmdType) == CMD_TYPE_LEVEL;
        }

        /// <summary>
        /// An arc level, sent as a direct DALI command.
        /// </summary>
        protected static bool IsCommandDirect(int cmdType)
        {
            return CommandType(cmdType) == CMD_TYPE_LEVEL;
        }

        /// <summary>
        /// Start sequence or move step, both values of SplitCommand's layout.
        /// </summary>
        protected static bool IsCommandAnySequence(int cmdType)
        {
            return CommandType(cmdType) == CMD_TYPE_START_SEQUENCE || CommandType(cmdType) == CMD_TYPE_MOVE_STEP;
        }

        protected static bool IsCommandEmergency(int cmdType)
        {
            return CommandType(cmdType) == CMD_TYPE_EMERGENCY;
        }

        protected static bool IsCommandActionList(int cmdType)
        {
            return CommandType(cmdType) == CMD_TYPE_ACTION_LIST;
        }

        protected static bool IsCommandProfile(int cmdType)
        {
            return CommandType(cmdType) == CMD_TYPE_PROFILE;
        }

        protected static bool IsCommandIOControl(int cmdType)
        {
            return CommandType(cmdType) == CMD_TYPE_IO_CONTROL;
        }

        protected static bool IsCommandGuardOverride(int cmdType)
        {
            return CommandType(cmdType) == CMD_TYPE_GUARD_OVERRIDE;
        }

        protected static bool IsCommandGroupSettings(int cmdType)
        {
            return CommandType(cmdType) == CMD_TYPE_GROUP_SETTINGS;
        }

        protected static bool IsCommandTimerControl(int cmdType)
        {
            return CommandType(cmdType) == CMD_TYPE_TIMER_CONTROL;
        }

        protected static bool IsCommandEnhancedSwitch(int cmdType)
        {
            return CommandType(cmdType) == CMD_TYPE_ENHANCED_SWITCH;
        }

        protected static bool IsCommandEnhancedSeq(int cmdType)
        {
            return CommandType(cmdType) == CMD_TYPE_ENHANCED_SEQ;
        }

        protected static bool IsCommandEnhancedProfile(int cmdType)
        {
            return CommandType(cmdType) == CMD_TYPE_ENHANCED_PROFILE;
        }

        protected static bool IsCommandEnhancedExtended(int cmdType)
        {
            return CommandType(cmdType) == CMD_TYPE_ENHANCED_EXTENDED;
        }

        protected static bool IsCommandNone(int cmdType)
        {
            return CommandType(cmdType) == CMD_TYPE_NONE;
        }

        protected static bool IsCommandIfOff(int cmdType)
        {
            return (cmdType & CMD_FLAG_IF_OFF) != 0;
        }

        protected static bool IsCommandIfOn(int cmdType)
        {
            return (cmdType & CMD_FLAG_IF_ON) != 0;
        }

        protected static bool IsCommandIfUnocc(int cmdType)
        {
            return (cmdType & CMD_FLAG_IF_UNOCC) != 0;
        }

        /// <summary>
        /// Splits a sequence value as ActionCollection builds it, step times 32 plus slot, into a
        /// one-based sequence number and step: 68 gives sequence 05, step 03.
        /// </summary>
        protected static void SplitCommand(int uCmd, out int uSeq, out int uLine)
        {
            uSeq = (uCmd % 32) + 1;
            uLine = (uCmd / 32) + 1;
        }
        #endregion
    }
}
