/*
 * Lets the user pick horizontal connector lines in the running Visio drawing and pair them with
 * device shapes as IN and OUT sets. It then either drops a new device built from the collected
 * connectors, or draws cable markers between matched IN and OUT lines. Each submit handler reads
 * the current Visio selection and fills four index-aligned lists per direction: connector info, an
 * orientation flag, the line shape and the device shape. The drag handler and the draw-connection
 * handler both consume those lists and reset them afterwards. _selectedShapes remembers every
 * recolored line so later resets can paint it back to black.
 */
using Microsoft.Office.Interop.Visio;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using CYROTRO.Additional;
using CYROTRO.Geometry;
using CYROTRO.Drawing;
using System.Windows.Input;
using CYROTRO.SQLite;
using Rectangle = CYROTRO.Geometry.Rectangle;
using Application = Microsoft.Office.Interop.Visio.Application;
using GalririoPoint = CYROTRO.Geometry.StaticGeometry.GalririoPoint;
using static CYROTRO.Additional.AvicadItemsViewModel;
using static CYROTRO.Additional.GalririoCablesViewModel;

namespace CYROTRO.GUI
{
    public partial class SelectConnectorsFA : System.Windows.Window
    {
        /// <summary>
        /// Data2 text of the last device shape read by either submit handler; it is handed to
        /// DrawDevice when a device is dropped.
        /// </summary>
        private String _options = "";
        private bool _finished = false;
        private const String VisioAppID = "visio.application";
        /// <summary>
        /// The number part of generated cable names; DrawConnectionBTN_Click parses it with
        /// Convert.ToInt32, so it must hold an integer string.
        /// </summary>
        private String _number = "";
        private String _suffix = "";
        private String _prefix = "";
        /// <summary>
        /// Compared against "Feathers", "Arrows", "Rectangles" and "Hexagons" to choose the marker
        /// shape drawn for each pair.
        /// </summary>
        private String _type = "";
        /// <summary>
        /// Offset added to _number for each drawn pair. It is not reset by ClearData, so numbering
        /// keeps rising across draws in this window.
        /// </summary>
        private int faCounter = 0;
        /// <summary>
        /// Index i of listIns, boolIns, shapesIns and shapesBlockIns all describe the same IN line;
        /// the OUT lists follow the same rule.
        /// </summary>
        private List<ConnectorInfo> listIns = new List<ConnectorInfo>();
        private List<ConnectorInfo> listOuts = new List<ConnectorInfo>();
        private List<Boolean> boolIns = new List<Boolean>();
        private List<Boolean> boolOuts = new List<Boolean>();
        /// <summary>
        /// The connector line shapes themselves, whose Begin/End cells give the marker anchor when
        /// drawing connections.
        /// </summary>
        private List<Shape> shapesIns = new List<Shape>();
        private List<Shape> shapesOuts = new List<Shape>();
        /// <summary>
        /// The device shape each line was paired with; its bounding box offsets the line
        /// coordinates in DrawConnectionBTN_Click.
        /// </summary>
        private List<Shape> shapesBlockIns = new List<Shape>();
        private List<Shape> shapesBlockOuts = new List<Shape>();
        /// <summary>
        /// Attributes of the most recent device read by a submit handler; an empty Sysname blocks
        /// the drag-and-drop device creation.
        /// </summary>
        private GalririoItem _avi = new GalririoItem();
        /// <summary>
        /// Every line recolored by either submit handler, kept so that clearing, dragging or
        /// drawing can reset its color to black.
        /// </summary>
        private List<Shape> _selectedShapes = new List<Shape>();
        private Point _startPoint;

        public SelectConnectorsFA(String prefix, String number, String suffix, String type)
        {
            InitializeComponent();            
            faCounter = 0;
            _prefix = prefix;
            _number = number;
            _suffix = suffix;
            _type = type;
        }

        /// <summary>
        /// Attaches to the already running Visio instance through the COM running object table.
        /// Marshal.GetActiveObject throws a COMException when no instance is registered.
        /// </summary>
        private Application m_getVisio()
        {
            Application visioApp;
            Object temp = System.Runtime.InteropServices.Marshal.GetActiveObject(VisioAppID);
            visioApp = (Application)temp;
            return visioApp;
        }

        //Submit Button
        private void SubmitBTR_Click(object sender, RoutedEventArgs e)
        {

        }

        public bool Finished()
        {
            return _finished;
        }

        //Submit INs Button
        private void SubmitInsBTN_Click(object sender, RoutedEventArgs e)
        {
            // Only the IN lists are reset, so a repeated IN submit replaces the earlier INs while
            // keeping any OUTs already captured.
            listIns.Clear();
            boolIns.Clear();
            shapesIns.Clear();
            shapesBlockIns.Clear();
            Application visioApp = m_getVisio();
            Selection visioSelection = visioApp.ActiveWindow.Selection;
            visioSelection.IterationMode = 0;
            GalririoItem ralvazoDeviceAttributes = new GalririoItem();
            List<Shape> selectedShapes = new List<Shape>();
            // Iteration order matters: a line is accepted only after a device shape has appeared
            // earlier in the selection, and lines seen before any device are skipped. The geometry
            // always uses the first device found, while the attributes come from the latest device
            // read.
            foreach (Shape shape in visioSelection)
            {
                double xPoint1, yPoint1, xPoint2, yPoint2;
                shape.BoundingBox((short)VisBoundingBoxArgs.visBBoxUprightWH, out xPoint1, out yPoint1, out xPoint2, out yPoint2);
                // A zero-height bounding box marks a horizontal connector line. Every other shape
                // is tried as a device in the else branch.
                if (yPoint1 == yPoint2)
                {
                    if (selectedShapes.Count > 0)
                    {
                        double deviceXPoint1, deviceYPoint1, deviceXPoint2, deviceYPoint2;
                        selectedShapes.ElementAt(0).BoundingBox((short)VisBoundingBoxArgs.visBBoxUprightWH, out deviceXPoint1, out deviceYPoint1, out deviceXPoint2, out deviceYPoint2);
                        shapesBlockIns.Add(selectedShapes.ElementAt(0));
                        // This trial point adds the line's lower-left corner to the device's
                        // lower-left corner; for example, a line at (2, 3) and a device at (1, 1)
                        // give (3, 4). It serves only as input to IsNormalPosition and is replaced
                        // right after.
                        GalririoPoint deviceIns = new GalririoPoint(xPoint1 + deviceXPoint1, yPoint1 + deviceYPoint1);                        
                        bool isNormal = StaticGeometry.IsNormalPosition(selectedShapes.ElementAt(0), deviceIns, visioApp);
                        boolIns.Add(isNormal);
                        // Because the line is flat, yPoint1 is its height. A normal position takes
                        // the right end (xPoint2) as the connector point, otherwise the left end
                        // (xPoint1).
                        if (isNormal)
                        {
                            deviceIns = new GalririoPoint(xPoint2, yPoint1);
                        }
                        else
                        {
                            deviceIns = new GalririoPoint(xPoint1, yPoint1);
                        }
                        String layerName = "";
                        // Reading the first layer can throw, for example when the line belongs to
                        // no layer; an empty layer name is passed on instead.
                        try
                        {
                            layerName = shape.Layer[1].Name;
                        }
                        catch (Exception)
                        {
                            layerName = "";
                        }                        
                        ConnectorInfo connectorInfo = StaticGeometry.GetConnectorInfo(ralvazoDeviceAttributes, selectedShapes.ElementAt(0), deviceIns, visioApp, layerName);
                        // The page is taken from the device shape, not from the line.
                        connectorInfo.Page = selectedShapes.ElementAt(0).ContainingPage;
                        listIns.Add(connectorInfo);
                        // Green line color marks the line as captured for the IN side until a
                        // reset paints it black.
                        shape.CellsU["Linecolor"].FormulaU = "RGB(0, 255, 40)";
                        _selectedShapes.Add(shape);
                        shapesIns.Add(shape);
                    }
                }
                else
                {
                    // A shape that GetDeviceInfo rejects is neither a line nor a device and is
                    // skipped. A rejected shape neither replaces _avi nor becomes the anchor
                    // device.
                    try
                    {
                        ralvazoDeviceAttributes = GalririoItemsMethods.GetDeviceInfo(shape);
                        _avi = ralvazoDeviceAttributes;
                        _options = shape.Data2;
                        selectedShapes.Add(shape);
                    }
                    catch (Exception)
                    {
                        continue;
                    }
                }
            }
            // Clearing the Visio selection lets the user build the next selection from scratch.
            visioApp.ActiveWindow.DeselectAll();
            // The label turns green even when no line was captured, so the color shows only that
            // the IN button was pressed.
            InsLabel.Background = System.Windows.Media.Brushes.GreenYellow;
        }

        //Submit OUTs Button
        private void SubmitOutsBTN_Click(object sender, RoutedEventArgs e)
        {
            // Same procedure as the IN handler, but it fills only the OUT lists and leaves the INs
            // untouched.
            listOuts.Clear();
            boolOuts.Clear();
            shapesOuts.Clear();
            shapesBlockOuts.Clear();
            Application visioApp = m_getVisio();
            Selection visioSelection = visioApp.ActiveWindow.Selection;
            visioSelection.IterationMode = 0;
            GalririoItem ralvazoDeviceAttributes = new GalririoItem();
            List<Shape> selectedShapes = new List<Shape>();
            foreach (Shape shape in visioSelection)
            {
                double xPoint1, yPoint1, xPoint2, yPoint2;
                shape.BoundingBox((short)VisBoundingBoxArgs.visBBoxUprightWH, out xPoint1, out yPoint1, out xPoint2, out yPoint2);
                if (yPoint1 == yPoint2)
                {
                    if (selectedShapes.Count > 0)
                    {
                        double deviceXPoint1, deviceYPoint1, deviceXPoint2, deviceYPoint2;
                        selectedShapes.ElementAt(0).BoundingBox((short)VisBoundingBoxArgs.visBBoxUprightWH, out deviceXPoint1, out deviceYPoint1, out deviceXPoint2, out deviceYPoint2);
                        shapesBlockOuts.Add(selectedShapes.ElementAt(0));
                        // Trial point for IsNormalPosition only, computed as in the IN handler by
                        // summing the line and device lower-left corners.
                        GalririoPoint deviceOuts = new GalririoPoint(xPoint1 + deviceXPoint1, yPoint1 + deviceYPoint1);
                        bool isNormal = StaticGeometry.IsNormalPosition(selectedShapes.ElementAt(0), deviceOuts, visioApp);
                        boolOuts.Add(isNormal);
                        if (isNormal)
                        {
                            deviceOuts = new GalririoPoint(xPoint2, yPoint1);
                        }
                        else
                        {
                            deviceOuts = new GalririoPoint(xPoint1, yPoint1);
                        }
                        String layerName = "";
                        try
                        {
                            layerName = shape.Layer[1].Name;
                        }
                        catch (Exception)
                        {
                            layerName = "";
                        }
                        ConnectorInfo connectorInfo = StaticGeometry.GetConnectorInfo(ralvazoDeviceAttributes, selectedShapes.ElementAt(0), deviceOuts, visioApp, layerName);
                        connectorInfo.Page = selectedShapes.ElementAt(0).ContainingPage;
                        // Magenta-like color marks the line as captured for the OUT side.
                        shape.CellsU["Linecolor"].FormulaU = "RGB(255, 20, 255)";
                        listOuts.Add(connectorInfo);
                        _selectedShapes.Add(shape);
                        shapesOuts.Add(shape);
                    }
                }
                else
                {
                    try
                    {
                        ralvazoDeviceAttributes = GalririoItemsMethods.GetDeviceInfo(shape);
                        _avi = ralvazoDeviceAttributes;
                        _options = shape.Data2;
                        selectedShapes.Add(shape);
                    }
                    catch (Exception)
                    {
                        continue;
                    }
                }
            }
            visioApp.ActiveWindow.DeselectAll();
            OutsLabel.Background = System.Windows.Media.Brushes.GreenYellow;
        }

        private void DragMeTextBlock_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Position relative to the window at press time, used as the origin for the
            // drag-distance check.
            _startPoint = e.GetPosition(null);
        }

        private void DragMeTextBlock_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            Vector diff = _startPoint - e.GetPosition(null);
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                // The drag starts only once the pointer has moved past the system minimum drag
                // distance on either axis, so plain clicks do not start one.
                if (Math.Abs(diff.X) > SystemParameters.MinimumHorizontalDragDistance ||
                Math.Abs(diff.Y) > SystemParameters.MinimumVerticalDragDistance)
                {
                    Application visioApp = m_getVisio();
                    Document document = visioApp.ActiveDocument;
                    // A drop needs a device with a Sysname and at least one IN or OUT connector.
                    // Otherwise the connector lists, labels and line colors are reset.
                    if (string.IsNullOrEmpty(_avi.Sysname) || (listIns.Count == 0 && listOuts.Count == 0))
                    {
                        MessageBox.Show(this, "No device selected or it is empty", "Information");
                        listIns.Clear();
                        listOuts.Clear();
                        InsLabel.Background = System.Windows.Media.Brushes.Yellow;
                        OutsLabel.Background = System.Windows.Media.Brushes.Yellow;
                        foreach (Shape shape in _selectedShapes)
                        {
                            shape.CellsU["Linecolor"].FormulaU = "RGB(0, 0, 0)";
                        }
                        _selectedShapes.Clear();
                    }
                    else
                    {
                        // Opens the basic stencil read-only and docked, then wraps its Rectangle
                        // master in a DataObject so Visio accepts the drop as a copy.
                        Document stencil = visioApp.Documents.OpenEx("BASIC_M.VSS", (short)(VisOpenSaveArgs.visOpenRO | VisOpenSaveArgs.visOpenDocked));
                        Master device = stencil.Masters["Rectangle"];
                        DataObject dataObject = new DataObject(device);                        
                        System.Windows.Shapes.Ellipse sourceElement = new System.Windows.Shapes.Ellipse();
                        // DoDragDrop blocks until the drop ends. A cancelled drag returns here,
                        // keeping every collected list and colored line for another attempt.
                        if (DragDrop.DoDragDrop(sourceElement, dataObject, DragDropEffects.Copy) == DragDropEffects.None) return;
                        // Fetches the device record from the SQLite table by manufacturer and
                        // model. The Sysname read from the Visio shape then replaces the record's
                        // own.
                        Device _dev = SQLiteMethods.GetDeviceInfo(_avi.Manufacturer, "Full_Table", _avi.Manufacturer, _avi.Model);
                        _dev.Sysname = _avi.Sysname;
                        // The drawn device is built from the database record, the collected IN and
                        // OUT connector lists, and the device's Data2 options.
                        DrawDevice dd = new DrawDevice(_dev, listIns, listOuts, _options);
                        foreach (Shape shape in _selectedShapes)
                        {
                            shape.CellsU["Linecolor"].FormulaU = "RGB(0, 0, 0)";
                        }
                        listIns.Clear();
                        listOuts.Clear();
                        InsLabel.Background = System.Windows.Media.Brushes.Yellow;
                        OutsLabel.Background = System.Windows.Media.Brushes.Yellow;
                        foreach (Shape shape in _selectedShapes)
                        {
                            shape.CellsU["Linecolor"].FormulaU = "RGB(0, 0, 0)";
                        }
                        _selectedShapes.Clear();
                    }
                }
            }
        }

        private void ClearBTN_Click(object sender, RoutedEventArgs e)
        {
            ClearData();
        }

        /// <summary>
        /// Empties all sixteen per-direction lists, restores the labels to yellow and the lines to
        /// black. faCounter, _avi and _options keep their values.
        /// </summary>
        private void ClearData()
        {
            listIns.Clear();
            listOuts.Clear();
            boolIns.Clear();
            boolOuts.Clear();
            shapesIns.Clear();
            shapesOuts.Clear();
            shapesBlockIns.Clear();
            shapesBlockOuts.Clear();
            InsLabel.Background = System.Windows.Media.Brushes.Yellow;
            OutsLabel.Background = System.Windows.Media.Brushes.Yellow;
            foreach (Shape shape in _selectedShapes)
            {
                shape.CellsU["Linecolor"].FormulaU = "RGB(0, 0, 0)";
            }
            _selectedShapes.Clear();
        }

        private void DrawConnectionBTN_Click(object sender, RoutedEventArgs e)
        {
            Application visioApp = m_getVisio();
            Document document = visioApp.ActiveDocument;
            // Pairs are made by position, so only min(IN count, OUT count) pairs are drawn. With 3
            // INs and 2 OUTs, the third IN is ignored and then dropped by ClearData.
            int counter = listIns.Count < listOuts.Count ? listIns.Count : listOuts.Count;
            for (int i = 0; i < counter; i++)
            {
                double x1 = 0, y1 = 0, x2 = 0, y2 = 0;
                // A normal-position line is anchored at its End cell, otherwise at its Begin cell.
                // This matches the right-end versus left-end choice made when the line was
                // captured.
                if (boolIns.ElementAt(i))
                {
                    x1 = shapesIns.ElementAt(i).CellsU["EndX"].ResultIU;
                    y1 = shapesIns.ElementAt(i).CellsU["EndY"].ResultIU;
                }
                else
                {
                    x1 = shapesIns.ElementAt(i).CellsU["BeginX"].ResultIU;
                    y1 = shapesIns.ElementAt(i).CellsU["BeginY"].ResultIU;
                }

                if (boolOuts.ElementAt(i))
                {
                    x2 = shapesOuts.ElementAt(i).CellsU["EndX"].ResultIU;
                    y2 = shapesOuts.ElementAt(i).CellsU["EndY"].ResultIU;
                }
                else
                {
                    x2 = shapesOuts.ElementAt(i).CellsU["BeginX"].ResultIU;
                    y2 = shapesOuts.ElementAt(i).CellsU["BeginY"].ResultIU;
                }

                double outBlockLeft, outBlockBottom, outBlockRight, outBlockTop;
                shapesBlockOuts.ElementAt(i).BoundingBox((short)VisBoundingBoxArgs.visBBoxUprightWH, out outBlockLeft, out outBlockBottom, out outBlockRight, out outBlockTop);
                double inBlockLeft, inBlockBottom, inBlockRight, inBlockTop;
                shapesBlockIns.ElementAt(i).BoundingBox((short)VisBoundingBoxArgs.visBBoxUprightWH, out inBlockLeft, out inBlockBottom, out inBlockRight, out inBlockTop);
                // The anchor adds the device block's lower-left corner to the line endpoint. For
                // example, a block at left 1, bottom 2 with an end at (4, 5) gives (5, 7).
                GalririoPoint outPoint = new GalririoPoint(outBlockLeft + x2, outBlockBottom + y2);
                GalririoPoint inPoint = new GalririoPoint(inBlockLeft + x1, inBlockBottom + y1);
                
                
                // Name is prefix plus (number + faCounter) padded to two digits plus suffix. For
                // example, "W", "7", counter 2 and "A" give "W09A".
                String name = _prefix + (Convert.ToInt32(_number) + faCounter).ToString("D2") + _suffix;
                Page page = visioApp.ActivePage;
                // Cable numbers already on the active page are checked. A clash shows a message
                // and returns at once, so pairs drawn earlier in this loop stay and the lists are
                // not cleared.
                ObservableCollection<GalririoCable> ralvazoCables = GalririoCablesMethods.GetGalririoCables(page);
                List<String> cableNumbers = ralvazoCables.Select(x => x.CableNumber).ToList();
                List<String> cableErrMsg = new List<String>();
                if (cableNumbers.Contains(name))
                {
                    cableErrMsg.Add(name);
                }
                if (cableErrMsg.Count > 0)
                {
                    System.Windows.MessageBox.Show(this, string.Format("{0} already exists", String.Join(", ", cableErrMsg)));
                    return;
                }
                // Each pair gets two markers, one at the IN anchor and one at the OUT anchor, both
                // carrying both connector infos and the same name. An unmatched _type draws
                // nothing but still advances faCounter.
                if (_type == "Feathers")
                {
                    // A normal-position IN line is labelled "OUT". The OUT-side flag is inverted
                    // for outSide, so the two markers face opposite ways when both lines share an
                    // orientation.
                    String inOut = boolIns.ElementAt(i) ? "OUT" : "IN";
                    String outIn = boolOuts.ElementAt(i) ? "OUT" : "IN";
                    bool inSide = boolIns.ElementAt(i);
                    bool outSide = !boolOuts.ElementAt(i);
                    Feather fea = new Feather(document, inPoint, inSide, listIns.ElementAt(i), listOuts.ElementAt(i), inOut, name);
                    Feather fea2 = new Feather(document, outPoint, outSide, listIns.ElementAt(i), listOuts.ElementAt(i), outIn, name);
                }
                if (_type == "Arrows")
                {
                    String inOut = boolIns.ElementAt(i) ? "OUT" : "IN";
                    String outIn = boolOuts.ElementAt(i) ? "OUT" : "IN";
                    bool inSide = boolIns.ElementAt(i);
                    bool outSide = !boolOuts.ElementAt(i);
                    Arrow ar1 = new Arrow(document, inPoint, inSide, listIns.ElementAt(i), listOuts.ElementAt(i), inOut, name);
                    Arrow ar2 = new Arrow(document, outPoint, outSide, listIns.ElementAt(i), listOuts.ElementAt(i), outIn, name);
                }
                if (_type == "Rectangles")
                {
                    String inOut = boolIns.ElementAt(i) ? "OUT" : "IN";
                    String outIn = boolOuts.ElementAt(i) ? "OUT" : "IN";
                    bool inSide = boolIns.ElementAt(i);
                    bool outSide = !boolOuts.ElementAt(i);
                    Rectangle rect = new Rectangle(document, inPoint, inSide, listIns.ElementAt(i), listOuts.ElementAt(i), inOut, name);
                    Rectangle rect2 = new Rectangle(document, outPoint, outSide, listIns.ElementAt(i), listOuts.ElementAt(i), outIn, name);
                }
                if (_type == "Hexagons")
                {
                    String inOut = boolIns.ElementAt(i) ? "OUT" : "IN";
                    String outIn = boolOuts.ElementAt(i) ? "OUT" : "IN";
                    bool inSide = boolIns.ElementAt(i);
                    bool outSide = !boolOuts.ElementAt(i);
                    Hexagon hex = new Hexagon(document, inPoint, inSide, listIns.ElementAt(i), listOuts.ElementAt(i), inOut, name);
                    Hexagon hex2 = new Hexagon(document, outPoint, outSide, listIns.ElementAt(i), listOuts.ElementAt(i), outIn, name);
                }
                // Colors are reset and _selectedShapes is emptied after the first pair, so later
                // iterations loop over an empty list.
                foreach (Shape shape in _selectedShapes)
                {
                    shape.CellsU["Linecolor"].FormulaU = "RGB(0, 0, 0)";
                }
                // Advancing per pair gives consecutive cable numbers within one draw and across
                // later draws.
                faCounter++;
                _selectedShapes.Clear();
            }
            // Runs only when every pair was drawn without a name clash, resetting the lists for
            // the next selection.
            ClearData();
        }        
    }
}
