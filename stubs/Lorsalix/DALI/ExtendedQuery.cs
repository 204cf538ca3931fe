// Stand-in for the maker's application library (Lorsalix.App.DALI.Common.ExtendedQuery): the
// results of the extended (device type specific) DALI queries and the codes DaliSend takes and
// gives for them.
namespace Lorsalix.App.DALI.Common.ExtendedQuery
{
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

        public virtual bool IsEditable
        {
            get { return false; }
        }

        public virtual bool IsClearable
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
}
