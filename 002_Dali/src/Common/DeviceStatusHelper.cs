/*
 * Turns raw DALI status bytes into readable text. ParseStatus decodes a control-gear status byte
 * into a comma-separated list of flags and reports through an out parameter whether the reading
 * should be treated as compromised or invalid. ParseFailureStatus goes through the eight bits of a
 * failure-status byte and names each set bit by calling GetCommandText. GetCommandText dispatches
 * on the device type to a per-type table that maps a command byte, and for some commands a bit
 * index, to a label. Every member is static and no state is shared, so calls need no particular
 * order.
 */
namespace Dali.Common {
    using Lorsalix.App.Common;
    using System;
    using System.Text;

    /// <summary>
    /// Only ParseStatus and ParseFailureStatus are public; the label tables are protected static,
    /// so only this class and classes derived from it can call them directly.
    /// </summary>
    public class DeviceStatusHelper {
        /// <summary>
        /// The result depends first on the device type: below 0x80 the status byte is decoded bit
        /// by bit, while from 0x80 up only one combination produces any text. The enhanced flag is
        /// read only in that second case.
        /// </summary>
        public static string ParseStatus(byte deviceType, byte daliStatus, bool enhanced, out InvalidDataState dataState) {
            // Starts at None and is raised only to Compromised (bits 0 or 1) or to Invalid (the
            // control-device case), so a caller that gets None back saw neither condition.
            dataState = InvalidDataState.None;
            StringBuilder temp = new StringBuilder();
            // The 0x80 boundary splits the device-type byte into two halves: 0x00–0x7F is decoded
            // as control gear and 0x80–0xFF falls to the else-if below.
            if (deviceType < 0x80) {
                // Control Gear
                if (daliStatus == 0x00) {
                    // A status of exactly 0x00, with bit 2 clear, is reported as OFF alone.
                    temp.Append("OFF");
                } else if (daliStatus == 0x04) {
                    // A status of exactly 0x04, with only bit 2 set, is reported as ON alone.
                    temp.Append("ON");
                } else {
                    // Bits 0 and 1 are the only bits that change dataState; a status such as 0x14
                    // (bits 2 and 4) decodes to text but leaves dataState at None.
                    if (BitwiseHelper.GetBit(daliStatus, 0) == 0x01) {
                        temp.Append(", Control Gear Error");
                        dataState = InvalidDataState.Compromised;
                    }
                    if (BitwiseHelper.GetBit(daliStatus, 1) == 0x01) {
                        temp.Append(", Lamp Failure");
                        dataState = InvalidDataState.Compromised;
                    }
                    // Bit 2 always adds either ON or OFF, so every status that reaches this branch
                    // produces at least one entry, whatever the other bits hold.
                    if (BitwiseHelper.GetBit(daliStatus, 2) == 0x01) {
                        temp.Append(", ON");
                    } else {
                        temp.Append(", OFF");
                    }
                    // Bits 3 to 7 only add text and never change dataState.
                    if (BitwiseHelper.GetBit(daliStatus, 3) == 0x01) {
                        temp.Append(", Limit Reached");
                    }
                    if (BitwiseHelper.GetBit(daliStatus, 4) == 0x01) {
                        temp.Append(", Fade Running");
                    }
                    if (BitwiseHelper.GetBit(daliStatus, 5) == 0x01) {
                        temp.Append(", Reset State");
                    }
                    if (BitwiseHelper.GetBit(daliStatus, 6) == 0x01) {
                        temp.Append(", Missing Short Address");
                    }
                    if (BitwiseHelper.GetBit(daliStatus, 7) == 0x01) {
                        temp.Append(", Power Restored");
                    }
                    // Each label was added with a leading ", ", so removing the first two
                    // characters strips the separator in front of the first entry. Example: 0x03
                    // builds ", Control Gear Error, Lamp Failure, OFF", which becomes "Control
                    // Gear Error, Lamp Failure, OFF" with dataState Compromised.
                    if (temp.Length > 0) {
                        temp = temp.Remove(0, 2);
                    }
                }
            } else if ((daliStatus == 0x00) && !enhanced &&(deviceType >= 0xB5) && (deviceType <= 0xBB)) {
                // Invalid is reported together with a message instead of decoded flags, because
                // the status byte is not read as gear status here.
                dataState = InvalidDataState.Invalid;
                temp.Append("Control Device addressed as Control Gear.");
            }
            // The result can be empty, so a caller cannot assume it holds text when dataState is
            // None.
            return temp.ToString();
        }

        /// <summary>
        /// Returns one label per set bit in status, with the labels taken from the failure-status
        /// table of the given device type, or a fixed text when no bit or every bit is set.
        /// </summary>
        public static string ParseFailureStatus(byte deviceType, byte status) {
            StringBuilder temp = new StringBuilder();

            // 0x00 and 0xFF are handled as whole values before any bits are examined, so 0xFF
            // gives "-" instead of eight labels.
            if (status == 0x00) {
                temp.Append("No failures");
            } else if (status == 0xFF) {
                temp.Append("-");
            }
            else {
                // Bits are scanned from 0 up to 7, so labels appear in bit order. Example: device
                // type 0x01 with status 0x05 (bits 0 and 2) gives "Circuit failure, Battery
                // failure".
                for (byte i = 0; i < 8; i++) {
                    if (BitwiseHelper.GetBit(status, i) == 0x01) {
                        // The separator goes before every label except the first, so unlike
                        // ParseStatus no prefix has to be trimmed afterwards.
                        bool addSeparator = (temp.Length > 0);
                        if (addSeparator) {
                            temp.Append(", ");
                        }
                        // The failure status is command 0xFC in the emergency and discharge
                        // tables and 0xF1 in the halogen, LED and switching tables. The
                        // fluorescent table names no failure bits, so it returns "Reserved", and
                        // types without a table return "Command 252".
                        bool isF1Failure = deviceType == 0x03 || deviceType == 0x06 || deviceType == 0x07;
                        // The bit index i is passed as param, which makes the table return the
                        // label for that single bit instead of the group name.
                        temp.Append(GetCommandText(deviceType, isF1Failure ? (byte)0xF1 : (byte)0xFC, i));
                    }
                }
            }

            return temp.ToString();
        }

        /// <summary>
        /// When param is left at its default of 0xFF, every sub-table that splits on param falls
        /// back to its group name, so callers asking for the name of a command get e.g. "Failure
        /// Status" rather than one bit's label.
        /// </summary>
        protected static string GetCommandText(byte deviceType, byte command, byte param =  0xFF) {
            string temp = string.Empty;
            switch (deviceType) {
                case 0x00:
                    temp = GetCommandTextForFluorescent(command);
                    break;
                case 0x01:
                    temp = GetCommandTextForEmergency(command, param);
                    break;
                case 0x02:
                    temp = GetCommandTextForDischarge(command, param);
                    break;
                case 0x03:
                    temp = GetCommandTextForHalogen(command, param);
                    break;
                case 0x06:
                    temp = GetCommandTextForLED(command, param);
                    break;
                case 0x07:
                    temp = GetCommandTextForSwitching(command, param);
                    break;
                default:
                    // The byte is formatted in decimal, so an unknown device type with command
                    // 0xFC yields "Command 252".
                    temp = string.Format("Command {0}", command);
                    break;
            }
            return temp;
        }

        /// <summary>
        /// Ignores param entirely and names only command 0xFF, so every other command, including
        /// 0xFC asked for by ParseFailureStatus, comes back as "Reserved".
        /// </summary>
        protected static string GetCommandTextForFluorescent(byte command) {
            switch (command) {
                case 0xFF:
                    return "Extended Version Number";
            }
            return "Reserved";
        }

        /// <summary>
        /// Covers every command from 0xE0 to 0xFF, so "Reserved" is returned only for commands
        /// below 0xE0.
        /// </summary>
        protected static string GetCommandTextForEmergency(byte command, byte param = 0xFF) {
            switch (command) {
                case 0xE0:
                    return "Rest";
                case 0xE1:
                    return "Inhibit";
                case 0xE2:
                    return "Re-light/Reset Inhibit";
                case 0xE3:
                    return "Start Function Test";
                case 0xE4:
                    return "Start Duration Test";
                case 0xE5:
                    return "Stop Test";
                case 0xE6:
                    return "Reset Function Test Done Flag";
                case 0xE7:
                    return "Reset Duration Test Done Flag";
                case 0xE8:
                    return "Reset Lamp Time";
                case 0xE9:
                    return "Store DTR as Emergency Level";
                case 0xEA:
                    return "Store Test Delay Time high-byte";
                case 0xEB:
                    return "Store Test Delay Time low-byte";
                case 0xEC:
                    return "Store Function Test Interval";
                case 0xED:
                    return "Store Duration Test Interval";
                case 0xEE:
                    return "Store Test Execution Timout";
                case 0xEF:
                    return "Store Prolong Time";
                case 0xF0:
                    return "Identify";
                case 0xF1:
                    return "Battery Charge";
                case 0xF2:
                    // Five commands in this table (0xF2, 0xFA, 0xFB, 0xFC, 0xFD) split further on
                    // param; params 0 to 7 pick a label and any other value falls through to the
                    // group name after the inner switch.
                    switch (param)
                    {
                        // Params 0x00 and 0x01 return the same text, as do 0x02 and 0x03.
                        case 0x00: return "Next Function Test";
                        case 0x01: return "Next Function Test";
                        case 0x02: return "Next Duration Test";
                        case 0x03: return "Next Duration Test";
                        case 0x04: return "Function Test Interval";
                        case 0x05: return "Duration Test Interval";
                        case 0x06: return "Test Execution Timeout";
                        case 0x07: return "Prolong Time";
                    }
                    // Reached for any param above 0x07, including the default 0xFF.
                    return "Timing";
                case 0xF3:
                    return "Duration Test Result";
                case 0xF4:
                    return "Lamp Emergency Time";
                case 0xF5:
                    return "Lamp Total Operation Time";
                case 0xF6:
                    return "Emergency Level";
                case 0xF7:
                    return "Emergency Minimum Level";
                case 0xF8:
                    return "Emergency Maximum Level";
                case 0xF9:
                    return "Rated Duration";
                case 0xFA:
                    switch (param)
                    {
                        case 0x00: return "Rest mode";
                        case 0x01: return "Normal (Standby) mode";
                        case 0x02: return "Emergency mode";
                        case 0x03: return "Extended Emergency Mode";
                        case 0x04: return "Function Test in progress";
                        case 0x05: return "Duration Test in progress";
                        case 0x06: return "Hard-wired Inhibit active";
                        case 0x07: return "Hard-wired Switch is on";
                    }
                    return "Emergency Mode";
                case 0xFB:
                    switch (param)
                    {
                        case 0x00: return "Integral emergency control gear";
                        case 0x01: return "Maintained control gear";
                        case 0x02: return "Switched maintained control gear";
                        case 0x03: return "Auto-test capability";
                        case 0x04: return "Adjustable emergency level";
                        case 0x05: return "Hardwired inhibit supported";
                        case 0x06: return "Physical selection supported";
                        case 0x07: return "Re-light in rest mode supported";
                    }
                    return "Features";
                case 0xFC:
                    // ParseFailureStatus uses this command for device type 0x01, passing the bit
                    // index as param.
                    switch (param)
                    {
                        case 0x00: return "Circuit failure";
                        case 0x01: return "Battery duration failure";
                        case 0x02: return "Battery failure";
                        case 0x03: return "Emergency Lamp failure";
                        case 0x04: return "Function Test max delay exceeded";
                        case 0x05: return "Duration Test max delay exceeded";
                        case 0x06: return "Function Test failed";
                        case 0x07: return "Duration Test failed";
                    }
                    return "Failure Status";
                case 0xFD:
                    switch (param)
                    {
                        case 0x00: return "Inhibit mode";
                        case 0x01: return "Function Test done";
                        case 0x02: return "Duration Test done";
                        case 0x03: return "Battery fully charged";
                        case 0x04: return "Function Test request pending";
                        case 0x05: return "Duration Test request pending";
                        case 0x06: return "Identification active";
                        case 0x07: return "Physically selected";
                    }
                    return "Emergency Status";
                case 0xFE:
                    return "Store DTR selected function";
                case 0xFF:
                    return "Extended Version Number";
            }
            return "Reserved";
        }

        /// <summary>
        /// Names only 0xE0, 0xF0 to 0xF3, 0xFA to 0xFD and 0xFF; all other commands return
        /// "Reserved".
        /// </summary>
        protected static string GetCommandTextForDischarge(byte command, byte param = 0xFF) {
            switch (command) {
                case 0xE0:
                    return "Reset Stored Failure";
                case 0xF0:
                    return "Identify";
                case 0xF1:
                    return "Query Thermal Load";
                // 0xF2 and 0xF3 return the same text, so their labels cannot be told apart.
                case 0xF2:
                    return "Query Thermal Overload Time";
                case 0xF3:
                    return "Query Thermal Overload Time";
                case 0xFA:
                    switch (param)
                    {
                        case 0x00: return "Mains voltage too low can be queired";
                        case 0x01: return "Mains voltage too high can be queried";
                        case 0x02: return "Converter thermal load/overload time";
                        case 0x03: return "Reserved";
                        case 0x04: return "Reserved";
                        case 0x05: return "Reserved";
                        case 0x06: return "Lamp voltage out of specification can be query";
                        case 0x07: return "Physical selection supported";
                    }
                    return "Features";
                case 0xFB:
                    // 0xFB and 0xFC use identical bit labels and differ only in the group name
                    // returned when param is outside 0 to 7.
                    switch (param)
                    {
                        case 0x00: return "Mains voltage too low";
                        case 0x01: return "Mains voltage too high";
                        case 0x02: return "Converter thermal overload";
                        case 0x03: return "Reserved";
                        case 0x04: return "Ignition time out";
                        case 0x05: return "Reserved";
                        case 0x06: return "Lamp voltage out of specification";
                        case 0x07: return "Lamp cycling failure";
                    }
                    return "Actual Failure Status";
                case 0xFC:
                    // ParseFailureStatus reaches this command for device type 0x02, so failure
                    // bits 0x03 and 0x05 show up as "Reserved".
                    switch (param)
                    {
                        case 0x00: return "Mains voltage too low";
                        case 0x01: return "Mains voltage too high";
                        case 0x02: return "Converter thermal overload";
                        case 0x03: return "Reserved";
                        case 0x04: return "Ignition time out";
                        case 0x05: return "Reserved";
                        case 0x06: return "Lamp voltage out of specification";
                        case 0x07: return "Lamp cycling failure";
                    }
                    return "Stored Failure Status";
                case 0xFD:
                    switch (param)
                    {
                        case 0x00: return "Run-up time ready";
                        case 0x01: return "Arc power at requested value";
                        case 0x02: return "Waiting for ignition";
                        case 0x03: return "Reserved";
                        case 0x04: return "Reserved";
                        case 0x05: return "Reserved";
                        case 0x06: return "Identification active";
                        case 0x07: return "Reserved";
                    }
                    return "Status";
                case 0xFF:
                    return "Extended Version Number";
            }
            return "Reserved";
        }

        /// <summary>
        /// Names 0xE0 to 0xE2, 0xF0 to 0xFB and 0xFF; 0xF0 and 0xF1 split on param into feature and
        /// failure bits.
        /// </summary>
        protected static string GetCommandTextForHalogen(byte command, byte param = 0xFF) {
            switch (command) {
                case 0xE0:
                    return "Reference System Power";
                case 0xE1:
                    return "Enable Current Protector";
                case 0xE2:
                    return "Disable Current Protector";
                case 0xF0:
                    switch (param)
                    {
                        case 0x00: return "Short circuit protection can be queried";
                        case 0x01: return "Open circuit protection can be queried";
                        case 0x02: return "Detection of load decrease can be queried";
                        case 0x03: return "Detection of load increase can be queried";
                        case 0x04: return "Current protector implented";
                        case 0x05: return "Thermal shutdown can be queried";
                        case 0x06: return "light level reduction due to thermal overload can be queried";
                        case 0x07: return "Physical selection supported";
                    }
                    return "Features";
                case 0xF1:
                    // ParseFailureStatus reaches this command for device type 0x03, one bit per
                    // call.
                    switch (param)
                    {
                        case 0x00: return "Short circuit";
                        case 0x01: return "Open circuit";
                        case 0x02: return "Load decrease";
                        case 0x03: return "Load increase";
                        case 0x04: return "Current protector active";
                        case 0x05: return "Thermal shutdown";
                        case 0x06: return "Thermal overload with light level reduction";
                        case 0x07: return "Reference measurement failed";
                    }
                    return "Failure Status";
                case 0xF2:
                    return "Short circuit";
                case 0xF3:
                    return "Open circuit";
                case 0xF4:
                    return "Load decrease";
                case 0xF5:
                    return "Load increase";
                case 0xF6:
                    return "Current protector active";
                case 0xF7:
                    return "Thermal shutdown";
                case 0xF8:
                    return "Thermal overload";
                case 0xF9:
                    return "Reference running";
                case 0xFA:
                    return "Reference measurement failed";
                case 0xFB:
                    return "Current protector enabled";


                // Commands 0xFC to 0xFE have no entry here and fall through to "Reserved".
                case 0xFF:
                    return "Extended Version Number";
            }
            return "Reserved";
        }

        /// <summary>
        /// Gives the same labels as the halogen table for the same commands and params, but assigns
        /// them to temp and returns once; the inner default branches stand in for the group-name
        /// fallback.
        /// </summary>
        protected static string GetCommandTextForLED(byte command, byte param = 0xFF) {
            string temp;
            switch (command) {
                case 0xE0:
                    temp = "Reference System Power";
                    break;
                case 0xE1:
                    temp = "Enable Current Protector";
                    break;
                case 0xE2:
                    temp = "Disable Current Protector";
                    break;
                case 0xF0:
                    switch (param)
                    {
                        case 0x00: temp = "Short circuit protection can be queried";
                            break;
                        case 0x01: temp = "Open circuit protection can be queried";
                            break;
                        case 0x02: temp = "Detection of load decrease can be queried";
                            break;
                        case 0x03: temp = "Detection of load increase can be queried";
                            break;
                        case 0x04:temp = "Current protector implented";
                            break;
                        case 0x05: temp = "Thermal shutdown can be queried";
                            break;
                        case 0x06: temp = "light level reduction due to thermal overload can be queried";
                            break;
                        case 0x07: temp ="Physical selection supported";
                            break;
                        // Taken for any param above 0x07, including the default 0xFF.
                        default: temp = "Features";
                            break;
                    }
                    break;
                case 0xF1:
                    // ParseFailureStatus reaches this command for device type 0x06.
                    switch (param)
                    {
                        case 0x00: temp = "Short circuit";
                            break;
                        case 0x01: temp = "Open circuit";
                            break;
                        case 0x02: temp = "Load decrease";
                            break;
                        case 0x03: temp = "Load increase";
                            break;
                        case 0x04: temp = "Current protector active";
                            break;
                        case 0x05: temp = "Thermal shutdown";
                            break;
                        case 0x06: temp = "Thermal overload with light level reduction";
                            break;
                        case 0x07: temp = "Reference measurement failed";
                            break;
                        default: temp = "Failure Status";
                            break;
                    }
                    break;
                case 0xF2:
                    temp = "Short circuit";
                    break;
                case 0xF3:
                    temp = "Open circuit";
                    break;
                case 0xF4:
                    temp = "Load decrease";
                    break;
                case 0xF5:
                    temp = "Load increase";
                    break;
                case 0xF6:
                    temp = "Current protector active";
                    break;
                case 0xF7:
                    temp = "Thermal shutdown";
                    break;
                case 0xF8:
                    temp = "Thermal overload";
                    break;
                case 0xF9:
                    temp = "Reference running";
                    break;
                case 0xFA:
                    temp = "Reference measurement failed";
                    break;
                case 0xFB:
                    temp = "Current protector enabled";
                    break;


                case 0xFF:
                    temp = "Extended Version Number";
                    break;
                // Covers 0xFC to 0xFE and everything below 0xE0 except 0xE0 to 0xE2.
                default: temp = "Reserved";
                    break;
            }
            return temp;
        }

        /// <summary>
        /// Unlike the other tables this one has no 0xFF entry, so 0xFF returns "Reserved" here;
        /// 0xF0, 0xF1 and 0xF7 split on param.
        /// </summary>
        protected static string GetCommandTextForSwitching(byte command, byte param =  0xFF) {
            string temp;
            switch (command) {
                case 0xE0:
                    temp = "Reference system power";
                    break;
                case 0xF0:
                    switch (param)
                    {
                        case 0x00:temp = "Load error can be queried";
                            break;
                        case 0x01:temp = "Unused";
                            break;
                        case 0x02:temp = "Unused";
                            break;
                        case 0x03:temp = "Adjustable thresholds";
                            break;
                        case 0x04:temp = "Adjustable hold times";
                            break;
                        case 0x05:temp = "Unused";
                            break;
                        case 0x06:temp = "Referencce system power supported";
                            break;
                        case 0x07:temp = "Physical selection supported";
                            break;
                        default: temp = "Features";
                            break;
                    }
                    break;
                case 0xF1:
                    // ParseFailureStatus reaches this command for device type 0x07, so bit labels
                    // here become failure text.
                    switch (param)
                    {
                        case 0x00:temp = "Load error detected";
                            break;
                        case 0x01:temp = "Error detection in hold-off";
                            break;
                        // Param 0x02 has no statement of its own and shares the 0x03 label.
                        case 0x02: 
                        case 0x03: temp = "Adjustable hold times";
                            break;
                        case 0x04:temp = "Unused";
                            break;
                        case 0x05:temp = "Unused";
                            break;
                        case 0x06:temp = "Unused";
                            break;
                        case 0x07:temp = "Reference measurement failed";
                            break;
                        default: temp = "Switch status";
                            break;
                    }
                    break;
                case 0xF2:
                    temp = "Up switch-on threshold";
                    break;
                case 0xF3:
                    temp = "Up switch-off threshold";
                    break;
                case 0xF4:
                    temp = "Down switch-on threshold";
                    break;
                case 0xF5:
                    temp = "Down switch-off threshold";
                    break;
                case 0xF6:
                    temp = "Error hold-off time";
                    break;
                case 0xF9:
                    temp = "Reference running";
                    break;
                case 0xFA:
                    temp = "Reference measurement failed";
                    break;
                // Case order has no effect in a C# switch, so placing 0xF7 after 0xFA changes
                // nothing.
                case 0xF7:
                    switch (param)
                    {
                        case 0x00:temp = "Output is an electric switch";
                            break;
                        case 0x01:temp = "Output is a relay (N/O)";
                            break;
                        case 0x02:temp = "Output is a relay (N/C)";
                            break;
                        case 0x03:temp = "Output has a transient suppressor";
                            break;
                        case 0x04:temp = "Inrush current limitation is integrated";
                            break;
                        case 0x05:temp = "Unused";
                            break;
                        case 0x06:temp = "Unused";
                            break;
                        case 0x07:temp = "Unused";
                            break;
                        default: temp = "Gear type";
                            break;
                    }
                    break;
                case 0xFE:
                    temp = "Settings";
                    break;
                // Also taken for 0xF8, 0xFB to 0xFD and 0xFF.
                default: temp = "Reserved";
                    break;
            }
            return temp;
        }

    }
}
