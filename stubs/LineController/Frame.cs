// Stand-in for the DALI line controller device: one request frame it received, as recorded for
// the tests.
using System;
using System.Globalization;
using System.Net;

namespace LineController
{
    /// <summary>
    /// A received request: the raw text from '$' to '*' and its fields
    /// ('$' ID(3) CMD(3) LEN(3) BODY "00" '*'), with the reply that was sent.
    /// </summary>
    public class Frame
    {
        public DateTime Time { get; private set; }
        /// <summary>"TCP" or "UDP".</summary>
        public string Transport { get; private set; }
        public IPEndPoint Remote { get; private set; }
        public string Text { get; private set; }
        public string Id { get; private set; }
        public string Command { get; private set; }
        public string Body { get; private set; }
        /// <summary>The reply bytes sent, null when none was sent.</summary>
        public byte[] Reply { get; internal set; }

        /// <summary>For a DALI bus frame (command 130): the loop digit, control, address and data
        /// bytes, and whether its check byte was right. Loop is -1 for every other frame.</summary>
        public int Loop { get; private set; }
        public byte Ctrl { get; private set; }
        public byte AddressByte { get; private set; }
        public byte DataByte { get; private set; }
        public bool CheckOk { get; private set; }

        public Frame(string text, string transport, IPEndPoint remote)
        {
            Time = DateTime.Now;
            Text = text;
            Transport = transport;
            Remote = remote;
            Loop = -1;
            Id = Field(1, 3);
            Command = Field(4, 3);
            // The body runs from offset 10 to the "00*" that ends every request.
            int end = text.EndsWith("00*") ? text.Length - 3 : text.Length - 1;
            Body = end > 10 ? text.Substring(10, end - 10) : string.Empty;

            byte c, a, d, x;
            if (Command == "130" && Body.Length >= 9 && char.IsDigit(Body[0])
                && Hex(1, out c) && Hex(3, out a) && Hex(5, out d) && Hex(7, out x))
            {
                Loop = Body[0] - '0';
                Ctrl = c; AddressByte = a; DataByte = d;
                CheckOk = (c ^ a ^ d) == x;
            }
        }

        private string Field(int at, int length)
        {
            return Text.Length >= at + length ? Text.Substring(at, length) : string.Empty;
        }

        private bool Hex(int at, out byte value)
        {
            return byte.TryParse(Body.Substring(at, 2), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out value);
        }

        public override string ToString() { return Transport + " " + Text; }
    }
}
