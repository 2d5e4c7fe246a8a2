namespace ExifLib
{
    using System;
    using System.IO;
    using System.Text;

    #region ExifReader

    /// <summary>
    /// Values of the EXIF orientation tag (0x0112) that the app tells apart; a picture without the
    /// tag reads 0, and any other value stays its number.
    /// </summary>
    public enum ExifOrientation : ushort
    {
        TopLeft = 1,
        BottomRight = 3,
        TopRight = 6,
        BottomLeft = 8
    }

    public class JpegInfo
    {
        public ExifOrientation Orientation;
    }

    /// <summary>
    /// Reads a JPEG's EXIF segment (APP1) and the orientation in its first IFD.
    /// </summary>
    public static class ExifReader
    {
        public static JpegInfo ReadJpeg(FileInfo fileInfo)
        {
            byte[] Data = File.ReadAllBytes(fileInfo.FullName);
            JpegInfo info = new JpegInfo();
            if (Data[0] != 0xFF || Data[1] != 0xD8)
            {
                throw new FormatException("Not a JPEG file: " + fileInfo.Name);
            }
            // Each marker segment before the image data is FF, its type and a big-endian length that
            // counts itself.
            int offset = 2;
            while (Data[offset] == 0xFF && Data[offset + 1] != 0xDA)
            {
                if (Data[offset + 1] == 0xE1 && Encoding.ASCII.GetString(Data, offset + 4, 4) == "Exif")
                {
                    // "Exif\0\0" is followed by the TIFF header: "II" little-endian or "MM"
                    // big-endian, 42, then the offset of IFD0 from the header's start.
                    int tiff = offset + 10;
                    bool littleEndian = Data[tiff] == 'I';
                    int ifd = tiff + ExifIO.ReadInt(Data, tiff + 4, littleEndian);
                    int count = ExifIO.ReadUShort(Data, ifd, littleEndian);
                    for (int i = 0; i < count; i++)
                    {
                        // 12-byte entries: tag, type, count, then the value, a SHORT in its first two bytes.
                        int entry = ifd + 2 + i * 12;
                        if (ExifIO.ReadUShort(Data, entry, littleEndian) == 0x0112)
                        {
                            info.Orientation = (ExifOrientation)ExifIO.ReadUShort(Data, entry + 8, littleEndian);
                        }
                    }
                    break;
                }
                offset += 2 + ExifIO.ReadUShort(Data, offset + 2, false);
            }
            return info;
        }
    }

    #endregion ExifReader

}
