/*
 * Reads a fixed-size record header from a binary stream. It also encodes integers into fixed-width
 * byte fields, and Serialize decodes the code field with them. A value whose decimal text fits the
 * field is written as digit characters padded with zero bytes. A longer value gets a 0x7E marker,
 * its four little-endian bytes with each zero replaced by a substitute byte, and then the
 * substitute itself.
 */
namespace LORVETEC.Graphics.GeomEngine.Digi
{
    using System;
    using System.IO;

    /// <summary>
    /// Record header; SizeOf of 12 matches the bytes Serialize consumes: 2 type, 6 code, 1 skipped,
    /// 1 attribute count, 2 point count.
    /// </summary>
    internal struct TIPO_DAT
    {
        public string tipo;
        public string cod;
        public short atr;
        public short npuntos;
        public static int SizeOf()
        {
            return 12;
        }
        public void Initialize()
        {
            this.tipo = this.cod = string.Empty;
            this.atr = this.npuntos = 0;
        }
        public void Serialize(BinaryReader oFreader)
        {
            this.tipo = ClassHelper.ToString(oFreader.ReadBytes(2));
            // The 6-byte code is decoded by ReadBinInt32, so either encoding gives the integer,
            // which is then kept as decimal text.
            this.cod = ReadBinInt32(oFreader, 6).ToString();
            oFreader.ReadByte();
            // The attribute row count is one byte (0..255); read as an ASCII char, 128 or more
            // would come back as '?'.
            this.atr = oFreader.ReadByte();
            // Point count is a little-endian Int16.
            this.npuntos = oFreader.ReadInt16();
        }
        public static void WriteBinInt32(BinaryWriter oFwriter, int value, int iBitFieldLength)
        {
            // int.MinValue is written as an all-zero field.
            if (value != int.MinValue)
            {
                char[] chArray = $"{value}".ToCharArray();
                // Text form: 1234 in a 6-byte field becomes the characters '1','2','3','4'
                // followed by two zero bytes.
                if (chArray.Length <= iBitFieldLength)
                {
                    oFwriter.Write(chArray);
                    for (int i = chArray.GetLength(0); i < iBitFieldLength; i++)
                    {
                        oFwriter.Write((byte) 0);
                    }
                }
                else
                {
                    // Binary form always takes 6 bytes (marker, 4 value bytes, substitute),
                    // whatever iBitFieldLength is.
                    byte[] buffer2 = BitConverter.GetBytes(value);
                    byte num2 = buffer2[0];
                    byte num3 = buffer2[1];
                    byte num4 = buffer2[2];
                    byte num5 = buffer2[3];
                    byte num6 = 0;
                    // Finds the smallest byte value absent from the four value bytes, so it can
                    // never be confused with a real byte; the loop stops by 4 at most.
                    while (((num2 == num6) || (num3 == num6)) || ((num4 == num6) || (num5 == num6)))
                    {
                        num6 = (byte) (num6 + 1);
                    }
                    oFwriter.Write((byte) 0x7e);
                    oFwriter.Write((num2 == 0) ? num6 : num2);
                    oFwriter.Write((num3 == 0) ? num6 : num3);
                    oFwriter.Write((num4 == 0) ? num6 : num4);
                    oFwriter.Write((num5 == 0) ? num6 : num5);
                    oFwriter.Write(num6);
                }
            }
            else
            {
                for (int j = 0; j < iBitFieldLength; j++)
                {
                    oFwriter.Write((byte) 0);
                }
            }
        }
        public static int ReadBinInt32(BinaryReader oFreader, int iBitFieldLength)
        {
            return ReadBinInt32(oFreader.ReadBytes(iBitFieldLength));
        }
        public static int ReadBinInt32(byte[] bytes)
        {
            // Trace: 1234567 is encoded as 7E 87 D6 12 01 01, and the substitute 01 at byte 4
            // reverts to 0, so ToInt32 from offset 1 gives 0x0012D687 = 1234567. The caller's
            // array is changed in place.
            if (bytes[0] == 0x7e)
            {
                byte num = bytes[5];
                for (int i = 1; i < 5; i++)
                {
                    if (bytes[i] == num)
                    {
                        bytes[i] = 0;
                    }
                }
                return BitConverter.ToInt32(bytes, 1);
            }
            return ClassHelper.ToInt32(ClassHelper.ToString(bytes));
        }
    }
}
