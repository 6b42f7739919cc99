using CYROTRO.Additional;
using Microsoft.Office.Interop.Visio;
using GalririoPoint = CYROTRO.Geometry.StaticGeometry.GalririoPoint;

namespace CYROTRO.Geometry
{
    /// <summary>
    /// A cable end marked by a rectangle frame holding the cable number (see CableMarker).
    /// </summary>
    public class Rectangle
    {
        public Rectangle(Document doc, GalririoPoint p, bool side, ConnectorInfo cin, ConnectorInfo cout, string inOut, string cableNumber)
        {
            CableMarker.Draw(p, side, cin, cout, inOut, cableNumber, "Rectangle",
                new double[] { 0, -1.5, 8, -1.5, 8, 1.5, 0, 1.5, 0, -1.5 });
        }
    }
}
