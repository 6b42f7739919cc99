/*
 * Lets the user pick input and output shapes in the running Visio window, then shifts the output's
 * containing shape vertically so the first picked output sits level with the first picked input.
 * Each pick reads the window's selection, records and tints the shapes, and deselects them. Align
 * and Clear both restore black lines on every tracked shape and empty all lists.
 */
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Media;
using CYROTRO.Additional;
using Microsoft.Office.Interop.Visio;
using Application = Microsoft.Office.Interop.Visio.Application;

namespace CYROTRO.GUI
{
    /// <summary>
    /// Interaction logic for SelectConnectorsAlign.xaml
    /// </summary>
    public partial class SelectConnectorsAlign
    {
        private bool _finished = false;
        private const string VisioAppID = "visio.application";
        private readonly List<Shape> listIns = new List<Shape>();
        private readonly List<Shape> listOuts = new List<Shape>();
        private GalririoItem _avi = new GalririoItem();
        /// <summary>
        /// Every shape tinted by either pick; kept across repicks, so a shape may be listed and
        /// reset more than once.
        /// </summary>
        private readonly List<Shape> _selectedShapes = new List<Shape>();
        private Application _app;
        private string _options = "";

        public SelectConnectorsAlign()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Attaches to the Visio instance registered in the COM running object table;
        /// Marshal.GetActiveObject throws if none is running.
        /// </summary>
        private Application m_getVisio()
        {
            Application rApp;
            var tempApp = Marshal.GetActiveObject(VisioAppID);
            rApp = (Application) tempApp;
            return rApp;
        }

        private void SubmitBTR_Click(object sender, RoutedEventArgs e)
        {
        }

        public bool Finished()
        {
            return _finished;
        }

        private void SubmitInsBTN_Click(object sender, RoutedEventArgs e)
        {
            // Replaces an earlier input pick, but the old shapes stay tinted until Clear or Align.
            listIns.Clear();

            var app = m_getVisio();

            var selection = app.ActiveWindow.Selection;
            // Iterates selected sub-shapes without their parent groups, so shapes picked inside a
            // group are what gets recorded.
            selection.IterationMode = (int) VisSelectMode.visSelModeSkipSuper;

            foreach (Shape shape in selection)
            {
                listIns.Add(shape);
                shape.Cells["Linecolor"].FormulaU = "RGB(0, 255, 40)";
                _selectedShapes.Add(shape);
            }

            app.ActiveWindow.DeselectAll();
            InsLabel.Background = Brushes.GreenYellow;
        }

        private void SubmitOutsBTN_Click(object sender, RoutedEventArgs e)
        {
            listOuts.Clear();
            var app = m_getVisio();

            var selection = app.ActiveWindow.Selection;
            selection.IterationMode = (int) VisSelectMode.visSelModeSkipSuper;

            foreach (Shape shape in selection)
            {
                listOuts.Add(shape);
                shape.Cells["Linecolor"].FormulaU = "RGB(255, 20, 255)";
                _selectedShapes.Add(shape);
            }

            app.ActiveWindow.DeselectAll();
            OutsLabel.Background = Brushes.GreenYellow;
        }

        private void ClearBTN_Click(object sender, RoutedEventArgs e)
        {
            listIns.Clear();
            listOuts.Clear();

            InsLabel.Background = Brushes.Yellow;
            OutsLabel.Background = Brushes.Yellow;


            foreach (var shape in _selectedShapes)
            {
                shape.Cells["Linecolor"].FormulaU = "RGB(0, 0, 0)";
            }

            _selectedShapes.Clear();
        }

        private void AlignBTN_Click(object sender, RoutedEventArgs e)
        {
            // Only the first shape of each list is used; with either list empty nothing happens.
            if (listIns.Count > 0 && listOuts.Count > 0)
            {
                var selectedIn = listIns.ElementAt(0);
                selectedIn.BoundingBox(1, out var inLeft, out var inBottom, out var inRight, out var inTop);


                var inBlock = selectedIn.ContainingShape;
                inBlock.BoundingBox(1, out var inBlockLeft, out var inBlockBottom, out var inBlockRight, out var inBlockTop);

                var selectedOut = listOuts.ElementAt(0);
                selectedOut.BoundingBox(1, out var outLeft, out var outBottom, out var outRight, out var outTop);

                var outBlock = selectedOut.ContainingShape;
                outBlock.BoundingBox(1, out var outBlockLeft, out var outBlockBottom, out var outBlockRight, out var outBlockTop);


                var app = m_getVisio();
                // Each side's height is its connector's midpoint plus its block's bottom. Example:
                // input 1..2 gives 1.5, plus block bottom 3 is 4.5; output 0.5..1.5 gives 1, plus
                // 2 is 3; distanceY is 1.5, so PinY 5 becomes 6.5.
                var distanceY =  (inBottom + inTop) / 2 + inBlockBottom - ((outBottom + outTop) / 2 + outBlockBottom);
                var pinY = outBlock.Cells["PinY"].ResultIU;
                // ResultIUForce writes in internal units even if the cell is guarded; the whole
                // output block moves.
                outBlock.Cells["PinY"].ResultIUForce = distanceY + pinY;

                // Same reset as Clear, ready for another pair.
                listIns.Clear();
                listOuts.Clear();

                InsLabel.Background = Brushes.Yellow;
                OutsLabel.Background = Brushes.Yellow;


                foreach (var shape in _selectedShapes)
                {
                    shape.Cells["Linecolor"].FormulaU = "RGB(0, 0, 0)";
                }

                _selectedShapes.Clear();
            }
        }
    }
}
