// Stand-in for the maker's application library (Lorsalix.App.DALI.Common.ExtendedQuery): the
// results of the extended (device type specific) DALI queries, their command names, and the codes
// DaliSend takes and gives for them.
namespace Lorsalix.App.DALI.Common.ExtendedQuery
{
    using System.Collections.Generic;

    /// <summary>One value an extended query read from a device.</summary>
    public interface IExtendedQueryResult
    {
        byte DeviceType { get; }

        byte Query { get; }

        /// <summary>Whether a new value can be stored for it.</summary>
        bool IsEditable { get; }

        /// <summary>Whether it can be cleared (set to 0).</summary>
        bool IsClearable { get; }
    }

    /// <summary>A query's reply byte, or one bit of it (QueryParam the bit, 0 to 7).</summary>
    public class ExtendedQueryResult : IExtendedQueryResult
    {
        public ExtendedQueryResult()
        {
            QueryParam = 0xFF;
        }

        public byte DeviceType { get; set; }

        public byte Query { get; set; }

        public byte QueryParam { get; set; }

        public byte Result { get; set; }

        public bool IsEditable
        {
            get { return false; }
        }

        public bool IsClearable
        {
            get { return false; }
        }
    }

    /// <summary>
    /// A value of the emergency timing query, read with the DTR set to Dtr (DALI part 202: 0-1 next
    /// function test, 2-3 next duration test, 4 function test interval, 5 duration test interval,
    /// 6 test execution timeout, 7 prolong time). Values 4 to 7 have store commands; the two
    /// intervals are cleared by storing 0.
    /// </summary>
    public class ExtendedEmergencyTimingQueryResult : IExtendedQueryResult
    {
        public byte DeviceType { get; set; }

        public byte Query { get; set; }

        public byte Dtr { get; set; }

        public byte HighValue { get; set; }

        public byte LowValue { get; set; }

        public bool IsEditable
        {
            get { return Dtr >= 4 && Dtr <= 7; }
        }

        public bool IsClearable
        {
            get { return Dtr == 4 || Dtr == 5; }
        }
    }

    /// <summary>
    /// The extended commands and queries of emergency lighting gear (device type 1, DALI part 202)
    /// the settings screen offers. Part 202 names no command for five of them:
    /// ConformEmergencyMode takes RE-LIGHT/RESET INHIBIT and ConformEmergencyLightingFunction
    /// START IDENTIFICATION, the nearest in meaning; QueryStoreTimingReferencePoint,
    /// PerformDurationTestTimed and SetLampFailureLine take the commands left over, in order.
    /// The screen shows each by the part 202 name of its value (GetCommandText).
    /// </summary>
    public enum EmergencyExtendedQueryCommand : byte
    {
        ReturnRest = 0xE0,
        QueryStoreTimingReferencePoint = 0xE1,
        ConformEmergencyMode = 0xE2,
        PerformFunctionTest = 0xE3,
        PerformDurationTest = 0xE4,
        PerformDurationTestTimed = 0xE5,
        ResetFunctionTestDoneBit = 0xE6,
        ResetDurationTestDoneBit = 0xE7,
        SetLampFailureLine = 0xE8,
        ConformEmergencyLightingFunction = 0xF0,
        QueryBatteryDurationTestTimingAndDurationResult = 0xF2,
        QueryPinNumberStatus = 0xFA,
        QueryHardwareStatus = 0xFB,
        QueryLampFailureStatus = 0xFC,
        QueryPhysicalSelectionStatus = 0xFD
    }

    /// <summary>The address type DaliSend is given: a special command (3) or a device's short address (2).</summary>
    public enum TransferMode
    {
        PollMessageToFromDimmerModule = 2,
        SendMessageToFromController = 3
    }

    /// <summary>What DaliSend gives when a query got no answer.</summary>
    public enum DALITransferResults
    {
        D2i_DeviceCannotSendNoData = 0,
        D2i_CommandNotPresentCheckIt = 2
    }

    /// <summary>
    /// The extended (application extended, device type specific) commands of DALI devices. Only
    /// the emergency lighting gear (device type 1, DALI part 202) is supported.
    /// </summary>
    public static class ExtendedQueryHelper
    {
        public const byte EmergencyDeviceType = 1;

        public static bool IsExtendedQuerySupported(byte deviceType)
        {
            return deviceType == EmergencyDeviceType;
        }

        /// <summary>
        /// The name of the device type's command. For the queries that read bits (0xFA to 0xFD)
        /// or are read through the DTR (0xF2), param 0 to 7 names that bit or DTR value, any other
        /// param the query.
        /// </summary>
        public static string GetCommandText(byte deviceType, byte command, byte param = 0xFF)
        {
            if (deviceType != EmergencyDeviceType)
            {
                return string.Format("Command {0}", command);
            }
            string[] names;
            if (param < 8 && BitNames.TryGetValue(command, out names))
            {
                return names[param];
            }
            string name;
            return EmergencyCommands.TryGetValue(command, out name) ? name : "Reserved";
        }

        private static readonly Dictionary<byte, string> EmergencyCommands = new Dictionary<byte, string>
        {
            { 0xE0, "Rest" }, { 0xE1, "Inhibit" }, { 0xE2, "Re-light/Reset Inhibit" }, { 0xE3, "Start Function Test" },
            { 0xE4, "Start Duration Test" }, { 0xE5, "Stop Test" }, { 0xE6, "Reset Function Test Done Flag" },
            { 0xE7, "Reset Duration Test Done Flag" }, { 0xE8, "Reset Lamp Time" }, { 0xE9, "Store DTR as Emergency Level" },
            { 0xEA, "Store Test Delay Time high-byte" }, { 0xEB, "Store Test Delay Time low-byte" },
            { 0xEC, "Store Function Test Interval" }, { 0xED, "Store Duration Test Interval" },
            { 0xEE, "Store Test Execution Timeout" }, { 0xEF, "Store Prolong Time" }, { 0xF0, "Identify" },
            { 0xF1, "Battery Charge" }, { 0xF2, "Timing" }, { 0xF3, "Duration Test Result" }, { 0xF4, "Lamp Emergency Time" },
            { 0xF5, "Lamp Total Operation Time" }, { 0xF6, "Emergency Level" }, { 0xF7, "Emergency Minimum Level" },
            { 0xF8, "Emergency Maximum Level" }, { 0xF9, "Rated Duration" }, { 0xFA, "Emergency Mode" }, { 0xFB, "Features" },
            { 0xFC, "Failure Status" }, { 0xFD, "Emergency Status" }, { 0xFE, "Store DTR selected function" },
            { 0xFF, "Extended Version Number" }
        };

        private static readonly Dictionary<byte, string[]> BitNames = new Dictionary<byte, string[]>
        {
            { 0xF2, new[] { "Next Function Test", "Next Function Test", "Next Duration Test", "Next Duration Test",
                "Function Test Interval", "Duration Test Interval", "Test Execution Timeout", "Prolong Time" } },
            { 0xFA, new[] { "Rest mode", "Normal (Standby) mode", "Emergency mode", "Extended Emergency Mode",
                "Function Test in progress", "Duration Test in progress", "Hard-wired Inhibit active", "Hard-wired Switch is on" } },
            { 0xFB, new[] { "Integral emergency control gear", "Maintained control gear", "Switched maintained control gear",
                "Auto-test capability", "Adjustable emergency level", "Hardwired inhibit supported", "Physical selection supported",
                "Re-light in rest mode supported" } },
            { 0xFC, new[] { "Circuit failure", "Battery duration failure", "Battery failure", "Emergency Lamp failure",
                "Function Test max delay exceeded", "Duration Test max delay exceeded", "Function Test failed", "Duration Test failed" } },
            { 0xFD, new[] { "Inhibit mode", "Function Test done", "Duration Test done", "Battery fully charged",
                "Function Test request pending", "Duration Test request pending", "Identification active", "Physically selected" } }
        };
    }
}
