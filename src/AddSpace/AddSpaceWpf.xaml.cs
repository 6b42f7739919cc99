/*
 * Hosts a window that edits the left (IN) and right (OUT) connector lists of a device block, then
 * redraws that block in the running Visio drawing. The constructor draws a preview of the block on
 * one canvas. It fills two side canvases with one button row per list entry plus one trailing row.
 * Those rows change the shared lists, write the joined string into the device and call
 * RefreshBlock, which redraws the preview and rebuilds that side's rows. Rotate swaps both sides.
 * OK finds the block's main shape inside the selected group, deletes the group and builds a
 * DrawDevice at the same place from the edited device.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Text.RegularExpressions;
using CYROTRO.Additional;
using CYROTRO.SQLite;
using CYROTRO.Drawing;
using CYROTRO.Properties;
using Microsoft.Office.Interop.Visio;
using System.Runtime.InteropServices;

namespace AddSpace
{
    /// <summary>
    /// Для добавления коннекторов
    /// </summary>
    public partial class AddSpaceWpf : System.Windows.Window
    {
        //Все коннекторы
        private List<string> _lsc = new List<string>();
        /// <summary>
        /// _lsc and _rsc are the same list instances that are handed to every row control, and
        /// those controls insert, remove and reorder entries in them directly, so the window and
        /// its rows share one set of contents.
        /// </summary>
        private List<string> _rsc = new List<string>();

        private string _leftConnector;
        private string _rightConnector;
        private readonly List<string> _typeOfSignal = new List<string>();
        /// <summary>
        /// Static, so one value is shared by every window instance; BlockHeight writes it.
        /// </summary>
        private  static int height;
        /// <summary>
        /// Splits a connector string into entries. Group 2 is the text before ':', group 4 the
        /// digits after it, group 6 the text between '_' and '(', and group 10 whatever follows '('
        /// up to a backslash. For AudioA:1_SPACE(SPACE\ the groups are AudioA, 1, SPACE and SPACE.
        /// </summary>
        private readonly Regex _connectorsRegex =
            new Regex(@"((.[^:]+)(:)(\d+)(_)((^$)|([^(]*))?([(])(.[^\\]*)?([\\])?)");//connectorsmatchesX
        private CYROTRO.Additional.Device _dv = new CYROTRO.Additional.Device();//new device
        private const string VisioAppID = "visio.application";//appid
        private double _formConstant;//formconstant = 0
        private  static double length = 16;//length = 16
        private Shape _shape; //thisshape
        private List<string> _hos;//hos for sensor
        private List<string> _sos;//sos for sensor
        public AddSpaceWpf(CYROTRO.Additional.Device dv, 
            List<string> lsc, List<string> rsc, 
            List<string> hos, List<string> sos, 
            string data2, Shape shape)
        {
            this._dv = dv;
            this._leftConnector = _dv.INs;
            this._rightConnector = _dv.OUTs;
            this._lsc = lsc;
            this._rsc = rsc;
            this._shape = shape;
            this._hos = hos;
            this._sos = sos;
            // InitializeComponent must run before the canvases below are used, since it creates
            // them from the XAML.
            InitializeComponent();

            //рисуем блок
            CanvasClass.CanvasDrawAddSpace(_dv, BlockCanvas_AddSpace, _typeOfSignal);


            // The loop runs Count + 1 times. The extra row at index Count has no entry behind it,
            // and its up, down and move buttons are disabled, which leaves it as the place to add
            // a connector at the end. Each row sits 15 units below the previous one.
            for (int i = 0; i <= _lsc.Count(); i++)
            {
                UC_AddS_BTN uc = new UC_AddS_BTN(_dv, _lsc, i, _rsc);
                BlockCanvas_AddSpace_Left.Children.Add(uc);
                Canvas.SetTop(uc, i * 15);
            }

            // Same layout for the right side, with the two lists passed in swapped order.
            for (int i = 0; i <= _rsc.Count(); i++)
            {
                UcAddsBtnRight uc = new UcAddsBtnRight(_dv, _rsc, i, _lsc);
                BlockCanvasAddSpaceRight.Children.Add(uc);
                Canvas.SetTop(uc, i * 15);
            }
        }
        /// <summary>
        /// Обновляем блок
        /// </summary>
        public void RefreshBlock(string connectors, List<string> connectorList, string side)//flags - AddSpaceWpf
        {
            // Called by a row control after it has changed a list. The joined string replaces INs
            // or OUTs by side name, and any side other than "IN" counts as OUT. Then the preview
            // and only that side's rows are rebuilt.
            if (side == "IN")
            {
                _dv.INs = connectors;
            }
            else
            {
                _dv.OUTs = connectors;
            }
           
            //рисуем блок
            CanvasClass.CanvasDrawAddSpace(_dv, BlockCanvas_AddSpace, _typeOfSignal);
            if (side == "IN")
            {
                BlockCanvas_AddSpace_Left.Children.Clear();
                // The row count comes from connectorList while the rows are bound to _lsc or _rsc;
                // row controls pass in the list they were built with.
                for (int i = 0; i <= connectorList.Count(); i++)
                {
                    UC_AddS_BTN uc = new UC_AddS_BTN(_dv, _lsc, i, _rsc);
                    BlockCanvas_AddSpace_Left.Children.Add(uc);
                    Canvas.SetTop(uc, i * 15);
                }
            }
            else
            {
                BlockCanvasAddSpaceRight.Children.Clear();

                for (int i = 0; i <= connectorList.Count(); i++)
                {
                    UcAddsBtnRight uc = new UcAddsBtnRight(_dv, _rsc, i, _lsc);
                    BlockCanvasAddSpaceRight.Children.Add(uc);
                    Canvas.SetTop(uc, i * 15);
                }
            }
            
        }
        /// <summary>
        /// Each regex match is matched again on its own text to read its groups into a Connector.
        /// With filterType "Full" every entry is returned. Otherwise only entries whose Layer is in
        /// _typeOfSignal, the list given to CanvasClass.CanvasDrawAddSpace, are returned. A string
        /// with no match gives an empty list.
        /// </summary>
        private List<Connector> GetConnectors(string connectors, string filterType)//convertationtocount
        {
            List<Connector> getconnectors = new List<Connector>();

            if (_connectorsRegex.IsMatch(connectors))
            {
                var matches = _connectorsRegex.Matches(connectors);

                foreach (Match match in matches)
                {
                    var connectorMatch = _connectorsRegex.Match(match.Value);
                    Connector connector = new Connector();

                    connector.Layer = connectorMatch.Groups[2].Value;
                    connector.Quantity = connectorMatch.Groups[4].Value;
                    connector.ConnectorInfo = connectorMatch.Groups[6].Value;
                    connector.Description = connectorMatch.Groups[10].Value;

                    if (filterType == "Full")
                    {
                        getconnectors.Add(connector);
                    }
                    else
                    {
                        //в выходнкой коллекции только те не пустые коннекторы,
                        //которые есть в выше созданном списке(так удаляются пустые коннекторы
                        if (_typeOfSignal.Contains(connector.Layer))
                            getconnectors.Add(connector);
                    }
                }
            }

            return getconnectors;
        }
        /// <summary>
        /// height is 4 per connector on the busier side, plus 8. For example, inputs with
        /// quantities 2 and 3 against one output of 4 give max(5, 4) * 4 + 8 = 28. When the sums
        /// are equal the input side is taken, which gives the same number.
        /// </summary>
        private void BlockHeight(List<Connector> listIns, List<Connector> listOuts)
        {
            int dataIns = listIns.Sum(x => Convert.ToInt32(x.Quantity));
            int dataOut = listOuts.Sum(x => Convert.ToInt32(x.Quantity));

            height = dataIns < dataOut ? dataOut * 4 + 8 : dataIns * 4 + 8;
        }
        /// <summary>
        /// Swaps the IN/OUT strings and the list references together so that each list stays paired
        /// with its string. It then redraws the preview and rebuilds both row columns from the
        /// swapped lists.
        /// </summary>
        private void AddSpaceRotate_Click(object sender, RoutedEventArgs e)
        {
            string ins = _dv.INs;
            string outs = _dv.OUTs;

            _dv.INs = outs;
            _dv.OUTs = ins;

            List<string> leftConnectors = _lsc;
            List<string> rightConnectors = _rsc;

            _lsc = rightConnectors;
            _rsc = leftConnectors;

            CanvasClass.CanvasDrawAddSpace(_dv, BlockCanvas_AddSpace, _typeOfSignal);

            BlockCanvas_AddSpace_Left.Children.Clear();
            for (int i = 0; i <= _lsc.Count(); i++)
            {
                UC_AddS_BTN uc = new UC_AddS_BTN(_dv, _lsc, i, _rsc);
                BlockCanvas_AddSpace_Left.Children.Add(uc);
                Canvas.SetTop(uc, i * 15);
            }

            BlockCanvasAddSpaceRight.Children.Clear();
            for (int i = 0; i <= _rsc.Count(); i++)
            {
                UcAddsBtnRight uc = new UcAddsBtnRight(_dv, _rsc, i, _lsc);
                BlockCanvasAddSpaceRight.Children.Add(uc);
                Canvas.SetTop(uc, i * 15);
            }

        }

        private void AddSpaceClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Attaches to the Visio instance that is already running. Marshal.GetActiveObject throws a
        /// COMException when none is registered, and AddSpaceOK_Click catches it and shows the
        /// message.
        /// </summary>
        private Microsoft.Office.Interop.Visio.Application m_getVisio()
        {

            Microsoft.Office.Interop.Visio.Application t_Visio;
            object t_visioAppGetActive;
            t_visioAppGetActive = Marshal.GetActiveObject(VisioAppID);
            t_Visio = (Microsoft.Office.Interop.Visio.Application)t_visioAppGetActive;
            return t_Visio;
        }

        private double MmToInches(double value)
        {
            // 25.4 mm per inch, so 32 mm becomes about 1.26 in.
            return value / 25.4;
        }


        private void AddSpaceOK_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Microsoft.Office.Interop.Visio.Application app = m_getVisio();
                Document vDoc = app.ActiveDocument;

                Selection currentSelection = app.ActiveWindow.Selection;
                double origX, origY, destX, destY;

                // origX and origY receive the left and bottom of the selection, used below as the
                // base point for the redrawn device.
                currentSelection.BoundingBox((short)VisBoundingBoxArgs.visBBoxUprightWH, out origX, out origY,
                    out destX, out destY);

                Shape frame = currentSelection.PrimaryItem;

                // Only groups whose Data1 contains "Device" are redrawn; any other selection
                // leaves the drawing untouched.
                if (frame.Data1.Contains("Device"))
                {
                    string sysname = frame.Data2;

                    Shapes frameShapes = frame.Shapes;

                    Shape mainShape = null;

                    // The main block is the sub-shape whose width, rounded to 5 decimals, equals
                    // the configured block width in inches. If several match, the last one wins.
                    // If none matches, mainShape stays null and the next call throws into the
                    // catch below, before anything is deleted.
                    foreach (Shape s in frameShapes)
                    {
                        double left, bottom, right, top;

                        s.BoundingBox((short)VisBoundingBoxArgs.visBBoxUprightWH, out left, out bottom,
                            out right, out top);

                        double width = right - left;
                        double frameWidth = MmToInches(Settings.Default.BlockWidth);

                        if (Math.Round(width, 5) == Math.Round(frameWidth, 5))
                        {
                            mainShape = s;
                        }
                    }

                    double mainLeft, mainBottom, mainRight, mainTop;

                    mainShape.BoundingBox((short)VisBoundingBoxArgs.visBBoxUprightWH, out mainLeft, out mainBottom,
                        out mainRight, out mainTop);

                    // The group is deleted only after its position has been read, since its shapes
                    // can't be queried afterwards.
                    frame.Delete();

                    // The new device is placed at the selection's left plus the main shape's left,
                    // and at the selection's bottom plus the main shape's top; the instance itself
                    // isn't stored.
                    DrawDevice device = new DrawDevice(_dv, new List<string>(), true, _hos, _sos,
                        origX + mainLeft, origY + mainTop, sysname);
                }
            }
            catch (Exception es)
            {
                // Any Visio or drawing failure ends here as a message box, and the window stays
                // open.
                MessageBox.Show(es.Message);
            }
        }
    }
}
