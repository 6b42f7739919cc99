using CYROTRO.Additional;
using Microsoft.Office.Interop.Visio;
using GalririoPoint = CYROTRO.Geometry.StaticGeometry.GalririoPoint;

namespace CYROTRO.Geometry
{
    /// <summary>
    /// A cable end marked by a hexagon frame holding the cable number (see CableMarker).
    /// </summary>
    public class Hexagon
    {
        public Hexagon(Document doc, GalririoPoint p, bool side, ConnectorInfo cin, ConnectorInfo cout, string inOut, string cableNumber)
        {
            CableMarker.Draw(p, side, cin, cout, inOut, cableNumber, "Hexagon",
                new double[] { 0, 0, 1.5, 1.5, 6.5, 1.5, 8, 0, 6.5, -1.5, 1.5, -1.5, 0, 0 });
        }
    }
}
