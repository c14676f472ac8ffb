/*
 * Holds six independent components (x, y, z, xx, yy, zz) as a mutable value type; Duplicate
 * returns a new struct with the same six values.
 */
namespace ZenviNia.Structure
{
    public struct StructAction
    {
        public double x;
        public double y;
        public double z;
        public double xx;
        public double yy;
        public double zz;

        public StructAction(double x, double y, double z, double xx, double yy, double zz)
        {
            this.x = x;
            this.y = y;
            this.z = z;
            this.xx = xx;
            this.yy = yy;
            this.zz = zz;
        }

        /// <summary>
        /// Plain assignment of a struct already copies all six fields; this gives the same result
        /// through an explicit call.
        /// </summary>
        public StructAction Duplicate()
        {
            return new StructAction(x, y, z, xx, yy, zz);
        }
    }
}
