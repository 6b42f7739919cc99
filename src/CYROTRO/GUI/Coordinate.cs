/*
 * Holds a mutable two-dimensional point with double X and Y.
 */
namespace CYROTRO.GUI
{
    public class Coordinate
    {
        public double X { get; set; }
        public double Y { get; set; }
    }
}
