// Stand-in for AutoCAD: the Autodesk.AutoCAD.Geometry types that the plug-in calls, with real
// arithmetic and transforms. Not AutoCAD's code; written from the plug-in's calls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;

namespace Autodesk.AutoCAD.Geometry
{
    public struct Point2d
    {
        public double X, Y;
        public Point2d(double x, double y) { X = x; Y = y; }
        public double this[int i] { get { return i == 0 ? X : Y; } }
        public override string ToString() { return string.Format(CultureInfo.InvariantCulture, "{0},{1}", X, Y); }
    }

    public struct Vector3d
    {
        public double X, Y, Z;
        public Vector3d(double x, double y, double z) { X = x; Y = y; Z = z; }
        public static Vector3d ZAxis { get { return new Vector3d(0, 0, 1); } }
        public double Length { get { return Math.Sqrt(X * X + Y * Y + Z * Z); } }
        public Vector3d TransformBy(Matrix3d m) { Point3d p = m.Apply(X, Y, Z, 0); return new Vector3d(p.X, p.Y, p.Z); }
        public static Vector3d operator *(Vector3d v, double f) { return new Vector3d(v.X * f, v.Y * f, v.Z * f); }
        public static Vector3d operator +(Vector3d a, Vector3d b) { return new Vector3d(a.X + b.X, a.Y + b.Y, a.Z + b.Z); }
        public static Vector3d operator -(Vector3d a) { return new Vector3d(-a.X, -a.Y, -a.Z); }
    }

    public struct Point3d
    {
        public double X, Y, Z;
        public Point3d(double x, double y, double z) { X = x; Y = y; Z = z; }
        public double this[int i] { get { return i == 0 ? X : i == 1 ? Y : Z; } }
        public Vector3d GetVectorTo(Point3d p) { return new Vector3d(p.X - X, p.Y - Y, p.Z - Z); }
        public double DistanceTo(Point3d p) { return GetVectorTo(p).Length; }
        public Point2d Convert2d(Plane plane) { return new Point2d(X, Y); }
        public static Point3d Origin { get { return new Point3d(0, 0, 0); } }
        public Point3d TransformBy(Matrix3d m) { return m.Apply(X, Y, Z, 1); }
        public static Vector3d operator -(Point3d a, Point3d b) { return b.GetVectorTo(a); }
        public static Point3d operator +(Point3d p, Vector3d v) { return new Point3d(p.X + v.X, p.Y + v.Y, p.Z + v.Z); }
        public static bool operator ==(Point3d a, Point3d b) { return a.X == b.X && a.Y == b.Y && a.Z == b.Z; }
        public static bool operator !=(Point3d a, Point3d b) { return !(a == b); }
        public override bool Equals(object o) { return o is Point3d && (Point3d)o == this; }
        public override int GetHashCode() { return X.GetHashCode() ^ Y.GetHashCode() ^ Z.GetHashCode(); }
        public override string ToString() { return string.Format(CultureInfo.InvariantCulture, "{0},{1},{2}", X, Y, Z); }
    }

    /// <summary>A 4x4 affine transform, applied to column vectors.</summary>
    public struct Matrix3d
    {
        double[] m;
        Matrix3d(double[] values) { m = values; }
        double[] M { get { return m ?? new double[] { 1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1 }; } }
        public static Matrix3d Identity { get { return new Matrix3d(null); } }

        public static Matrix3d Displacement(Vector3d v)
        {
            return new Matrix3d(new double[] { 1, 0, 0, v.X, 0, 1, 0, v.Y, 0, 0, 1, v.Z, 0, 0, 0, 1 });
        }

        public static Matrix3d Scaling(double f, Point3d o)
        {
            return new Matrix3d(new double[] { f, 0, 0, o.X * (1 - f), 0, f, 0, o.Y * (1 - f), 0, 0, f, o.Z * (1 - f), 0, 0, 0, 1 });
        }

        /// <summary>Turns by angle (radians, counterclockwise seen from the axis tip) about the axis through o.</summary>
        public static Matrix3d Rotation(double angle, Vector3d axis, Point3d o)
        {
            double l = axis.Length, x = axis.X / l, y = axis.Y / l, z = axis.Z / l;
            double c = Math.Cos(angle), s = Math.Sin(angle), t = 1 - c;
            double[] r = {
                t * x * x + c, t * x * y - s * z, t * x * z + s * y,
                t * x * y + s * z, t * y * y + c, t * y * z - s * x,
                t * x * z - s * y, t * y * z + s * x, t * z * z + c };
            double[] v = new double[16];
            for (int i = 0; i < 3; i++)
            {
                for (int j = 0; j < 3; j++) v[i * 4 + j] = r[i * 3 + j];
                v[i * 4 + 3] = o[i] - (r[i * 3] * o.X + r[i * 3 + 1] * o.Y + r[i * 3 + 2] * o.Z);
            }
            v[15] = 1;
            return new Matrix3d(v);
        }

        internal Point3d Apply(double x, double y, double z, double w)
        {
            double[] a = M;
            return new Point3d(a[0] * x + a[1] * y + a[2] * z + a[3] * w, a[4] * x + a[5] * y + a[6] * z + a[7] * w, a[8] * x + a[9] * y + a[10] * z + a[11] * w);
        }

        /// <summary>The uniform scale of the transform (length of a transformed unit X vector).</summary>
        internal double ScaleFactor { get { return Apply(1, 0, 0, 0).GetVectorTo(Apply(0, 0, 0, 0)).Length; } }
        /// <summary>The turn of the X axis about Z.</summary>
        internal double RotationZ { get { Point3d p = Apply(1, 0, 0, 0); return Math.Atan2(p.Y, p.X); } }
    }

    public class Plane
    {
        public Plane(Point3d origin, Vector3d normal) { }
    }

    public struct Scale3d
    {
        public double X, Y, Z;
        public Scale3d(double x, double y, double z) { X = x; Y = y; Z = z; }
    }

    public class Point3dCollection : IEnumerable
    {
        readonly List<Point3d> items = new List<Point3d>();
        public Point3dCollection() { }
        public Point3dCollection(Point3d[] points) { items.AddRange(points); }
        public int Count { get { return items.Count; } }
        public Point3d this[int i] { get { return items[i]; } }
        public int Add(Point3d p) { items.Add(p); return items.Count - 1; }
        public void Clear() { items.Clear(); }
        public IEnumerator GetEnumerator() { return items.GetEnumerator(); }
        internal List<Point3d> ToList() { return new List<Point3d>(items); }
    }

    /// <summary>The circle through three points, with the angles of the first and last about its centre.</summary>
    public class CircularArc3d
    {
        public CircularArc3d(Point3d start, Point3d middle, Point3d end)
        {
            double ax = start.X, ay = start.Y, bx = middle.X, by = middle.Y, cx = end.X, cy = end.Y;
            double d = 2 * (ax * (by - cy) + bx * (cy - ay) + cx * (ay - by));
            double ux = ((ax * ax + ay * ay) * (by - cy) + (bx * bx + by * by) * (cy - ay) + (cx * cx + cy * cy) * (ay - by)) / d;
            double uy = ((ax * ax + ay * ay) * (cx - bx) + (bx * bx + by * by) * (ax - cx) + (cx * cx + cy * cy) * (bx - ax)) / d;
            Radius = Math.Sqrt((ax - ux) * (ax - ux) + (ay - uy) * (ay - uy));
            StartAngle = Math.Atan2(ay - uy, ax - ux);
            EndAngle = Math.Atan2(cy - uy, cx - ux);
        }
        public double Radius { get; private set; }
        public double StartAngle { get; private set; }
        public double EndAngle { get; private set; }
    }
}

namespace Autodesk.AutoCAD.DatabaseServices
{
    using Autodesk.AutoCAD.Geometry;

    public struct Extents3d
    {
        public Extents3d(Point3d min, Point3d max) { MinPoint = min; MaxPoint = max; }
        public Point3d MinPoint { get; private set; }
        public Point3d MaxPoint { get; private set; }
    }
}
