/*
 * Checks the application layer's data types: how CHOICE maps its nested classes to indexes through
 * the CHOICE attribute, and how OctetString, VisibleString and BitString convert between text and
 * bytes.
 */
using System.Linq;
using UIShell.ALService;
using Xunit;

namespace UIShell.Tests
{
    public class DataObjectTests
    {
        [Fact]
        public void ChoiceMapsNestedTypesToTheirIndex()
        {
            TestChoice choice = new TestChoice();
            // The index comes from the CHOICE attribute on the nested class; an unmarked class or
            // an object that is not a nested type gives -1.
            Assert.Equal(2, choice.GetFieldIndex(new TestChoice.Set()));
            Assert.Equal(-1, choice.GetFieldIndex(new TestChoice.Unmarked()));
            Assert.Equal(-1, choice.GetFieldIndex("text"));

            Assert.IsType<TestChoice.Get>(choice.GetFieldType(1));
            // An index that no nested type carries gives a plain object.
            Assert.Equal(typeof(object), choice.GetFieldType(9).GetType());
        }

        [Fact]
        public void OctetStringConvertsBetweenHexAndBytes()
        {
            Assert.Equal(new byte[] { 0x01, 0xA0, 0xFF }, new OctetString("01A0FF").ByteVals);
            // An empty hex string gives null rather than an empty array.
            Assert.Null(new OctetString("").ByteVals);
            Assert.Equal("01A0FF", new OctetString(new byte[] { 0x01, 0xA0, 0xFF }).Value);
            // With true the bytes are taken as characters: 0x41 0x42 gives "AB".
            Assert.Equal("AB", new OctetString(new byte[] { 0x41, 0x42 }, true).Value);

            // The implicit conversion from string takes the text as hex, and ConvertToASCII turns
            // the value into the characters those bytes spell.
            OctetString hex = "4142";
            hex.ConvertToASCII();
            Assert.Equal("AB", (string)hex);
        }

        [Fact]
        public void VisibleStringReadsHexAsAscii()
        {
            VisibleString text = new VisibleString("4142");
            Assert.Equal("AB", text.Value);
            // Setting the empty string leaves the earlier value in place.
            text.Value = "";
            Assert.Equal("AB", text.Value);
            text.Value = "C";
            Assert.Equal(new byte[] { 0x43 }, text.ValueBytes);
        }

        [Fact]
        public void BitStringShortFormPadsAndTrims()
        {
            // Short form: the first byte is the bit count, 3, then the bits left-aligned and
            // zero-padded, so 101 becomes 10100000 = 0xA0, two bytes in all.
            Assert.Equal(new byte[] { 3, 0xA0 }, new BitString("101").BitStringBytes);
            Assert.Equal(2, new BitString("101").ValueCodeBytesLength);
            BitString roundTrip = new BitString();
            roundTrip.BitStringBytes = new BitString("101").BitStringBytes;
            Assert.Equal("101", roundTrip.BitStringValue);

            BitString decoded = new BitString();
            decoded.BitStringBytes = new byte[] { 3, 0xA0 };
            Assert.Equal("101", decoded.BitStringValue);

            // A count of 16 with only one data byte leaves the earlier value "101" in place.
            decoded.BitStringBytes = new byte[] { 16, 0xFF };
            Assert.Equal("101", decoded.BitStringValue);
        }

        [Fact]
        public void BitStringLongFormCarriesItsLengthBytes()
        {
            // 32 × 8 = 256 bits, and 256 = 0x0100 needs two length bytes, so the long form 0x82
            // 0x01 0x00 precedes 32 bytes of 0x81 (10000001): 35 bytes in all.
            string bits = string.Concat(Enumerable.Repeat("10000001", 32));
            byte[] encoded = new BitString(bits).BitStringBytes;
            Assert.Equal(new byte[] { 0x82, 0x01, 0x00 }, encoded.Take(3).ToArray());
            Assert.Equal(35, encoded.Length);
            Assert.All(encoded.Skip(3), b => Assert.Equal(0x81, b));

            BitString decoded = new BitString();
            decoded.BitStringBytes = encoded;
            Assert.Equal(bits, decoded.BitStringValue);

            // 128 bits fit one length byte but exceed 127, so the length is 0x81 0x80; two length
            // bytes plus 16 data bytes give 18.
            Assert.Equal(new byte[] { 0x81, 0x80 }, new BitString(bits.Substring(0, 128)).BitStringBytes.Take(2).ToArray());
            Assert.Equal(18, new BitString(bits.Substring(0, 128)).ValueCodeBytesLength);
        }
    }
}
