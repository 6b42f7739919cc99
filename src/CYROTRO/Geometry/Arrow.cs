using CYROTRO.Additional;
using Microsoft.Office.Interop.Visio;
using GalririoPoint = CYROTRO.Geometry.StaticGeometry.GalririoPoint;

namespace CYROTRO.Geometry
{
    /// <summary>
    /// A cable end marked by an arrow head pointing away from the block (see CableMarker).
    /// </summary>
    public class Arrow
    {
        public Arrow(Document doc, GalririoPoint p, bool side, ConnectorInfo cin, ConnectorInfo cout, string inOut, string cableNumber)
        {
            CableMarker.Draw(p, side, cin, cout, inOut, cableNumber, "Arrow",
                new double[] { 0, 1.5, 8, 0, 0, -1.5, 0, 1.5 });
        }
    }
}
