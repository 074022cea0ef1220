/*
 * Pins down the Util extension methods that the card and serial code use: the two CRC routines,
 * hex text conversions, byte comparison with and without an offset, and NumericInfo parsing of
 * typed integers. Each test checks the results on ordinary input, then the exception or null that
 * comes back on bad, empty or out-of-range input.
 */
using System;
using System.Globalization;
using System.Text;
using Util;
using Xunit;

namespace LockConfigurator.Tests
{
    /// <summary>
    /// The Util rules the card and serial jobs rest on.
    /// </summary>
    public class UtilTests
    {
        [Fact]
        public void GetCrcMbus_IsTheModbusCrc()
        {
            // The published check value of CRC-16/MODBUS for "123456789".
            Assert.Equal(0x4B37, Encoding.ASCII.GetBytes("123456789").GetCrcMbus());
            // Only the first count bytes are taken.
            Assert.Equal(Encoding.ASCII.GetBytes("1234").GetCrcMbus(), Encoding.ASCII.GetBytes("123456789").GetCrcMbus(4));
        }

        [Fact]
        public void GetCrc_DependsOnEveryByteAndCount()
        {
            var data = new byte[] { 0x01, 0x02, 0x03 };

            // With no count the whole array is taken; a count past the end is not clamped and
            // throws IndexOutOfRangeException.
            Assert.Equal(data.GetCrc(3), data.GetCrc());
            Assert.NotEqual(data.GetCrc(), new byte[] { 0x01, 0x02, 0x04 }.GetCrc());
            Assert.Throws<IndexOutOfRangeException>(() => data.GetCrc(4));
        }

        [Fact]
        public void HexConversions_RoundTripAndEdges()
        {
            // Lower-case digits are accepted on input, while output is always upper-case.
            Assert.Equal(new byte[] { 0x0A, 0xFF, 0x10 }, "0aFF10".StringToByteArray());
            Assert.Equal("0AFF10", new byte[] { 0x0A, 0xFF, 0x10 }.ByteArrayToString());
            // Null and empty text both give null rather than an empty array.
            Assert.Null(((string)null).StringToByteArray());
            Assert.Null(string.Empty.StringToByteArray());
            Assert.Null(((byte[])null).ByteArrayToString());
            // An odd digit count fails with some ArgumentException type, while a non-hex digit
            // fails with FormatException.
            Assert.ThrowsAny<ArgumentException>(() => "ABC".StringToByteArray());
            Assert.Throws<FormatException>(() => "GG".StringToByteArray());
            // IntToHex writes lower-case and pads to an even number of digits: 0xABC gives 0abc,
            // and zero gives 00.
            Assert.Equal("0abc", 0xABCUL.IntToHex());
            Assert.Equal("00", 0UL.IntToHex());
        }

        [Fact]
        public void Cmp_ComparesFromOffsetWithinBounds()
        {
            var first = new byte[] { 1, 2, 3, 4 };

            // Without an offset, the first count bytes of both arrays are compared from the start.
            Assert.True(first.Cmp(new byte[] { 1, 2 }, 2));
            Assert.True(first.Cmp(2, new byte[] { 3, 4 }, 2));
            Assert.False(first.Cmp(1, new byte[] { 3, 4 }, 2));
            // The count has to fit both arrays: 3 exceeds the two-byte second array, and offset 3
            // plus 2 runs past the four-byte first one.
            Assert.Throws<ArgumentOutOfRangeException>(() => first.Cmp(new byte[] { 1, 2 }, 3));
            Assert.Throws<ArgumentOutOfRangeException>(() => first.Cmp(3, new byte[] { 4, 5 }, 2));
            Assert.Throws<ArgumentNullException>(() => ((byte[])null).Cmp(first, 1));
            Assert.Throws<ArgumentNullException>(() => first.Cmp(null, 1));
        }

        [Fact]
        public void IsEq_TreatsEmptyOrNullAsUnequal()
        {
            Assert.True(new byte[] { 1, 2 }.IsEq(new byte[] { 1, 2 }));
            Assert.False(new byte[] { 1, 2 }.IsEq(new byte[] { 1, 3 }));
            // Two empty arrays count as unequal, and so does a null argument.
            Assert.False(new byte[0].IsEq(new byte[0]));
            Assert.False(new byte[] { 1 }.IsEq(null));
        }

        [Fact]
        public void NumericInfo_ParsesInRangeAndOverflows()
        {
            Assert.Equal(byte.MaxValue, NumericInfo<byte>.MaxValue);
            Assert.Equal(0u, NumericInfo<uint>.MinValue);
            // Parsing reaches the full range of the type, such as all eight hex digits for uint.
            Assert.Equal(0xFFFFFFFFu, NumericInfo<uint>.Parse("FFFFFFFF", NumberStyles.AllowHexSpecifier));
            Assert.Equal((ushort)65535, NumericInfo<ushort>.Parse("65535", NumberStyles.Integer));
            // Values past the range throw OverflowException, as 256 does for byte and seventeen
            // hex digits for ulong, while a 0x prefix is not allowed under Integer style and
            // throws FormatException.
            Assert.Throws<OverflowException>(() => NumericInfo<byte>.Parse("256", NumberStyles.Integer));
            Assert.Throws<OverflowException>(() => NumericInfo<ulong>.Parse("1FFFFFFFFFFFFFFFF", NumberStyles.AllowHexSpecifier));
            Assert.Throws<FormatException>(() => NumericInfo<ushort>.Parse("0x10", NumberStyles.Integer));
        }
    }
}
