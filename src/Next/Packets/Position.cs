/*
 * Two-dimensional position with double x and y coordinates.
 */
namespace Next.Packets
{
    public class Position
    {
        public double x;
        public double y;
    }
}
