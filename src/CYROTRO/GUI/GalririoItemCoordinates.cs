/*
 * Carries layout values for one GalririoItem and has no behaviour of its own: its X and Y
 * position, block width, height and panel width, the spacing between connectors, lists of filter
 * and connector names, per-side connector distances, and a note string.
 */
using System.Collections.Generic;
using CYROTRO.Additional;
using Microsoft.Office.Interop.Visio;

namespace CYROTRO.GUI
{
    public class GalririoItemCoordinates
    {
        public GalririoItem Item { get; set; }
        public double X { get; set; }
        public double Y { get; set; }
        public double BlockWidth { get; set; }
        public double PanelWidth { get; set; }

        public double DistanceBetweenConnectors { get; set; }

        public List<string> Filters { get; set; }
        public List<string> ConnectorsIn { get; set; }
        public List<string> ConnectorsOut { get; set; }

        public List<double> ConnectorsInDistances { get; set; }

        public List<double> ConnectorsOutDistances { get; set; }

        public double BlockHeight { get; set; }
        public string FeatherNote { get; set; }
    }
}
