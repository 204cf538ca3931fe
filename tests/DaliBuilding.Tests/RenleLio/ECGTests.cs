/*
 * Round-trips ECG objects through XmlSerializer and checks what comes back: a known GTIN, the
 * DC0402 switch count and the address survive, and an ECG built with false comes back with gtin
 * still null.
 */
namespace DaliBuilding.Tests.RenleLio
{
    using System.IO;
    using System.Xml.Serialization;
    using global::RenleLio;
    using Xunit;

    public class ECGTests
    {
        /// <summary>
        /// Serializes to a string and reads it back with the same serializer, so a value survives
        /// only if the serializer both writes and reads it.
        /// </summary>
        private static ECG RoundTrip(ECG ecg)
        {
            var serializer = new XmlSerializer(typeof(ECG));
            var writer = new StringWriter();
            serializer.Serialize(writer, ecg);
            return (ECG)serializer.Deserialize(new StringReader(writer.ToString()));
        }

        [Fact]
        public void GtinIsWrittenOnlyWhenKnown()
        {
            var known = new ECG(12, true) { GTIN = 123456, SwitchCount = ECG.DC0402_SWITCH_COUNT };
            var unknown = new ECG(13, false);

            ECG knownCopy = RoundTrip(known);
            ECG unknownCopy = RoundTrip(unknown);

            Assert.Equal(123456, knownCopy.GTIN);
            Assert.True(knownCopy.IsDC0402());
            Assert.Equal((byte)12, knownCopy.Address);
            Assert.Null(unknownCopy.gtin);
            Assert.False(unknownCopy.IsDC0402());
        }
    }
}
