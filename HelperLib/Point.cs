/*
 * Holds an X/Y pair of doubles. The + and / operators work componentwise, and each returns a new
 * Point, leaving its operands unchanged.
 */
namespace HelperLib
{
    public class Point
    {
        public double X { get; set; }
        public double Y { get; set; }

        public static Point operator +(Point a, Point b)
        {
            return new Point { X = a.X + b.X, Y = a.Y + b.Y };
        }

        public static Point operator /(Point a, double divisor)
        {
            return new Point { X = a.X / divisor, Y = a.Y / divisor };
        }
    }
}
