/*
 * Tests send hex trace datagrams to a TraceUDPData listener and check both the text it raises
 * through OnTraceString and the TraceHistory rows it stores. Receive subscribes before Connect so
 * no text is missed, sends one datagram through Udp, waits for the first text and disconnects in
 * every case. Rows then reads back what was stored for one panel.
 */
namespace DaliBuilding.Tests.UDPData
{
    using System;
    using System.Collections.Concurrent;
    using System.Linq;
    using Dali.Common;
    using Dali.Data;
    using DALIUDPData;
    using DaliBuilding.Tests.Support;
    using Xunit;

    /// <summary>
    /// Trace datagrams sent to the port TraceUDPData listens on (1234). Each test uses a panel of
    /// its own.
    /// </summary>
    [Collection("Database")]
    public class TraceUDPDataTests
    {
        [Fact]
        public void GroupTraceIsStoredAndPassedOnAsText()
        {
            // 14/05/26 10:11:12, panel 0x012D, transaction 0042, type 01 (group): loop 00, group
            // address 03, command type 82 (arc level, enabled), value 0x64, event 01 (input) 02.
            string text = Receive("#0E051A0A0B0C012D0042" + "01" + "00010382640102");

            // Panel 0x012D is 301 and value 0x64 is 100; loop 00 shows as DALI-A.
            Assert.Contains("Panel:301 DALI-A GROUP:003 ARC:100 IN:02", text);
            TraceHistory row = Rows(301).Single();
            Assert.Equal(new DateTime(2026, 5, 14, 10, 11, 12), row.TraceTimeStamp);
            Assert.Equal(42, row.TransactionID);
            Assert.Equal(1, row.TraceType);
            // Param1 to Param7 hold the seven bytes after the type, in order, as raw numbers, so
            // command type 0x82 stays 130.
            Assert.Equal(new int?[] { 0, 1, 3, 0x82, 100, 1, 2 },
                new[] { row.Param1, row.Param2, row.Param3, row.Param4, row.Param5, row.Param6, row.Param7 });
        }

        [Fact]
        public void BallastTraceIsStoredInThePlainForm()
        {
            // Type 06 (ballast): loop 01, address 05, then the values 04 and C8.
            string text = Receive("#0E051A0A0B0C012E0043" + "06" + "010504C8");

            Assert.Contains("Panel:302 DALI-B BALLAST:005 04 C8", text);
            TraceHistory row = Rows(302).Single();
            Assert.Equal(6, row.TraceType);
            // The ballast trace carries only four bytes, so Param5 to Param7 are expected as 0,
            // not null.
            Assert.Equal(new int?[] { 1, 5, 4, 0xC8, 0, 0, 0 },
                new[] { row.Param1, row.Param2, row.Param3, row.Param4, row.Param5, row.Param6, row.Param7 });
        }

        private static string Receive(string datagram)
        {
            var texts = new BlockingCollection<string>();
            var trace = new TraceUDPData();
            trace.OnTraceString += (sender, e) => texts.Add(e.TraceText);
            Assert.True(trace.Connect());
            try
            {
                Udp.Send(datagram, 1234);
                string text;
                // TryTake returns false once Udp.Timeout passes, so a lost datagram fails the test
                // with a message instead of hanging it.
                Assert.True(texts.TryTake(out text, Udp.Timeout), "no trace text");
                return text;
            }
            finally
            {
                // Runs even when an assertion throws, so the next test starts with this listener
                // closed.
                trace.Disconnect();
            }
        }

        private static TraceHistory[] Rows(int panelId)
        {
            using (var db = DaliHelper.GetDB())
            {
                // ToArray runs the query before the using block disposes the context.
                return db.TraceHistory.Where(t => t.PanelID == panelId).ToArray();
            }
        }
    }
}
