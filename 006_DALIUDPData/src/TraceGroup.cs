/*
 * Decodes a group trace record from its hex data string, writes it to the trace history and
 * renders it as one readable line. Prime must run first. It sets the timestamp, panel, transaction
 * and type held by TraceBase, and reads seven two-digit hex bytes from the data, which Save and
 * ToString then only read. ToString chooses a command label by testing the command-type byte
 * against the TraceBase predicates in a fixed order, then appends condition suffixes and an event
 * label. FormatCmd names the plain DALI commands.
 */
using System;
using Dali.Data;

namespace DALIUDPData
{
    class TraceGroup : TraceBase
    {
        /// <summary>
        /// Command codes named by FormatCmd for non-direct DALI commands; codes 16 to 31 are
        /// handled there as scenes rather than by constants.
        /// </summary>
        const int CMD_OFF = 0;
        const int CMD_UP = 1;
        const int CMD_DOWN = 2;
        const int CMD_STEP_UP = 3;
        const int CMD_STEP_DOWN = 4;
        const int CMD_RECALL_MAX = 5;
        const int CMD_RECALL_MIN = 6;
        const int CMD_STEPDOWN_AND_OFF= 7;
        const int CMD_ON_AND_STEPUP=8;

        /// <summary>
        /// Event source ids matched in ToString to label what triggered the command; id 2 has no
        /// constant, so it and any other unlisted id give an empty event label.
        /// </summary>
        const int EVENT_TIMER = 0;
        const int EVENT_INPUT = 1;
        const int EVENT_IPCMD = 3;
        const int EVENT_NV_ARC = 4;
        const int EVENT_GROUP = 5;
        const int EVENT_SEQ = 6;
        const int EVENT_NV = 7;        
        const int EVENT_LIST = 8;

        /// <summary>
        /// Each field holds one byte parsed by Prime from two hex digits, so every value lies in 0
        /// to 255.
        /// </summary>
        int m_Loop;
        int m_AddrType;
        int m_Addr;
        int m_CmdType;
        int m_Value;
        int m_EventID;
        int m_EventAddr;

        #region "Methods"
        public override void Prime(DateTime timeStamp, int PanelID, int TransID, int TraceType, string Data)
        {
            int offset = 0;

            m_TimeStamp = timeStamp;
            m_PanelID = PanelID;
            m_TransID = TransID;
            m_TraceType = TraceType;

            // The data must hold at least 14 characters: seven two-hex-digit fields in the order
            // loop, address type, address, command type, value, event id, event address. A shorter
            // string makes Substring throw, and a non-hex pair makes int.Parse throw; neither is
            // caught here. Example: "00010503000107" gives loop 0, address type 1, address 5,
            // command type 3, value 0, event id 1 and event address 7.
            m_Loop = int.Parse(Data.Substring(offset, 2), System.Globalization.NumberStyles.HexNumber);
            offset += 2;

            m_AddrType = int.Parse(Data.Substring(offset, 2), System.Globalization.NumberStyles.HexNumber);
            offset += 2;

            m_Addr = int.Parse(Data.Substring(offset, 2), System.Globalization.NumberStyles.HexNumber);
            offset += 2;

            m_CmdType = int.Parse(Data.Substring(offset, 2), System.Globalization.NumberStyles.HexNumber);
            offset += 2;

            m_Value = int.Parse(Data.Substring(offset, 2), System.Globalization.NumberStyles.HexNumber);
            offset += 2;

            m_EventID = int.Parse(Data.Substring(offset, 2), System.Globalization.NumberStyles.HexNumber);
            offset += 2;

            m_EventAddr = int.Parse(Data.Substring(offset, 2), System.Globalization.NumberStyles.HexNumber);
            offset += 2;
        }

        public override void Save(TraceHistory db)
        {
            // Stores the timestamp split into its six parts, the header values and all seven
            // decoded bytes, with an empty text column.
            db.InsertTrace(m_TimeStamp.Day, m_TimeStamp.Month, m_TimeStamp.Year, 
                           m_TimeStamp.Hour, m_TimeStamp.Minute, m_TimeStamp.Second,
                           m_PanelID, m_TransID, m_TraceType, m_Loop, m_AddrType, m_Addr, m_CmdType, 
                           m_Value, m_EventID, m_EventAddr, string.Empty);
        }

        public override string ToString()
        {
            string retString = string.Empty;
            string sLine;
            string sAddr;
            string sCmd;
            string sEvent = string.Empty;
            int i;
            int uAddr = m_Addr;
            int uLine;
            int uSeq;
            int t;
            
            if (m_Loop == 1)
            {
                uAddr = uAddr + 64;
            }

            // Loop 2 means all lines and loop 0 line A; any other loop value, including
            // out-of-range ones, is shown as line B.
            if (m_Loop == 2)
            {
                sLine = "All Lines";
            }
            else if (m_Loop == 0)
            {
                sLine = "DALI-A";
            }
            else
            {
                sLine = "DALI-B";
            }

            // Address type 0 is broadcast and 1 a group, printed with three digits (address 5
            // gives GROUP:005); any other type is treated as a ballast.
            if (m_AddrType == 0)
            {
                sAddr = "BROADCAST";
            }
            else if (m_AddrType == 1)
            {
                sAddr = "GROUP:" + m_Addr.ToString("000");
            }
            else
            {
                // Ballast addresses are shown one lower than received.
                sAddr = "BALLAST:" + (m_Addr - 1).ToString("000");
            }

            // The predicates are tried in this order and the first match wins, so a command type
            // that satisfies several is labelled by the earliest. Direct DALI commands carry an
            // arc level in the value, shown with three digits; other DALI commands are named by
            // FormatCmd.
            if (IsCommandDali(m_CmdType))
            {
                if (IsCommandDirect(m_CmdType))
                {
                    sCmd = "ARC:" + m_Value.ToString("000");
                }
                else
                {
                    sCmd = FormatCmd(m_Value);
                }
            }
            else if (IsCommandAnySequence(m_CmdType))
            {
                // SplitCommand breaks the value into a sequence number and a line within it, both
                // shown with two digits.
                SplitCommand(m_Value, out uSeq, out uLine);
                sCmd = "SEQ:" + uSeq.ToString("00") + ":" + uLine.ToString("00");
            }
            else if (IsCommandEmergency(m_CmdType))
            {
                sCmd = "EMERGENCY:" + m_Value.ToString("00");
            }
            else if (IsCommandActionList(m_CmdType))
            {
                // Values below 128 start that list, values above 128 stop list value minus 128,
                // and exactly 128 stops every list; for example 130 gives STOPLIST:02.
                if (m_Value < 128)
                {
                    sCmd = "STARTLIST:" + m_Value.ToString("00");
                }
                else if (m_Value > 128)
                {
                    sCmd = "STOPLIST:" + (m_Value - 128).ToString("00");
                }
                else
                {
                    sCmd = "STOPLISTALL:";
                }
            }
            else if (IsCommandProfile(m_CmdType))
            {
                sCmd = "PROFILE:" + m_Value.ToString("00");
            }
            else if (IsCommandIOControl(m_CmdType))
            {
                sCmd = "IOCONTROL:";             
                // The value byte is split into four ranges of 64 that together cover 0 to 255,
                // each numbered from 1. For example, 70 falls in the second range and gives Enable
                // NV:07, and 200 gives Disable NV:09.
                if ((m_Value >= 0) && (m_Value <= 63))
                {
                    i = m_Value;
                    i++;
                    sCmd += "Enable Input:" + i.ToString("00");
                }
                else if ((m_Value >= 64) && (m_Value <= 127))
                {
                    i = m_Value - 64;
                    i++;
                    sCmd += "Enable NV:" + i.ToString("00");
                }
                else if ((m_Value >= 128) && (m_Value <= 191))
                {
                    i = m_Value - 128;
                    i++;
                    sCmd += "Disable Input:" + i.ToString("00");
                }
                else if (m_Value >= 192)
                {
                    i = m_Value - 192;
                    i++;
                    sCmd += "Disable NV:" + i.ToString("00");
                }
            }            
            else if (IsCommandGuardOverride(m_CmdType))
            {
                sCmd = "GUARDOVERRIDE:";
                // Zero clears the override; any other value is one above the sequence code, so it
                // is lowered before splitting.
                if (m_Value == 0)
                {
                    sCmd += "Clear";
                }
                else
                {
                    SplitCommand(m_Value - 1, out uSeq, out uLine);
                    sCmd += "SEQ:" + uSeq.ToString("00") + ":" + uLine.ToString("00");
                }
            }
            else if (IsCommandGroupSettings(m_CmdType))
            {
                sCmd = "GROUPSETTINGS:";
                t = m_Value;
                
                // Only the five listed assignment types add text; any other value leaves the label
                // as GROUPSETTINGS: alone.
                switch ((DALIConst.AssignmentType)t)
                {
                    case DALIConst.AssignmentType.SetOverride:
                        sCmd += "SET OVERRIDE";
                        break;

                    case DALIConst.AssignmentType.ClearOverride:
                        sCmd += "CLEAR OVERRIDE";
                        break;

                    case DALIConst.AssignmentType.ClearOverrideWithRecall:
                        sCmd += "CLEAR OVERRIDE WITH RECALL";
                        break;

                    case DALIConst.AssignmentType.SetOccupied:
                        sCmd += "SET OCCUPIED";
                        break;

                    case DALIConst.AssignmentType.ClearOccupied:
                        sCmd += "CLEAR OCCUPIED";
                        break;
                }                
            }
            else if (IsCommandTimerControl(m_CmdType))
            {
                // Each enhanced kind primes a decoder with the value byte and appends that
                // decoder's ToString text; the cast to byte keeps the whole value because it came
                // from two hex digits.
                ExternalTimer Timer = new ExternalTimer();
                Timer.Prime((byte)m_Value);
                sCmd = "EXTERNALTIMER:" + Timer.ToString();                        
            }
            else if (IsCommandEnhancedSwitch(m_CmdType))
            {
                EnhancedSwitch Switch = new EnhancedSwitch();
                Switch.Prime((byte)m_Value);
                sCmd = "ENHANCEDSWITCH:" + Switch.ToString();
            }
            else if (IsCommandEnhancedSeq(m_CmdType))
            {
                EnhancedSequence Seq = new EnhancedSequence();
                Seq.Prime((byte)m_Value);
                sCmd = "ENHANCEDSEQ:" + Seq.ToString();
            }
            else if (IsCommandEnhancedProfile(m_CmdType))
            {
                EnhancedProfile Profile = new EnhancedProfile();
                Profile.Prime((byte)m_Value);
                sCmd = "ENHANCEDPROFILE:" + Profile.ToString();
            }
            else if (IsCommandEnhancedExtended(m_CmdType))
            {
                EnhancedExtended Extended = new EnhancedExtended();
                Extended.Prime((byte)m_Value);
                sCmd = "ENHANCEDEXTENDED:" + Extended.ToString();                
            }
            else if(IsCommandNone(m_CmdType))
            {
                sCmd = "NONE ";
            }
            else 
            {
                sCmd = "Unknown ";
            }

            // These condition checks are independent of the branch above and of each other, so
            // several suffixes can follow one command label.
            if (IsCommandIfOff(m_CmdType))
            {
                sCmd += ",IF_OFF";
            }

            if (IsCommandIfOn(m_CmdType))
            {
                sCmd += ",IF_ON";
            }

            if (IsCommandIfUnocc(m_CmdType))
            {
                sCmd += ",IF_OCC";
            }

            // Timer addresses print with three digits, and input, NV arc, sequence and group
            // addresses with two, as received. NV and list addresses are shown one higher; for
            // example list address 0 gives LIST:01. The IP event has no address.
            switch (m_EventID)
            {
                case EVENT_TIMER:
                    sEvent = "TIM:" + m_EventAddr.ToString("000");
                break;

                case EVENT_INPUT:
                    sEvent = "IN:" + m_EventAddr.ToString("00");
                break;

                case EVENT_IPCMD:
                    sEvent = "IP";
                break;

                case EVENT_NV_ARC:
                    sEvent = "NV:" + m_EventAddr.ToString("00");
                break;

                case EVENT_NV:
                    i = m_EventAddr;
                    i++;
                    sEvent = "NV:" + i.ToString("00");
                break;
                
                case EVENT_SEQ:
                    sEvent = "SEQ:" + m_EventAddr.ToString("00");
                break;

                case EVENT_GROUP:
                    sEvent = "GROUP:" + m_EventAddr.ToString("00");
                break;
                
                case EVENT_LIST:
                    sEvent =  "LIST:" + (m_EventAddr+1).ToString("00");
                break;
            }

            // Date and time use the current culture's short date and long time formats, and the
            // panel id is padded to three digits. The parts are joined by single spaces, so an
            // empty event label leaves a trailing space.
            retString = m_TimeStamp.ToShortDateString() + " " + 
                        m_TimeStamp.ToLongTimeString() +
                        " Panel:" + m_PanelID.ToString("000") + " " +
                        sLine + " " +
                        sAddr + " " +
                        sCmd + " " + 
                        sEvent;           

            return retString;
        }


        /// <summary>
        /// Maps a DALI command code to a label. Codes 0 to 8 have fixed names, 16 to 31 are scene
        /// recalls numbered from 0 (18 gives GOTO_SCENE 02), and every other code yields UNKNOWN
        /// CMD.
        /// </summary>
        private string FormatCmd(int uCmd)
        {
            string sCmd = string.Empty;

         
            switch (uCmd)
            {
                case CMD_OFF:
                    sCmd = "OFF ";
                break;

                case CMD_UP:
                    sCmd = "UP ";
                break;

                case CMD_DOWN:
                    sCmd = "DOWN ";
                break;

                case CMD_STEP_UP:               
                    sCmd = "STEP_UP ";
                break;

                case CMD_STEP_DOWN:
                    sCmd = "STEP_DOWN ";
                break;

                case CMD_RECALL_MAX:
                    sCmd = "RECALL_MAX ";
                break;

                case CMD_RECALL_MIN:
                    sCmd = "RECALL_MIN ";
                break;

                case CMD_STEPDOWN_AND_OFF:
                    sCmd = "STEP_DOWN_AND_OFF ";
                break;

                case CMD_ON_AND_STEPUP:
                    sCmd = "ON_AND_STEP_UP";
                break;

                default:
                    if ((uCmd >= 16) && (uCmd <= 31))
                    {
                        uCmd = uCmd - 16;
                        sCmd = "GOTO_SCENE " + uCmd.ToString("00");
                    }
                    else
                    {
                        sCmd = "UNKNOWN CMD ";
                    }
                break;
            }

            return sCmd;
        }
        #endregion
    }
}
