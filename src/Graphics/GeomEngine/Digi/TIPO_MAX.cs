/*
 * Holds nine integers read from a binary stream as little-endian Int32 values in declared order,
 * 36 bytes, which matches SizeOf's 0x24.
 */
namespace LORVETEC.Graphics.GeomEngine.Digi
{
    using System.IO;

    internal struct TIPO_MAX
    {
        public int xmin;
        public int ymin;
        public int zmin;
        public int xmax;
        public int ymax;
        public int zmax;
        public int xlib;
        public int ylib;
        public int zlib;
        public static int SizeOf()
        {
            return 0x24;
        }
        public void Initialize()
        {
            this.xmin = this.ymin = this.zmin = this.xmax = this.ymax = this.zmax = this.xlib = this.ylib = this.zlib = 0;
        }
        public void Serialize(BinaryReader oFreader)
        {
            // Stream order is fixed: the three minimums, then the maximums, then the lib values;
            // moving one read shifts every later field.
            this.xmin = oFreader.ReadInt32();
            this.ymin = oFreader.ReadInt32();
            this.zmin = oFreader.ReadInt32();
            this.xmax = oFreader.ReadInt32();
            this.ymax = oFreader.ReadInt32();
            this.zmax = oFreader.ReadInt32();
            this.xlib = oFreader.ReadInt32();
            this.ylib = oFreader.ReadInt32();
            this.zlib = oFreader.ReadInt32();
        }
    }
}
