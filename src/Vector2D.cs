namespace InterpolationTest
{
    /// <summary>
    /// A 2D vector of doubles. It is a value type, so handing one on copies it: changing the
    /// server's velocity in place leaves the client's copy and sent snapshots alone.
    /// </summary>
    public struct Vector2D
    {
        public double X;
        public double Y;

        public Vector2D(double x, double y)
        {
            X = x;
            Y = y;
        }

        public static Vector2D operator +(Vector2D a, Vector2D b)
        {
            return new Vector2D(a.X + b.X, a.Y + b.Y);
        }

        public static Vector2D operator -(Vector2D a, Vector2D b)
        {
            return new Vector2D(a.X - b.X, a.Y - b.Y);
        }

        public static Vector2D operator *(Vector2D a, double f)
        {
            return new Vector2D(a.X * f, a.Y * f);
        }
    }
}
