using Autodesk.AutoCAD.Geometry;

namespace CornerTypes
{
    /// <summary>
    /// The lower-left and upper-right corners of a box.
    /// </summary>
    class CornerPair
    {
        public Point3d Min;
        public Point3d Max;
    }
}
