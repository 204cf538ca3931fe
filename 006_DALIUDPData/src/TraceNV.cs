/*
 * Decodes a trace record that reports a selector change, writes it to the trace history and
 * renders it as one readable line. Prime only decodes when characters 1 to 6 of the data read
 * 000500. For any other data the selector, flags, value and source stay zero, and Save and
 * ToString still run with those zeros. ToString labels the command from the flags byte with the
 * same TraceBase predicates used for group traces, but with fewer kinds and a different order, and
 * it never shows an event.
 */
using System;
using Dali.Data;

namespace DALIUDPData
{
    class TraceNV : TraceBase
    {        
        const int m_CmdType = 0;

        const int CMD_OFF = 0;
        const int CMD_UP = 1;
        const int CMD_DOWN = 2;
        const int CMD_STEP_UP = 3;
        const int CMD_STEP_DOWN = 4;
        const int CMD_RECALL_MAX = 5;
        const int CMD_RECALL_MIN = 6;
        const int CMD_STEPDOWN_AND_OFF = 7;
        const int CMD_ON_AND_STEPUP = 8;

        const int EVENT_TIMER = 0;
        const int EVENT_INPUT = 1;
        const int EVENT_IPCMD = 3;
        const int EVENT_NV_ARC = 4;
        const int EVENT_GROUP = 5;
        const int EVENT_SEQ = 6;
        const int EVENT_NV = 7;
        const int EVENT_LIST = 8;

        /// <summary>
        /// Filled only by Prime on a selector-change record; otherwise these stay zero.
        /// </summary>
        int m_Selector = 0;
        byte m_Flags = 0;
        byte m_Value = 0;
        byte m_Source = 0;        

        #region "Properties"
        /// <summary>
        /// Exposes the decoded selector, or 0 when the data was not a selector change.
        /// </summary>
        public int Selector
        {
            get { return m_Selector; }
        }
        #endregion

        #region "Methods"
        public override void Prime(DateTime timeStamp, int PanelID, int TransID, int TraceType, string Data)
        {
            int offset = 0;

            m_TimeStamp = timeStamp;
            m_PanelID = PanelID;
            m_TransID = TransID;
            m_TraceType = TraceType;
            
            // After the match the selector begins at offset 10, so the data needs at least 22
            // characters. These are four hex digits of selector, three decimal digits of flags,
            // three decimal digits of value and two hex digits of source; for example a selector
            // field of 0102 gives 258. Flags and value are parsed as decimal, so a number above
            // 255 or non-numeric text makes byte.Parse throw, and a short string makes Substring
            // throw.
            if (Data.Substring(1, 6) == "000500")
            {
                //  Selector Change
                offset = 10;

                m_Selector = int.Parse(Data.Substring(offset, 4), System.Globalization.NumberStyles.HexNumber);
                offset += 4;
                m_Flags = byte.Parse(Data.Substring(offset, 3));
                offset += 3;
                m_Value = byte.Parse(Data.Substring(offset, 3));
                offset += 3;
                m_Source = byte.Parse(Data.Substring(offset, 2), System.Globalization.NumberStyles.HexNumber);
                
                // Echoes the decoded values to the console, with the flags as two hex digits.
                Console.WriteLine("NV=" + m_Selector.ToString("000") + " " + m_Flags.ToString("X2") + " " + m_Value.ToString("000") + " " + m_Source.ToString("000"));
            }
        }

        public override void Save(TraceHistory db)
        {
            // Uses the InsertTrace overload that takes the timestamp whole. Panel and transaction
            // are written as zero, followed by the trace type and the four decoded values, with
            // the remaining numeric slots zero and an empty text column.
            db.InsertTrace(m_TimeStamp, 0, 0, m_TraceType, m_Selector, m_Flags, m_Value, m_Source, 0, 0, 0, string.Empty);            
        }

        public override string ToString()
        {
            string retString = string.Empty;
            string sSelector;
            string sCmd;
            string sEvent = string.Empty;
            int i;
            int uLine;
            int uSeq;

            sSelector = m_Selector.ToString("0000");

            // The flags byte plays the part of the command type. Profile is tested before
            // emergency here, and an enhanced switch is labelled ADVANCED FN. Command kinds with
            // no branch here fall through to Unknown.
            if (IsCommandDali(m_Flags))
            {
                if (IsCommandDirect(m_Flags))
                {
                    sCmd = "ARC:" + m_Value.ToString("000");
                }
                else
                {
                    sCmd = FormatCmd(m_Value);
                }
            }
            else if (IsCommandAnySequence(m_Flags))
            {
                SplitCommand(m_Value, out uSeq, out uLine);
                sCmd = "SEQ:" + uSeq.ToString("00") + ":" + uLine.ToString("00");
            }
            else if (IsCommandProfile(m_Flags))
            {
                sCmd = "PROFILE:" + m_Value.ToString("00");
            }
            else if (IsCommandEmergency(m_Flags))
            {
                sCmd = "EMERGENCY:" + m_Value.ToString("00");
            }
            else if (IsCommandEnhancedSwitch(m_Flags))
            {
                EnhancedSwitch Switch = new EnhancedSwitch();
                Switch.Prime(m_Value);
                sCmd = "ADVANCED FN:" + Switch.ToString();
            }
            else if (IsCommandIOControl(m_Flags))
            {
                sCmd = "IOCONTROL:";
                // The byte is split into four ranges of 64 covering 0 to 255, each numbered from
                // 1; for example 130 gives Disable Input:03.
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
                else if( (m_Value >= 128) && (m_Value <= 191))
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
            else if (IsCommandNone(m_Flags))
            {
                sCmd = "NONE ";
            }
            else
            {
                sCmd = "Unknown ";
            }

            // Each condition suffix is checked on its own, so several can follow the label.
            if (IsCommandIfOff(m_Flags))
            {
                sCmd += ",IF_OFF";
            }

            if (IsCommandIfOn(m_Flags))
            {
                sCmd += ",IF_ON";
            }

            if (IsCommandIfUnocc(m_Flags))
            {
                sCmd += ",IF_OCC";
            }

            // The event label is never set in this class, so the line always ends with the
            // command, a space and (NV).
            retString = m_TimeStamp.ToShortDateString() + " " +
                        m_TimeStamp.ToLongTimeString() +
                        " Selector: " + sSelector + " " + 
                        sCmd + " " +
                        sEvent + "(NV)";


            return retString;
        }


        /// <summary>
        /// Same mapping as the group trace: codes 0 to 8 are named, 16 to 31 become scenes 0 to 15
        /// (31 gives GOTO_SCENE 15), and anything else gives UNKNOWN CMD.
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
