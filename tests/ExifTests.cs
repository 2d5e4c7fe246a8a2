/*
 * Checks two ExifLib behaviours: an orientation value without a name prints as its number, and
 * ExifIO's readers decode the same bytes in either byte order, with the final flag selecting
 * little-endian.
 */
using System.IO;
using System.Linq;
using ExifLib;
using Xunit;

public class ExifTests
{
    [Fact]
    public void AnOrientationTheAppDoesNotNameStaysItsNumber()
    {
        // The image is built with orientation 5, and the test expects its text form to be the bare
        // number "5".
        Assert.Equal("5", ExifReader.ReadJpeg(new FileInfo(AppTests.Jpeg(8, 8, 5, false))).Orientation.ToString());
    }

    [Fact]
    public void NumbersAreReadInEitherByteOrder()
    {
        byte[] big = { 0x3F, 0xF0, 0x00, 0x00, 0x00, 0x00, 0x00, 0x01 };
        // Reversing mirrors the positions, so a field of width w at offset k in big starts at 8 -
        // k - w in little; the 2-byte field at 0 is at 6.
        byte[] little = big.Reverse().ToArray();
        Assert.Equal(0x3FF0, ExifIO.ReadShort(big, 0, false));
        Assert.Equal(0x3FF0, ExifIO.ReadShort(little, 6, true));
        Assert.Equal(0x0001, ExifIO.ReadUShort(big, 6, false));
        Assert.Equal(0x0001, ExifIO.ReadUShort(little, 0, true));
        Assert.Equal(0x3FF00000, ExifIO.ReadInt(big, 0, false));
        Assert.Equal(0x3FF00000, ExifIO.ReadInt(little, 4, true));
        Assert.Equal(1u, ExifIO.ReadUInt(big, 4, false));
        Assert.Equal(1u, ExifIO.ReadUInt(little, 0, true));
        // Bits 0x3FF00000 give exponent 0 and a mantissa fraction of 0.875, so 1.875.
        Assert.Equal(1.875f, ExifIO.ReadSingle(big, 0, false));
        Assert.Equal(1.875f, ExifIO.ReadSingle(little, 4, true));
        // 0x3FF0000000000001 is 1 plus one unit in the last place, 2^-52.
        Assert.Equal(1.0000000000000002, ExifIO.ReadDouble(big, 0, false));
        Assert.Equal(1.0000000000000002, ExifIO.ReadDouble(little, 0, true));
    }
}
