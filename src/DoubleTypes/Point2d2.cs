namespace DoubleTypes
{
    /// <summary>
    /// A distance/value pair of a profile.
    /// </summary>
    public struct Point2d2
    {
        public double X;
        public double Y;

        public Point2d2(double x, double y)
        {
            X = x;
            Y = y;
        }
    }
}
