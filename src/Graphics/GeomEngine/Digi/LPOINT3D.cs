/*
 * Holds one integer 3D point, filled from a binary stream as three little-endian Int32 values in
 * x, y, z order, the 12 bytes that SizeOf reports.
 */
namespace LORVETEC.Graphics.GeomEngine.Digi
{
    using System.IO;

    internal struct LPOINT3D
    {
        public int x;
        public int y;
        public int z;
        public static int SizeOf()
        {
            return 12;
        }
        public void Initialize()
        {
            this.x = this.y = this.z = 0;
        }
        public void Serialize(BinaryReader oFreader)
        {
            this.x = oFreader.ReadInt32();
            this.y = oFreader.ReadInt32();
            this.z = oFreader.ReadInt32();
        }
    }
}
