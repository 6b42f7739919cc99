using CYROTRO.Additional;
using Microsoft.Office.Interop.Visio;
using GalririoPoint = CYROTRO.Geometry.StaticGeometry.GalririoPoint;

namespace CYROTRO.Geometry
{
    /// <summary>
    /// A cable end marked by a feather: three vanes slanting away from the block (see CableMarker).
    /// </summary>
    public class Feather
    {
        public Feather(Document doc, GalririoPoint p, bool side, ConnectorInfo cin, ConnectorInfo cout, string inOut, string cableNumber)
        {
            CableMarker.Draw(p, side, cin, cout, inOut, cableNumber, "Feather",
                new double[] { 0, 1.5, 1.5, 0, 0, -1.5 }, new double[] { 3, 1.5, 4.5, 0, 3, -1.5 }, new double[] { 6, 1.5, 7.5, 0, 6, -1.5 });
        }
    }
}
