/*
 * Reads EXIF numeric values from a byte buffer in a stated byte order. When that order matches the
 * machine's, BitConverter reads straight from the buffer at the offset. Otherwise the bytes are
 * copied reversed into a small temporary array and read from index 0. Offsets are not checked
 * here. A buffer too short for the value makes BitConverter throw in the direct path, and makes
 * the indexing throw in the reversed path.
 */
namespace ExifLib
{
    using System;
    using UnityEngine;
    using System.Security.Permissions;

    #region ExifIO

    public static class ExifIO
    {
        /// <summary>
        /// Example of the reversed path. On a little-endian machine, a big-endian buffer holding
        /// 0x12 0x34 becomes {0x34, 0x12}, which reads as 0x1234, or 4660.
        /// </summary>
        public static short ReadShort(byte[] Data, int offset, bool littleEndian)
        {
            if ((littleEndian && BitConverter.IsLittleEndian) || (!littleEndian && !BitConverter.IsLittleEndian))
            {
                return BitConverter.ToInt16(Data, offset);
            }
            else
            {
                Byte[] tmp = new Byte[] { Data[offset + 1], Data[offset] };
                return BitConverter.ToInt16(tmp, 0);
            }
        }

        public static ushort ReadUShort(byte[] Data, int offset, bool littleEndian)
        {
            if ((littleEndian && BitConverter.IsLittleEndian) || (!littleEndian && !BitConverter.IsLittleEndian))
            {
                return BitConverter.ToUInt16(Data, offset);
            }
            else
            {
                Byte[] tmp = new Byte[] { Data[offset + 1], Data[offset] };
                return BitConverter.ToUInt16(tmp, 0);
            }
        }

        public static int ReadInt(byte[] Data, int offset, bool littleEndian)
        {
            if ((littleEndian && BitConverter.IsLittleEndian) || (!littleEndian && !BitConverter.IsLittleEndian))
            {
                return BitConverter.ToInt32(Data, offset);
            }
            else
            {
                // Reversing all four bytes turns the stored order into the machine's order for a
                // 32-bit value.
                Byte[] tmp = new Byte[] { Data[offset + 3], Data[offset + 2], Data[offset + 1], Data[offset] };
                return BitConverter.ToInt32(tmp, 0);
            }
        }

        public static uint ReadUInt(byte[] Data, int offset, bool littleEndian)
        {
            if ((littleEndian && BitConverter.IsLittleEndian) || (!littleEndian && !BitConverter.IsLittleEndian))
            {
                return BitConverter.ToUInt32(Data, offset);
            }
            else
            {
                Byte[] tmp = new Byte[] { Data[offset + 3], Data[offset + 2], Data[offset + 1], Data[offset] };
                return BitConverter.ToUInt32(tmp, 0);
            }
        }

        /// <summary>
        /// Floats are swapped as raw bytes before conversion, so their bit pattern is kept exactly.
        /// </summary>
        public static float ReadSingle(byte[] Data, int offset, bool littleEndian)
        {
            if ((littleEndian && BitConverter.IsLittleEndian) || (!littleEndian && !BitConverter.IsLittleEndian))
            {
                return BitConverter.ToSingle(Data, offset);
            }
            else
            {
                Byte[] tmp = new Byte[] { Data[offset + 3], Data[offset + 2], Data[offset + 1], Data[offset] };
                return BitConverter.ToSingle(tmp, 0);
            }
        }

        public static double ReadDouble(byte[] Data, int offset, bool littleEndian)
        {
            if ((littleEndian && BitConverter.IsLittleEndian) || (!littleEndian && !BitConverter.IsLittleEndian))
            {
                return BitConverter.ToDouble(Data, offset);
            }
            else
            {
                // All eight bytes are reversed, so a big-endian double reads correctly on a
                // little-endian machine.
                Byte[] tmp = new Byte[] { Data[offset + 7], Data[offset + 6], Data[offset + 5], Data[offset + 4], Data[offset + 3], Data[offset + 2], Data[offset + 1], Data[offset] };
                return BitConverter.ToDouble(tmp, 0);
            }
        }
    }

    #endregion ExifIO

}
