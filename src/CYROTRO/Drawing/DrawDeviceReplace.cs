/*
 * Draws a device as a single grouped Visio shape on the active page of an already running Visio
 * instance. The shape holds a bordered rectangle sized from the device's connector lists, short
 * input lines on the left edge and output lines on the right, a description label inside and a
 * cable label outside for every line, and sysname, manufacturer, model and power captions. All the
 * work happens inside the two constructors. AddLayers supplies the page layers that the outline
 * and the connector lines are filed under, and MmToInches converts the millimetre layout values
 * into the units passed to DrawRectangle and DrawLine. The first constructor can prompt for a
 * sysname and for hardware and software options, then re-glues recorded connectors onto the new
 * lines. The second redraws the block in place of the selected shape from ready-made connector
 * lists, without any dialogs.
 */
using CYROTRO.Additional;
using static CYROTRO.Additional.AvicadItemsViewModel;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using Microsoft.Office.Interop.Visio;

namespace CYROTRO.Drawing
{
    /// <summary>
    /// Constructing an instance is what draws on the page. Afterwards the object holds only a few
    /// layout sizes in millimetres and a helper to reach Visio, and it exposes nothing else besides
    /// the static AddLayers.
    /// </summary>
    class DrawDeviceReplace
    {
        /// <summary>
        /// Half-height in millimetres of each description box inside the block. Boxes are drawn
        /// from row height minus this to row height plus it, so they are 3 mm tall and centred on
        /// their connector line.
        /// </summary>
        private double _dSize = 1.5;
        /// <summary>
        /// Half-height in millimetres of each cable info box outside the block, which gives boxes 2
        /// mm tall around their own centre line.
        /// </summary>
        private double _cSize = 1.0;

        /// <summary>
        /// Divides by 25.4 to turn millimetres into inches, e.g. 32 mm gives about 1.26 and 6 mm
        /// about 0.236. Every size and offset below is kept in millimetres and goes through this
        /// before it reaches a drawing call, while minX, minY, x and y are already in page units.
        /// </summary>
        private double MmToInches(Double value)
        {
            return value / 25.4;
        }

        /// <summary>
        /// Builds a new list of fifteen fixed layer names on each call. Both constructors add every
        /// name to the active page before any shape is placed on a layer, so the lookups by name
        /// that follow can find Device_Border and whatever layer a connector names.
        /// </summary>
        public static List<string> AddLayers()
        {
            List<string> layers = new List<string>();
            
            // Only the block outline is filed under this first layer. The remaining names are
            // reached only through each connector's Layer value when its line is drawn.
            layers.Add("Device_Border");
            layers.Add("VideoA");
            layers.Add("VideoD");
            layers.Add("AudioA");
            layers.Add("AudioD");
            layers.Add("LAN");
            layers.Add("CTRL");
            layers.Add("PWR");
            layers.Add("Sync");
            layers.Add("Fibre");
            layers.Add("Data");
            layers.Add("PoE");
            layers.Add("RF");
            layers.Add("Hybrid");
            layers.Add("Intercom");

            return layers;
        }
        /// <summary>
        /// ProgID handed to Marshal.GetActiveObject to attach to a Visio instance that is already
        /// running.
        /// </summary>
        private const string VisioAppID = "visio.application";

        /// <summary>
        /// Length in millimetres of every input and output stub line drawn outside the block edges.
        /// </summary>
        private double _connectorLength = 6;
        /// <summary>
        /// Block width in millimetres. Both constructors overwrite it with the BlockWidth setting
        /// before drawing, so the output stubs, which are placed from this field, start exactly at
        /// the right edge of the rectangle drawn straight from the same setting.
        /// </summary>
        private double _blockWidth = 32;

        /// <summary>
        /// Draws a new device block whose left edge is minX and whose top edge ends at minY + bh,
        /// with a height that follows the connectors. When changeFilter is false the user is asked
        /// for a sysname and for options, and dv's Sysname, INs and OUTs are changed; when it is
        /// true no dialog is shown and the options string is stored unchanged. gluedList carries
        /// recorded connector positions that are matched against the new shapes at the end, so
        /// their cables can be reattached.
        /// </summary>
        public DrawDeviceReplace(Device dv, List<string> typesOfSignal, bool changeFilter, List<string> hoListCF, List<string> soListCF, string options, double minX, double minY, double bh, List<GluedConnector> gluedList)
        {
            // Every drawing, selection and layer call below goes to this instance's active page
            // and window.
            var visApp = m_getVisio();

            var doc = visApp.ActiveDocument;

            List<HardOption> selHardOptions = new List<HardOption>();
            List<string> selSoftOptions = new List<string>();

            _blockWidth = CYROTRO.Properties.Settings.Default.BlockWidth;

            // Only a fresh placement asks for a sysname; with changeFilter set, dv.Sysname is
            // drawn exactly as passed in.
            if (!changeFilter)
            {
                GUI.EnterSysname sysnameInput = new GUI.EnterSysname(dv.Sysname, visApp.ActivePage);
                sysnameInput.ShowDialog();
                // A cancelled or closed dialog leaves DialogResult false or null, and
                // GetValueOrDefault turns both into false. In that case the primary item of the
                // current selection is deleted and the constructor returns before any layer or
                // shape is touched.
                if (!sysnameInput.DialogResult.GetValueOrDefault())
                {
                    var selectedShapes = visApp.ActiveWindow.Selection;
                    var s = selectedShapes.PrimaryItem;
                    s.Delete();
                    return;
                }
                dv.Sysname = sysnameInput.GetSysname();
            }

            // The window is activated again here, since a modal dialog may just have held focus,
            // and the Selection taken near the end of this constructor comes from this window.
            visApp.ActiveWindow.Activate();

            Microsoft.Office.Interop.Visio.Layers layers = visApp.ActivePage.Layers;

            List<string> listLayers = AddLayers();


            // Every name from AddLayers is added to the page on each placement, before any indexer
            // lookup by name further down.
            foreach (string layer in listLayers)
            {
                layers.Add(layer);
            }

            if (!changeFilter)
            {
                // Hardware options can add connectors. Each selected option's INs and OUTs are
                // appended to the device's own strings with a single backslash as separator, and
                // "No" stands for an empty list on either side. For example INs "No" plus an
                // option with INs "X" gives "X", and a second option "Y" then gives "X\Y". This
                // writes into dv itself, before the connector lists are built.
                if (dv.HardOptions == "Yes")
                {
                    AADB.HardOptions_wpf ho = new AADB.HardOptions_wpf(dv.Manufacturer, dv.Model);
                    ho.ShowDialog();
                    selHardOptions = ho.GetSelectedOptions();

                    if (selHardOptions.Count > 0)
                    {
                        foreach (var option in selHardOptions)
                        {
                            if (option.INs != "No")
                            {
                                if (dv.INs != "No") dv.INs += "\\" + option.INs; else dv.INs = option.INs;
                            }

                            if (option.OUTs != "No")
                            {
                                if (dv.OUTs != "No") dv.OUTs += "\\" + option.OUTs; else dv.OUTs = option.OUTs;
                            }
                        }
                    }
                }
            }

            // Both lists are parsed from the device strings after any option connectors have been
            // appended, with typesOfSignal passed along to GetConnectors for each string.
            var listIns = BlockCalculations.GetConnectors(dv.INs, typesOfSignal);
            var listOuts = BlockCalculations.GetConnectors(dv.OUTs, typesOfSignal);

            // Height in millimetres computed from both lists together; it is converted with
            // MmToInches wherever it is used in a coordinate.
            double blockHeight = BlockCalculations.BlockHeight(listIns, listOuts);

            double spaceHeight = CYROTRO.Properties.Settings.Default.SpaceHeight;
            // Offset in millimetres from the block's top edge down to the first connector row. It
            // is spaceHeight - 4 when the AddFirstLastSpace setting is on, otherwise 0, and a
            // fixed 8 is added either way. With spaceHeight 5 and the setting on it is 1 + 8 = 9
            // mm; with the setting off it is 8 mm.
            double addFirstLastSpace = CYROTRO.Properties.Settings.Default.AddFirstLastSpace == true ? spaceHeight - 4.0 : 0;
            addFirstLastSpace += 2.0 + 6.0; // Padding top and bottom


            List<Shape> shapes = new List<Shape>() { };


            // Moves minY down to the bottom edge so that the top edge lands at minY + bh. For
            // example minY 2, bh 1 and blockHeight 25.4 mm give a bottom edge at 2 + 1 - 1 = 2 and
            // a top edge at 3.
            minY = minY + bh - MmToInches(blockHeight);

            // Every shape added to the shapes list ends up in the group built at the end; a shape
            // drawn but not added would stay loose on the page.
            Shape block = visApp.ActivePage.DrawRectangle(minX, minY, minX + MmToInches(CYROTRO.Properties.Settings.Default.BlockWidth), minY + MmToInches(blockHeight));

            shapes.Add(block);

            // The outline is the only shape put on Device_Border. The text boxes are never
            // assigned a layer here.
            layers["Device_Border"].Add(block, 1);

            block.get_CellsSRC((short)VisSectionIndices.visSectionCharacter, (short)VisRowIndices.visRowCharacter, (short)VisCellIndices.visCharacterColor).FormulaU = "RGB(0,0,0)";
            block.get_CellsU("Fillforegnd").FormulaU = "RGB(255, 255, 255)";

            // The sysname caption fills a band from 1 mm to 4 mm above the block's top edge, as
            // wide as the block, in 12 pt text with no outline. It is sent behind the other
            // shapes.
            Shape shapeSysname = visApp.ActivePage.DrawRectangle(minX, minY + MmToInches(blockHeight + 1), minX + MmToInches(CYROTRO.Properties.Settings.Default.BlockWidth), minY + MmToInches(blockHeight + 4));
            shapeSysname.get_CellsSRC((short)VisSectionIndices.visSectionCharacter, (short)VisRowIndices.visRowCharacter, (short)VisCellIndices.visCharacterColor).FormulaU = "RGB(0,0,0)";
            shapeSysname.get_CellsU("Fillforegnd").FormulaU = "RGB(255, 255, 255)";
            shapeSysname.get_CellsU("Geometry1.NoLine").FormulaU = "TRUE";
            shapeSysname.get_CellsU("Char.Size").FormulaU = "12 pt";
            shapeSysname.get_CellsU("Linecolor").FormulaU = "RGB(255,255,255)";
            shapeSysname.FillStyle = "None";
            shapeSysname.Text = dv.Sysname;
            shapeSysname.SendToBack();
            shapes.Add(shapeSysname);


            // The block keeps a visible black border, set only after the sysname caption has been
            // drawn.
            block.get_CellsU("Linecolor").FormulaU = "RGB(0,0,0)";
            block.FillStyle = "None";

            // countIn is the row index down the left edge. It advances once per drawn line and
            // once per spacer entry, so a spacer leaves an empty row spaceHeight millimetres tall,
            // and a connector with Quantity 3 takes three consecutive rows.
            int countIn = 0;
            for (int j = 0; j < listIns.Count; j++)
            {
                Connector conn = listIns.ElementAt(j);

                // A spacer is recognised only when both Description and ConnectorInfo are exactly
                // "SPACE".
                if (conn.Description == "SPACE" && conn.ConnectorInfo == "SPACE")
                {
                    countIn++;
                    continue;
                }

                // Quantity is converted to an int on every check. A quantity of 0 draws nothing
                // and takes no row.
                for (int i = 0; i < Convert.ToInt32(conn.Quantity); i++)
                {

                    // The input stub runs from _connectorLength millimetres left of the block to
                    // the left edge, at the current row's height: the top edge minus
                    // addFirstLastSpace minus countIn rows. With a 9 mm offset and spaceHeight 5,
                    // row 0 sits 9 mm and row 2 sits 19 mm below the top edge.
                    double x1 = minX - (MmToInches(_connectorLength));
                    double y1 = minY + MmToInches(blockHeight) - MmToInches(addFirstLastSpace) - (countIn * MmToInches(spaceHeight));
                    double x2 = minX;
                    double y2 = minY + MmToInches(blockHeight) - MmToInches(addFirstLastSpace) - (countIn * MmToInches(spaceHeight));

                    Shape connectorLine = visApp.ActivePage.DrawLine(x1, y1, x2, y2);
                    connectorLine.get_CellsU("LineWeight").Formula = "0.25 pt";
                    connectorLine.BringToFront();
                    // conn.Layer is looked up by name in the page's layers, so it needs to match
                    // one of the names added earlier.
                    layers[conn.Layer].Add(connectorLine, 1);
                    connectorLine.get_CellsU("Linecolor").FormulaU = "RGB(0,0,0)";

                    shapes.Add(connectorLine);

                    // Adds a connection point at the line's left, outer end (X 0, half its
                    // height), giving cables a point to glue to.
                    short connectorRow = connectorLine.AddRow((short)VisSectionIndices.visSectionConnectionPts, (short)VisRowIndices.visRowLast, (short)VisRowTags.visTagDefault);
                    connectorLine.get_CellsSRC((short)VisSectionIndices.visSectionConnectionPts, connectorRow, (short)VisCellIndices.visX).Formula = "0";
                    connectorLine.get_CellsSRC((short)VisSectionIndices.visSectionConnectionPts, connectorRow, (short)VisCellIndices.visY).Formula = "Height*0.5";

                    //Info Text
                    if (Convert.ToInt32(conn.Quantity) > 1)
                    {
                        // Connectors with a quantity above 1 get a numbered label: Description, a
                        // space, and the one-based index padded to two digits, so the third line
                        // of the group is labelled with "03". A blank ConnectorInfo is shown as
                        // "-". A blank Description is replaced by "-" on the Connector object
                        // itself, so the change persists on that object.
                        string correctedConnectorInfo = string.IsNullOrWhiteSpace(conn.ConnectorInfo) ? "-" : conn.ConnectorInfo;
                        conn.Description = string.IsNullOrWhiteSpace(conn.Description) ? "-" : conn.Description;
                        string connInfoText = conn.Description + " " + (i + 1).ToString("D2");

                        // The description box starts 1 mm inside the left edge and is 14 mm wide
                        // and 2 × _dSize tall, centred on the row. Its text is left-aligned.
                        double xInfoText = minX + MmToInches(1);
                        double yInfoText = minY + MmToInches(blockHeight) - MmToInches(addFirstLastSpace) - (countIn * MmToInches(spaceHeight));
                        Shape shapeInfoText = visApp.ActivePage.DrawRectangle(xInfoText, yInfoText - MmToInches(_dSize), xInfoText + MmToInches(14), yInfoText + MmToInches(_dSize));
                        shapeInfoText.Text = connInfoText;
                        shapeInfoText.get_CellsSRC((short)VisSectionIndices.visSectionCharacter, (short)VisRowIndices.visRowCharacter, (short)VisCellIndices.visCharacterColor).FormulaU = "RGB(0,0,0)";
                        shapeInfoText.get_CellsU("Fillforegnd").FormulaU = "RGB(255, 255, 255)";
                        shapeInfoText.get_CellsU("Geometry1.NoLine").FormulaU = "TRUE";
                        shapeInfoText.get_CellsU("Char.Size").FormulaU = "5 pt";
                        shapeInfoText.get_CellsU("Linecolor").FormulaU = "RGB(255,255,255)";
                        shapeInfoText.get_CellsSRC((short)VisSectionIndices.visSectionParagraph, (short)VisRowIndices.visRowParagraph, (short)VisCellIndices.visHorzAlign).FormulaU = "0"; //0 Left, 1 Center, 2 Right
                        shapeInfoText.FillStyle = "None";
                        shapes.Add(shapeInfoText);

                        // The cable info box lies outside the block, running from 2 mm left of the
                        // edge to 14 mm further left. It is centred 2 mm above the row because
                        // only addFirstLastSpace - 2 is subtracted from the top edge. Its text is
                        // right-aligned, so it ends next to the stub.
                        double xCblInfo = minX - MmToInches(2);
                        double yCblInfo = minY + MmToInches(blockHeight) - MmToInches(addFirstLastSpace - 2) - (countIn * MmToInches(spaceHeight));
                        Shape shapeCblInfo = visApp.ActivePage.DrawRectangle(xCblInfo, yCblInfo - MmToInches(_cSize), xCblInfo - MmToInches(14), yCblInfo + MmToInches(_cSize));
                        shapeCblInfo.Text = correctedConnectorInfo;
                        shapeCblInfo.get_CellsSRC((short)VisSectionIndices.visSectionCharacter, (short)VisRowIndices.visRowCharacter, (short)VisCellIndices.visCharacterColor).FormulaU = "RGB(0,0,0)";
                        shapeCblInfo.get_CellsU("Fillforegnd").FormulaU = "RGB(255, 255, 255)";
                        shapeCblInfo.get_CellsU("Geometry1.NoLine").FormulaU = "TRUE";
                        shapeCblInfo.get_CellsU("Char.Size").FormulaU = "5 pt";
                        shapeCblInfo.get_CellsU("Linecolor").FormulaU = "RGB(255,255,255)";
                        shapeCblInfo.get_CellsSRC((short)VisSectionIndices.visSectionParagraph, (short)VisRowIndices.visRowParagraph, (short)VisCellIndices.visHorzAlign).FormulaU = "2"; //0 Left, 1 Center, 2 Right
                        shapeCblInfo.FillStyle = "None";
                        shapes.Add(shapeCblInfo);
                    }
                    else
                    {

                        // A single connector gets the same two boxes, but its description box
                        // shows Description alone, without an index number.
                        string correctedConnectorInfo = string.IsNullOrWhiteSpace(conn.ConnectorInfo) ? "-" : conn.ConnectorInfo;
                        conn.Description = string.IsNullOrWhiteSpace(conn.Description) ? "-" : conn.Description;
                        string connInfoText = conn.Description + " " + (i + 1).ToString("D2");

                        double xInfoText = minX + MmToInches(1);
                        double yInfoText = minY + MmToInches(blockHeight) - MmToInches(addFirstLastSpace) - (countIn * MmToInches(spaceHeight));
                        Shape shapeInfoText = visApp.ActivePage.DrawRectangle(xInfoText, yInfoText - MmToInches(_dSize), xInfoText + MmToInches(14), yInfoText + MmToInches(_dSize));
                        shapeInfoText.Text = conn.Description;
                        shapeInfoText.get_CellsSRC((short)VisSectionIndices.visSectionCharacter, (short)VisRowIndices.visRowCharacter, (short)VisCellIndices.visCharacterColor).FormulaU = "RGB(0,0,0)";
                        shapeInfoText.get_CellsU("Fillforegnd").FormulaU = "RGB(255, 255, 255)";
                        shapeInfoText.get_CellsU("Geometry1.NoLine").FormulaU = "TRUE";
                        shapeInfoText.get_CellsU("Char.Size").FormulaU = "5 pt";
                        shapeInfoText.get_CellsU("Linecolor").FormulaU = "RGB(255,255,255)";
                        shapeInfoText.get_CellsSRC((short)VisSectionIndices.visSectionParagraph, (short)VisRowIndices.visRowParagraph, (short)VisCellIndices.visHorzAlign).FormulaU = "0"; //0 Left, 1 Center, 2 Right
                        shapeInfoText.FillStyle = "None";
                        shapes.Add(shapeInfoText);

                        double xCblInfo = minX - MmToInches(2);
                        double yCblInfo = minY + MmToInches(blockHeight) - MmToInches(addFirstLastSpace - 2) - (countIn * MmToInches(spaceHeight));
                        Shape shapeCblInfo = visApp.ActivePage.DrawRectangle(xCblInfo, yCblInfo - MmToInches(_cSize), xCblInfo - MmToInches(14), yCblInfo + MmToInches(_cSize));
                        shapeCblInfo.Text = correctedConnectorInfo;
                        shapeCblInfo.get_CellsSRC((short)VisSectionIndices.visSectionCharacter, (short)VisRowIndices.visRowCharacter, (short)VisCellIndices.visCharacterColor).FormulaU = "RGB(0,0,0)";
                        shapeCblInfo.get_CellsU("Fillforegnd").FormulaU = "RGB(255, 255, 255)";
                        shapeCblInfo.get_CellsU("Geometry1.NoLine").FormulaU = "TRUE";
                        shapeCblInfo.get_CellsU("Char.Size").FormulaU = "5 pt";
                        shapeCblInfo.get_CellsU("Linecolor").FormulaU = "RGB(255,255,255)";
                        shapeCblInfo.get_CellsSRC((short)VisSectionIndices.visSectionParagraph, (short)VisRowIndices.visRowParagraph, (short)VisCellIndices.visHorzAlign).FormulaU = "2"; //0 Left, 1 Center, 2 Right
                        shapeCblInfo.FillStyle = "None";
                        shapes.Add(shapeCblInfo);

                    }

                    // Moves to the next row only after a line and its labels have been drawn, so
                    // every copy of a multi-quantity connector gets its own row.
                    countIn++;
                }

            }

            // countOut numbers the right-edge rows on their own, so the first output lines up with
            // the first input at the same height, however many spacers either side has.
            int countOut = 0;
            for (int j = 0; j < listOuts.Count; j++)
            {
                Connector conn = listOuts.ElementAt(j);

                // The spacer test is the same as on the input side: both fields must be "SPACE",
                // and the row is consumed without drawing anything.
                if (conn.Description == "SPACE" && conn.ConnectorInfo == "SPACE")
                {
                    countOut++;
                    continue;
                }

                for (int i = 0; i < Convert.ToInt32(conn.Quantity); i++)
                {

                    // The output stub runs from the right edge, at minX plus _blockWidth, outwards
                    // by _connectorLength millimetres, at the current output row's height.
                    double x1 = minX + MmToInches(_blockWidth);
                    double y1 = minY + MmToInches(blockHeight) - MmToInches(addFirstLastSpace) - (countOut * MmToInches(spaceHeight));
                    double x2 = minX + MmToInches(_blockWidth) + MmToInches(_connectorLength);
                    double y2 = minY + MmToInches(blockHeight) - MmToInches(addFirstLastSpace) - (countOut * MmToInches(spaceHeight));

                    Shape connectorLine = visApp.ActivePage.DrawLine(x1, y1, x2, y2);
                    connectorLine.get_CellsU("Linecolor").FormulaU = "RGB(0,0,0)";
                    connectorLine.get_CellsU("LineWeight").Formula = "0.25 pt";

                    // A connection point at X = Width puts it on the line's right, outer end,
                    // mirroring the input side's point at X 0.
                    short connectorRow = connectorLine.AddRow((short)VisSectionIndices.visSectionConnectionPts, (short)VisRowIndices.visRowLast, (short)VisRowTags.visTagDefault);
                    connectorLine.get_CellsSRC((short)VisSectionIndices.visSectionConnectionPts, connectorRow, (short)VisCellIndices.visX).Formula = "Width";
                    connectorLine.get_CellsSRC((short)VisSectionIndices.visSectionConnectionPts, connectorRow, (short)VisCellIndices.visY).Formula = "Height*0.5";

                    // The line is filed under the connector's layer after its connection point is
                    // set. Input lines are also brought to front, output lines are not.
                    layers[conn.Layer].Add(connectorLine, 1);

                    shapes.Add(connectorLine);

                    //Info Text
                    if (Convert.ToInt32(conn.Quantity) > 1)
                    {
                        // Output labels mirror the inputs. The numbered description box ends 1 mm
                        // inside the right edge and is right-aligned, while the cable info box
                        // starts 2 mm outside and is left-aligned.
                        string correctedConnectorInfo = string.IsNullOrWhiteSpace(conn.ConnectorInfo) ? "-" : conn.ConnectorInfo;
                        conn.Description = string.IsNullOrWhiteSpace(conn.Description) ? "-" : conn.Description;
                        string connInfoText = conn.Description + " " + (i + 1).ToString("D2");

                        double xInfoText = minX + MmToInches(_blockWidth) - MmToInches(1);
                        double yInfoText = minY + MmToInches(blockHeight) - MmToInches(addFirstLastSpace) - (countOut * MmToInches(spaceHeight));
                        Shape shapeInfoText = visApp.ActivePage.DrawRectangle(xInfoText - MmToInches(14), yInfoText - MmToInches(_dSize), xInfoText, yInfoText + MmToInches(_dSize));
                        shapeInfoText.Text = connInfoText;
                        shapeInfoText.get_CellsSRC((short)VisSectionIndices.visSectionCharacter, (short)VisRowIndices.visRowCharacter, (short)VisCellIndices.visCharacterColor).FormulaU = "RGB(0,0,0)";
                        shapeInfoText.get_CellsU("Fillforegnd").FormulaU = "RGB(255, 255, 255)";
                        shapeInfoText.get_CellsU("Geometry1.NoLine").FormulaU = "TRUE";
                        shapeInfoText.get_CellsU("Char.Size").FormulaU = "5 pt";
                        shapeInfoText.get_CellsU("Linecolor").FormulaU = "RGB(255,255,255)";
                        shapeInfoText.get_CellsSRC((short)VisSectionIndices.visSectionParagraph, (short)VisRowIndices.visRowParagraph, (short)VisCellIndices.visHorzAlign).FormulaU = "2"; //0 Left, 1 Center, 2 Right
                        shapeInfoText.FillStyle = "None";
                        shapes.Add(shapeInfoText);

                        // The cable info box extends 14 mm to the right from 2 mm past the right
                        // edge, and is again centred 2 mm above the row.
                        double xCblInfo = minX + MmToInches(_blockWidth) + MmToInches(2);
                        double yCblInfo = minY + MmToInches(blockHeight) - MmToInches(addFirstLastSpace - 2) - (countOut * MmToInches(spaceHeight));
                        Shape shapeCblInfo = visApp.ActivePage.DrawRectangle(xCblInfo, yCblInfo - MmToInches(_cSize), xCblInfo + MmToInches(14), yCblInfo + MmToInches(_cSize));
                        shapeCblInfo.Text = correctedConnectorInfo;
                        shapeCblInfo.get_CellsSRC((short)VisSectionIndices.visSectionCharacter, (short)VisRowIndices.visRowCharacter, (short)VisCellIndices.visCharacterColor).FormulaU = "RGB(0,0,0)";
                        shapeCblInfo.get_CellsU("Fillforegnd").FormulaU = "RGB(255, 255, 255)";
                        shapeCblInfo.get_CellsU("Geometry1.NoLine").FormulaU = "TRUE";
                        shapeCblInfo.get_CellsU("Char.Size").FormulaU = "5 pt";
                        shapeCblInfo.get_CellsU("Linecolor").FormulaU = "RGB(255,255,255)";
                        shapeCblInfo.get_CellsSRC((short)VisSectionIndices.visSectionParagraph, (short)VisRowIndices.visRowParagraph, (short)VisCellIndices.visHorzAlign).FormulaU = "0"; //0 Left, 1 Center, 2 Right
                        shapeCblInfo.FillStyle = "None";
                        shapes.Add(shapeCblInfo);
                    }
                    else
                    {
                        // For a single output only Description is shown in the inner box, after
                        // the blank-to-"-" replacement.
                        string correctedConnectorInfo = string.IsNullOrWhiteSpace(conn.ConnectorInfo) ? "-" : conn.ConnectorInfo;
                        conn.Description = string.IsNullOrWhiteSpace(conn.Description) ? "-" : conn.Description;

                        double xInfoText = minX + MmToInches(_blockWidth) - MmToInches(1);
                        double yInfoText = minY + MmToInches(blockHeight) - MmToInches(addFirstLastSpace) - (countOut * MmToInches(spaceHeight));
                        Shape shapeInfoText = visApp.ActivePage.DrawRectangle(xInfoText - MmToInches(14), yInfoText - MmToInches(_dSize), xInfoText, yInfoText + MmToInches(_dSize));
                        shapeInfoText.Text = conn.Description;
                        shapeInfoText.get_CellsSRC((short)VisSectionIndices.visSectionCharacter, (short)VisRowIndices.visRowCharacter, (short)VisCellIndices.visCharacterColor).FormulaU = "RGB(0,0,0)";
                        shapeInfoText.get_CellsU("Fillforegnd").FormulaU = "RGB(255, 255, 255)";
                        shapeInfoText.get_CellsU("Geometry1.NoLine").FormulaU = "TRUE";
                        shapeInfoText.get_CellsU("Char.Size").FormulaU = "5 pt";
                        shapeInfoText.get_CellsU("Linecolor").FormulaU = "RGB(255,255,255)";
                        shapeInfoText.get_CellsSRC((short)VisSectionIndices.visSectionParagraph, (short)VisRowIndices.visRowParagraph, (short)VisCellIndices.visHorzAlign).FormulaU = "2"; //0 Left, 1 Center, 2 Right
                        shapeInfoText.FillStyle = "None";
                        shapes.Add(shapeInfoText);

                        double xCblInfo = minX + MmToInches(_blockWidth) + MmToInches(2);
                        double yCblInfo = minY + MmToInches(blockHeight) - MmToInches(addFirstLastSpace - 2) - (countOut * MmToInches(spaceHeight));
                        Shape shapeCblInfo = visApp.ActivePage.DrawRectangle(xCblInfo, yCblInfo - MmToInches(_cSize), xCblInfo + MmToInches(14), yCblInfo + MmToInches(_cSize));
                        shapeCblInfo.Text = correctedConnectorInfo;
                        shapeCblInfo.get_CellsSRC((short)VisSectionIndices.visSectionCharacter, (short)VisRowIndices.visRowCharacter, (short)VisCellIndices.visCharacterColor).FormulaU = "RGB(0,0,0)";
                        shapeCblInfo.get_CellsU("Fillforegnd").FormulaU = "RGB(255, 255, 255)";
                        shapeCblInfo.get_CellsU("Geometry1.NoLine").FormulaU = "TRUE";
                        shapeCblInfo.get_CellsU("Char.Size").FormulaU = "5 pt";
                        shapeCblInfo.get_CellsU("Linecolor").FormulaU = "RGB(255,255,255)";
                        shapeCblInfo.get_CellsSRC((short)VisSectionIndices.visSectionParagraph, (short)VisRowIndices.visRowParagraph, (short)VisCellIndices.visHorzAlign).FormulaU = "0"; //0 Left, 1 Center, 2 Right
                        shapeCblInfo.FillStyle = "None";
                        shapes.Add(shapeCblInfo);
                    }
                    // Advances to the next output row after each drawn line.
                    countOut++;
                }

            }


            // This is the block's horizontal centre. The manufacturer, model and power captions
            // are all 30 mm wide boxes centred on it, in 7 pt text with no outline.
            double xManufacturer = (minX + minX + MmToInches(CYROTRO.Properties.Settings.Default.BlockWidth)) / 2;
            // The manufacturer caption is a 3 mm tall box centred 2 mm below the top edge, so it
            // spans 0.5 mm to 3.5 mm below the top.
            double yManufacturer = minY + MmToInches(blockHeight - 2);
            Shape dvManufacturer = visApp.ActivePage.DrawRectangle(xManufacturer - MmToInches(15), yManufacturer - MmToInches(1.5), xManufacturer + MmToInches(15), yManufacturer + MmToInches(1.5));
            dvManufacturer.Text = dv.Manufacturer;
            dvManufacturer.get_CellsSRC((short)VisSectionIndices.visSectionCharacter, (short)VisRowIndices.visRowCharacter, (short)VisCellIndices.visCharacterColor).FormulaU = "RGB(0,0,0)";
            dvManufacturer.get_CellsU("Fillforegnd").FormulaU = "RGB(255, 255, 255)";
            dvManufacturer.get_CellsU("Geometry1.NoLine").FormulaU = "TRUE";
            dvManufacturer.get_CellsU("Char.Size").FormulaU = "7 pt";
            dvManufacturer.get_CellsU("Linecolor").FormulaU = "RGB(255,255,255)";
            dvManufacturer.FillStyle = "None";
            shapes.Add(dvManufacturer);

            // The model caption hangs under the same reference point, from 1 mm to spaceHeight
            // millimetres below it. With spaceHeight 5 it spans 3 mm to 7 mm below the top edge,
            // just under the manufacturer box.
            double xModel = (minX + minX + MmToInches(CYROTRO.Properties.Settings.Default.BlockWidth)) / 2;
            double yModel = minY + MmToInches(blockHeight - 2);
            Shape dvModel = visApp.ActivePage.DrawRectangle(xModel - MmToInches(15), yModel - MmToInches(spaceHeight), xModel + MmToInches(15), yModel - MmToInches(1));
            dvModel.Text = dv.Model;
            dvModel.get_CellsSRC((short)VisSectionIndices.visSectionCharacter, (short)VisRowIndices.visRowCharacter, (short)VisCellIndices.visCharacterColor).FormulaU = "RGB(0,0,0)";
            dvModel.get_CellsU("Fillforegnd").FormulaU = "RGB(255, 255, 255)";
            dvModel.get_CellsU("Geometry1.NoLine").FormulaU = "TRUE";
            dvModel.get_CellsU("Char.Size").FormulaU = "7 pt";
            dvModel.get_CellsU("Linecolor").FormulaU = "RGB(255,255,255)";
            dvModel.FillStyle = "None";
            shapes.Add(dvModel);

            // The power caption sits outside, under the block's bottom edge, from 1 mm to
            // spaceHeight millimetres below it, and shows dv.Power followed by " W".
            double xPower = (minX + minX + MmToInches(CYROTRO.Properties.Settings.Default.BlockWidth)) / 2;
            double yPower = minY;
            Shape dvPower = visApp.ActivePage.DrawRectangle(xPower - MmToInches(15), yPower - MmToInches(spaceHeight), xPower + MmToInches(15), yPower - MmToInches(1));
            dvPower.Text = dv.Power + " W";
            dvPower.get_CellsSRC((short)VisSectionIndices.visSectionCharacter, (short)VisRowIndices.visRowCharacter, (short)VisCellIndices.visCharacterColor).FormulaU = "RGB(0,0,0)";
            dvPower.get_CellsU("Fillforegnd").FormulaU = "RGB(255, 255, 255)";
            dvPower.get_CellsU("Geometry1.NoLine").FormulaU = "TRUE";
            dvPower.get_CellsU("Char.Size").FormulaU = "7 pt";
            dvPower.get_CellsU("Linecolor").FormulaU = "RGB(255,255,255)";
            dvPower.FillStyle = "None";
            shapes.Add(dvPower);

            // The window selection is cleared and then rebuilt from exactly the shapes in the
            // list, with flag 2 passed to Select for each shape, so Group receives only this
            // device's shapes.
            var selection = visApp.ActiveWindow.Selection;
            selection.DeselectAll();

            foreach (var shape in shapes)
            {
                selection.Select(shape, 2);
            }

            // Grouping turns the selected shapes into one group shape; the device data, the
            // options and the re-gluing below all work on this group.
            var group = selection.Group();



            // Device data is attached to the group as a whole, with the fixed values "Device" and
            // "Not Rack" passed alongside dv.
            GalririoItemsMethods.SetDeviceInfo(group, dv, "Device", "Not Rack");


            // The software option dialog opens only after the group exists, only on a fresh
            // placement and only when the device's SoftOptions is "Yes". Unlike hardware options,
            // the choice adds no connectors.
            if (!changeFilter)
            {
                if (dv.SoftOptions == "Yes")
                {
                    AADB.SoftOptions_wpf so = new AADB.SoftOptions_wpf(dv.Manufacturer, dv.Model);
                    so.ShowDialog();
                    selSoftOptions = so.GetSelectedOptions();
                }
            }

            // Data2 holds the chosen options: hardware option names joined by "???", then "|||",
            // then software options joined by "???". Hardware A and B with software C give
            // "A???B|||C", and no options at all give "|||". With changeFilter set, the options
            // string passed in is stored instead.
            string groupData2Text = "";

            if (!changeFilter)
            {
                List<string> hardOptionNames = selHardOptions.Select(x => x.OptName).ToList();

                groupData2Text += String.Join("???", hardOptionNames);
                groupData2Text += "|||";
                groupData2Text += String.Join("???", selSoftOptions);
            }
            else
            {
                groupData2Text = options;
            }

            group.Data2 = groupData2Text;

            // The group's bounds are used below to turn the stored connector positions and each
            // sub-shape's box into values that can be compared.
            double groupMinX, groupMinY, groupMaxX, groupMaxY;

            group.BoundingBox(1, out groupMinX,out groupMinY,out groupMaxX, out groupMaxY);

            // For each shape inside the group, this looks for a recorded connector whose stored
            // position matches the shape's box, then glues the connector's matching ends to that
            // shape.
            foreach (Shape shape in group.Shapes)
            {
                shape.BoundingBox(1, out double shape_minX, out double shape_minY, out double shape_maxX, out double shape_maxY);


                List<GluedConnector> last = new List<GluedConnector>();

                foreach(var connector in gluedList)
                {
                    // The stored Y1 is subtracted from the group's height to put it on the same
                    // footing as the sub-shape's lower bound before comparing.
                    double _minY = (groupMaxY - groupMinY) - connector.Y1;

                    // Both sides are rounded to five decimals so tiny floating-point differences
                    // do not block a match. The x test compares the shape's left bound, shifted by
                    // the group's left edge, with the connector's XForm plus X1.
                    if (Math.Round(groupMinX + shape_minX, 5) == Math.Round(connector.XForm + connector.X1, 5) && Math.Round(shape_minY, 5) == Math.Round(_minY, 5))
                    {
                        last.Add(connector);
                    }
                }
                // Only the first match is used; any further records matching the same shape are
                // ignored.
                if(last.Count > 0)
                {
                    // Any exception thrown while looking up or gluing this connector is caught,
                    // and the loop moves on to the next shape in the group.
                    try
                    {
                        // The connector is fetched from the page by its recorded ID, and its
                        // current begin and end points are read as numeric results in internal
                        // units.
                        var connector = visApp.ActivePage.Shapes[last.ElementAt(0).ID];
                        double _x1 = connector.get_CellsU("BeginX").ResultIU;
                        double _y1 = connector.get_CellsU("BeginY").ResultIU;
                        double _x2 = connector.get_CellsU("EndX").ResultIU;
                        double _y2 = connector.get_CellsU("EndY").ResultIU;

                        // These are the shape's end points in the same terms: its left and right
                        // bounds shifted by the group's left edge, with heights taken from the
                        // group's top minus the stored Y1 and Y2.
                        double x1 = shape_minX + groupMinX;
                        double y1 = groupMaxY - last.ElementAt(0).Y1;
                        double x2 = shape_maxX + groupMinX;
                        double y2 = groupMaxY - last.ElementAt(0).Y2;

                        // Each of the four checks compares one connector end with one end of the
                        // shape after rounding, and glues a matching end to the shape's
                        // corresponding end cell. More than one check can fire for the same
                        // connector.
                        if (Math.Round(_x2, 5) == Math.Round(x1, 5) && Math.Round(_y2, 5) == Math.Round(y1, 5) )
                        {
                            connector.get_CellsU("EndX").GlueTo(shape.get_CellsU("BeginX"));
                        }

                        if (Math.Round(_x1, 5) == Math.Round(x1, 5) && Math.Round(_y1, 5) == Math.Round(y1, 5))
                        {
                            // Before the begin point is glued, ObjType and GlueType are both set
                            // to 2 on the connector.
                            connector.get_CellsU("ObjType").FormulaU = "2";
                            connector.get_CellsU("GlueType").FormulaU = "2";
                            connector.get_CellsU("BeginX").GlueTo(shape.get_CellsU("BeginX"));
                        }

                        if (Math.Round(_x1, 5) == Math.Round(x2, 5) && Math.Round(_y1, 5) == Math.Round(y2, 5))
                        {
                            connector.get_CellsU("ObjType").FormulaU = "2";
                            connector.get_CellsU("GlueType").FormulaU = "2";
                            connector.get_CellsU("BeginX").GlueTo(shape.get_CellsU("EndX"));
                        }

                        if (Math.Round(_x2, 5) == Math.Round(x2, 5) && Math.Round(_y2, 5) == Math.Round(y2, 5))
                        {
                            connector.get_CellsU("ObjType").FormulaU = "2";
                            connector.get_CellsU("GlueType").FormulaU = "2";
                            connector.get_CellsU("EndX").GlueTo(shape.get_CellsU("EndX"));
                        }
                    }catch(Exception ex)
                    {
                        string xy = ex.Message;
                        continue;
                    }
                }
            }

            var shapeSelection = group.Shapes;
        }
    
        /// <summary>
        /// Redraws a device in place of the shape currently selected in the active window. It uses
        /// connector lists given as ConnectorInfo items and an options string that is stored
        /// unchanged. No dialogs are shown, and this code assigns nothing to dv. The new block
        /// takes the old position as its lower-left corner, and no connectors are re-glued
        /// afterwards.
        /// </summary>
        public DrawDeviceReplace(Device dv, List<ConnectorInfo> listInsCI, List<ConnectorInfo> listOutsCO, string _options)
        {
            var visApp = m_getVisio();

            var doc = visApp.ActiveDocument;

            _blockWidth = CYROTRO.Properties.Settings.Default.BlockWidth;

            List<HardOption> options = new List<HardOption>();
            List<string> selSoftOptions = new List<string>();

            visApp.ActiveWindow.Activate();

            Selection selectedShapes = visApp.ActiveWindow.Selection;

            // The selection's bounding box gives the fallback position; only its lower-left x and
            // y are used from here on.
            selectedShapes.BoundingBox(1, out double x, out double y, out var a, out double b);

            var s = selectedShapes.PrimaryItem;
            // If GetOldBlock returns a block for the selected shape, its body position replaces
            // the selection corner as the anchor for the new block.
            if (GUI.AadbReplaceDevicesMethods.GetOldBlock(s, visApp.ActivePage, out double bodyX, out double bodyY, out _) != null)
            {
                x = bodyX;
                y = bodyY;
            }
            // The old shape is deleted before anything new is drawn, which is why its position had
            // to be read first.
            s.Delete();

            Microsoft.Office.Interop.Visio.Layers layers = visApp.ActivePage.Layers;

            List<string> listLayers = AddLayers();

            // The same layers as in the first constructor, added before the outline or any
            // connector line is filed under one.
            foreach (string layer in listLayers)
            {
                layers.Add(layer);
            }


            // Each ConnectorInfo is wrapped in a new Connector in the same order, and that order
            // decides the row order down each edge.
            List<Connector> listIns = new List<Connector>();
            foreach (ConnectorInfo item in listInsCI)
            {
                listIns.Add(new Connector(item));
            }

            List<Connector> listOuts = new List<Connector>();
            foreach (ConnectorInfo item in listOutsCO)
            {
                listOuts.Add(new Connector(item));
            }

            // Height in millimetres, computed the same way as in the first constructor from both
            // lists together.
            double blockHeight = BlockCalculations.BlockHeight(listIns, listOuts);

            double spaceHeight = CYROTRO.Properties.Settings.Default.SpaceHeight;
            // The same first-row offset as in the first constructor: spaceHeight - 4 when
            // AddFirstLastSpace is on, otherwise 0, plus 8 mm.
            double addFirstLastSpace = CYROTRO.Properties.Settings.Default.AddFirstLastSpace == true ? spaceHeight - 4.0 : 0;
            addFirstLastSpace += 2.0 + 6.0; // Padding top and bottom


            List<Shape> shapes = new List<Shape>() { };

            // Here y is used directly as the bottom edge, with no bh adjustment. A taller or
            // shorter replacement therefore grows or shrinks upward from the old bottom.
            Shape block = visApp.ActivePage.DrawRectangle(x, y, x + MmToInches(CYROTRO.Properties.Settings.Default.BlockWidth), y + MmToInches(blockHeight));

            shapes.Add(block);

            layers["Device_Border"].Add(block, 1);

            block.get_CellsSRC((short)VisSectionIndices.visSectionCharacter, (short)VisRowIndices.visRowCharacter, (short)VisCellIndices.visCharacterColor).FormulaU = "RGB(0,0,0)";
            block.get_CellsU("Fillforegnd").FormulaU = "RGB(255, 255, 255)";

            // The sysname band again spans 1 mm to 4 mm above the top edge, in 12 pt text, and is
            // sent behind the other shapes.
            Shape shapeSysname = visApp.ActivePage.DrawRectangle(x, y + MmToInches(blockHeight + 1), x + MmToInches(CYROTRO.Properties.Settings.Default.BlockWidth), y + MmToInches(blockHeight + 4));
            shapeSysname.get_CellsSRC((short)VisSectionIndices.visSectionCharacter, (short)VisRowIndices.visRowCharacter, (short)VisCellIndices.visCharacterColor).FormulaU = "RGB(0,0,0)";
            shapeSysname.get_CellsU("Fillforegnd").FormulaU = "RGB(255, 255, 255)";
            shapeSysname.get_CellsU("Geometry1.NoLine").FormulaU = "TRUE";
            shapeSysname.get_CellsU("Char.Size").FormulaU = "12 pt";
            shapeSysname.get_CellsU("Linecolor").FormulaU = "RGB(255,255,255)";
            shapeSysname.FillStyle = "None";
            shapeSysname.Text = dv.Sysname;
            shapeSysname.SendToBack();
            shapes.Add(shapeSysname);

            block.get_CellsU("Linecolor").FormulaU = "RGB(0,0,0)";
            block.FillStyle = "None";

            // The rows and labels below follow the same layout as the first constructor, with x
            // and y in place of minX and minY, and spacer entries again consume a row.
            int countIn = 0;
            for (int j = 0; j < listIns.Count; j++)
            {
                Connector conn = listIns.ElementAt(j);

                if (conn.Description == "SPACE" && conn.ConnectorInfo == "SPACE")
                {
                    countIn++;
                    continue;
                }

                for (int i = 0; i < Convert.ToInt32(conn.Quantity); i++)
                {

                    double x1 = x - (MmToInches(_connectorLength));
                    double y1 = y + MmToInches(blockHeight) - MmToInches(addFirstLastSpace) - (countIn * MmToInches(spaceHeight));
                    double x2 = x;
                    double y2 = y + MmToInches(blockHeight) - MmToInches(addFirstLastSpace) - (countIn * MmToInches(spaceHeight));

                    Shape connectorLine = visApp.ActivePage.DrawLine(x1, y1, x2, y2);
                    // The connection point at the line's outer left end is added before the line's
                    // weight, order and layer are set.
                    short connectorRow = connectorLine.AddRow((short)VisSectionIndices.visSectionConnectionPts, (short)VisRowIndices.visRowLast, (short)VisRowTags.visTagDefault);
                    connectorLine.get_CellsSRC((short)VisSectionIndices.visSectionConnectionPts, connectorRow, (short)VisCellIndices.visX).Formula = "0";
                    connectorLine.get_CellsSRC((short)VisSectionIndices.visSectionConnectionPts, connectorRow, (short)VisCellIndices.visY).Formula = "Height*0.5";
                    connectorLine.get_CellsU("LineWeight").Formula = "0.25 pt";
                    connectorLine.BringToFront();
                    layers[conn.Layer].Add(connectorLine, 1);
                    connectorLine.get_CellsU("Linecolor").FormulaU = "RGB(0,0,0)";

                    shapes.Add(connectorLine);

                    //Info Text
                    if (Convert.ToInt32(conn.Quantity) > 1)
                    {
                        // Numbered labels work as before: a blank Description becomes "-" on the
                        // Connector, and the index i + 1 is padded to two digits.
                        string correctedConnectorInfo = string.IsNullOrWhiteSpace(conn.ConnectorInfo) ? "-" : conn.ConnectorInfo;
                        conn.Description = string.IsNullOrWhiteSpace(conn.Description) ? "-" : conn.Description;
                        string connInfoText = conn.Description + " " + (i + 1).ToString("D2");

                        double xInfoText = x + MmToInches(1);
                        double yInfoText = y + MmToInches(blockHeight) - MmToInches(addFirstLastSpace) - (countIn * MmToInches(spaceHeight));
                        Shape shapeInfoText = visApp.ActivePage.DrawRectangle(xInfoText, yInfoText - MmToInches(_dSize), xInfoText + MmToInches(14), yInfoText + MmToInches(_dSize));
                        shapeInfoText.Text = connInfoText;
                        shapeInfoText.get_CellsSRC((short)VisSectionIndices.visSectionCharacter, (short)VisRowIndices.visRowCharacter, (short)VisCellIndices.visCharacterColor).FormulaU = "RGB(0,0,0)";
                        shapeInfoText.get_CellsU("Fillforegnd").FormulaU = "RGB(255, 255, 255)";
                        shapeInfoText.get_CellsU("Geometry1.NoLine").FormulaU = "TRUE";
                        shapeInfoText.get_CellsU("Char.Size").FormulaU = "5 pt";
                        shapeInfoText.get_CellsU("Linecolor").FormulaU = "RGB(255,255,255)";
                        shapeInfoText.get_CellsSRC((short)VisSectionIndices.visSectionParagraph, (short)VisRowIndices.visRowParagraph, (short)VisCellIndices.visHorzAlign).FormulaU = "0"; //0 Left, 1 Center, 2 Right
                        shapeInfoText.FillStyle = "None";
                        shapes.Add(shapeInfoText);

                        // The cable info box again lies 2 mm to 16 mm left of the block, 2 mm
                        // above the row, with right-aligned text.
                        double xCblInfo = x - MmToInches(2);
                        double yCblInfo = y + MmToInches(blockHeight) - MmToInches(addFirstLastSpace - 2) - (countIn * MmToInches(spaceHeight));
                        Shape shapeCblInfo = visApp.ActivePage.DrawRectangle(xCblInfo, yCblInfo - MmToInches(_cSize), xCblInfo - MmToInches(14), yCblInfo + MmToInches(_cSize));
                        shapeCblInfo.Text = correctedConnectorInfo;
                        shapeCblInfo.get_CellsSRC((short)VisSectionIndices.visSectionCharacter, (short)VisRowIndices.visRowCharacter, (short)VisCellIndices.visCharacterColor).FormulaU = "RGB(0,0,0)";
                        shapeCblInfo.get_CellsU("Fillforegnd").FormulaU = "RGB(255, 255, 255)";
                        shapeCblInfo.get_CellsU("Geometry1.NoLine").FormulaU = "TRUE";
                        shapeCblInfo.get_CellsU("Char.Size").FormulaU = "5 pt";
                        shapeCblInfo.get_CellsU("Linecolor").FormulaU = "RGB(255,255,255)";
                        shapeCblInfo.get_CellsSRC((short)VisSectionIndices.visSectionParagraph, (short)VisRowIndices.visRowParagraph, (short)VisCellIndices.visHorzAlign).FormulaU = "2"; //0 Left, 1 Center, 2 Right
                        shapeCblInfo.FillStyle = "None";
                        shapes.Add(shapeCblInfo);
                    }
                    else
                    {

                        // A single input shows Description alone in its inner box, with the cable
                        // info box drawn the same way as for numbered inputs.
                        string correctedConnectorInfo = string.IsNullOrWhiteSpace(conn.ConnectorInfo) ? "-" : conn.ConnectorInfo;
                        conn.Description = string.IsNullOrWhiteSpace(conn.Description) ? "-" : conn.Description;
                        string connInfoText = conn.Description + " " + (i + 1).ToString("D2");

                        double xInfoText = x + MmToInches(1);
                        double yInfoText = y + MmToInches(blockHeight) - MmToInches(addFirstLastSpace) - (countIn * MmToInches(spaceHeight));
                        Shape shapeInfoText = visApp.ActivePage.DrawRectangle(xInfoText, yInfoText - MmToInches(_dSize), xInfoText + MmToInches(14), yInfoText + MmToInches(_dSize));
                        shapeInfoText.Text = conn.Description;
                        shapeInfoText.get_CellsSRC((short)VisSectionIndices.visSectionCharacter, (short)VisRowIndices.visRowCharacter, (short)VisCellIndices.visCharacterColor).FormulaU = "RGB(0,0,0)";
                        shapeInfoText.get_CellsU("Fillforegnd").FormulaU = "RGB(255, 255, 255)";
                        shapeInfoText.get_CellsU("Geometry1.NoLine").FormulaU = "TRUE";
                        shapeInfoText.get_CellsU("Char.Size").FormulaU = "5 pt";
                        shapeInfoText.get_CellsU("Linecolor").FormulaU = "RGB(255,255,255)";
                        shapeInfoText.get_CellsSRC((short)VisSectionIndices.visSectionParagraph, (short)VisRowIndices.visRowParagraph, (short)VisCellIndices.visHorzAlign).FormulaU = "0"; //0 Left, 1 Center, 2 Right
                        shapeInfoText.FillStyle = "None";
                        shapes.Add(shapeInfoText);

                        double xCblInfo = x - MmToInches(2);
                        double yCblInfo = y + MmToInches(blockHeight) - MmToInches(addFirstLastSpace - 2) - (countIn * MmToInches(spaceHeight));
                        Shape shapeCblInfo = visApp.ActivePage.DrawRectangle(xCblInfo, yCblInfo - MmToInches(_cSize), xCblInfo - MmToInches(14), yCblInfo + MmToInches(_cSize));
                        shapeCblInfo.Text = correctedConnectorInfo;
                        shapeCblInfo.get_CellsSRC((short)VisSectionIndices.visSectionCharacter, (short)VisRowIndices.visRowCharacter, (short)VisCellIndices.visCharacterColor).FormulaU = "RGB(0,0,0)";
                        shapeCblInfo.get_CellsU("Fillforegnd").FormulaU = "RGB(255, 255, 255)";
                        shapeCblInfo.get_CellsU("Geometry1.NoLine").FormulaU = "TRUE";
                        shapeCblInfo.get_CellsU("Char.Size").FormulaU = "5 pt";
                        shapeCblInfo.get_CellsU("Linecolor").FormulaU = "RGB(255,255,255)";
                        shapeCblInfo.get_CellsSRC((short)VisSectionIndices.visSectionParagraph, (short)VisRowIndices.visRowParagraph, (short)VisCellIndices.visHorzAlign).FormulaU = "2"; //0 Left, 1 Center, 2 Right
                        shapeCblInfo.FillStyle = "None";
                        shapes.Add(shapeCblInfo);

                    }

                    // Moves to the next input row after each drawn line.
                    countIn++;
                }

            }

            // Output rows are counted separately and start again at the first row below the top
            // offset.
            int countOut = 0;
            for (int j = 0; j < listOuts.Count; j++)
            {
                Connector conn = listOuts.ElementAt(j);

                if (conn.Description == "SPACE" && conn.ConnectorInfo == "SPACE")
                {
                    countOut++;
                    continue;
                }

                for (int i = 0; i < Convert.ToInt32(conn.Quantity); i++)
                {

                    // The output stub starts at the right edge, x plus _blockWidth, and extends
                    // _connectorLength millimetres outward.
                    double x1 = x + MmToInches(_blockWidth);
                    double y1 = y + MmToInches(blockHeight) - MmToInches(addFirstLastSpace) - (countOut * MmToInches(spaceHeight));
                    double x2 = x + MmToInches(_blockWidth) + MmToInches(_connectorLength);
                    double y2 = y + MmToInches(blockHeight) - MmToInches(addFirstLastSpace) - (countOut * MmToInches(spaceHeight));

                    Shape connectorLine = visApp.ActivePage.DrawLine(x1, y1, x2, y2);
                    connectorLine.get_CellsU("Linecolor").FormulaU = "RGB(0,0,0)";
                    connectorLine.get_CellsU("LineWeight").Formula = "0.25 pt";
                    // This connection point sits at X = Width, the line's outer right end.
                    short connectorRow = connectorLine.AddRow((short)VisSectionIndices.visSectionConnectionPts, (short)VisRowIndices.visRowLast, (short)VisRowTags.visTagDefault);
                    connectorLine.get_CellsSRC((short)VisSectionIndices.visSectionConnectionPts, connectorRow, (short)VisCellIndices.visX).Formula = "Width";
                    connectorLine.get_CellsSRC((short)VisSectionIndices.visSectionConnectionPts, connectorRow, (short)VisCellIndices.visY).Formula = "Height*0.5";

                    layers[conn.Layer].Add(connectorLine, 1);

                    shapes.Add(connectorLine);

                    //Info Text
                    if (Convert.ToInt32(conn.Quantity) > 1)
                    {
                        // The output labels mirror the inputs: the description box is
                        // right-aligned and ends 1 mm inside the right edge, and the cable box is
                        // left-aligned and starts 2 mm outside.
                        string correctedConnectorInfo = string.IsNullOrWhiteSpace(conn.ConnectorInfo) ? "-" : conn.ConnectorInfo;
                        conn.Description = string.IsNullOrWhiteSpace(conn.Description) ? "-" : conn.Description;
                        string connInfoText = conn.Description + " " + (i + 1).ToString("D2");

                        double xInfoText = x + MmToInches(_blockWidth) - MmToInches(1);
                        double yInfoText = y + MmToInches(blockHeight) - MmToInches(addFirstLastSpace) - (countOut * MmToInches(spaceHeight));
                        Shape shapeInfoText = visApp.ActivePage.DrawRectangle(xInfoText - MmToInches(14), yInfoText - MmToInches(_dSize), xInfoText, yInfoText + MmToInches(_dSize));
                        shapeInfoText.Text = connInfoText;
                        shapeInfoText.get_CellsSRC((short)VisSectionIndices.visSectionCharacter, (short)VisRowIndices.visRowCharacter, (short)VisCellIndices.visCharacterColor).FormulaU = "RGB(0,0,0)";
                        shapeInfoText.get_CellsU("Fillforegnd").FormulaU = "RGB(255, 255, 255)";
                        shapeInfoText.get_CellsU("Geometry1.NoLine").FormulaU = "TRUE";
                        shapeInfoText.get_CellsU("Char.Size").FormulaU = "5 pt";
                        shapeInfoText.get_CellsU("Linecolor").FormulaU = "RGB(255,255,255)";
                        shapeInfoText.get_CellsSRC((short)VisSectionIndices.visSectionParagraph, (short)VisRowIndices.visRowParagraph, (short)VisCellIndices.visHorzAlign).FormulaU = "2"; //0 Left, 1 Center, 2 Right
                        shapeInfoText.FillStyle = "None";
                        shapes.Add(shapeInfoText);

                        double xCblInfo = x + MmToInches(_blockWidth) + MmToInches(2);
                        double yCblInfo = y + MmToInches(blockHeight) - MmToInches(addFirstLastSpace - 2) - (countOut * MmToInches(spaceHeight));
                        Shape shapeCblInfo = visApp.ActivePage.DrawRectangle(xCblInfo, yCblInfo - MmToInches(_cSize), xCblInfo + MmToInches(14), yCblInfo + MmToInches(_cSize));
                        shapeCblInfo.Text = correctedConnectorInfo;
                        shapeCblInfo.get_CellsSRC((short)VisSectionIndices.visSectionCharacter, (short)VisRowIndices.visRowCharacter, (short)VisCellIndices.visCharacterColor).FormulaU = "RGB(0,0,0)";
                        shapeCblInfo.get_CellsU("Fillforegnd").FormulaU = "RGB(255, 255, 255)";
                        shapeCblInfo.get_CellsU("Geometry1.NoLine").FormulaU = "TRUE";
                        shapeCblInfo.get_CellsU("Char.Size").FormulaU = "5 pt";
                        shapeCblInfo.get_CellsU("Linecolor").FormulaU = "RGB(255,255,255)";
                        shapeCblInfo.get_CellsSRC((short)VisSectionIndices.visSectionParagraph, (short)VisRowIndices.visRowParagraph, (short)VisCellIndices.visHorzAlign).FormulaU = "0"; //0 Left, 1 Center, 2 Right
                        shapeCblInfo.FillStyle = "None";
                        shapes.Add(shapeCblInfo);
                    }
                    else
                    {
                        // A single output shows Description alone after the blank-to-"-"
                        // replacement.
                        string correctedConnectorInfo = string.IsNullOrWhiteSpace(conn.ConnectorInfo) ? "-" : conn.ConnectorInfo;
                        conn.Description = string.IsNullOrWhiteSpace(conn.Description) ? "-" : conn.Description;

                        double xInfoText = x + MmToInches(_blockWidth) - MmToInches(1);
                        double yInfoText = y + MmToInches(blockHeight) - MmToInches(addFirstLastSpace) - (countOut * MmToInches(spaceHeight));
                        Shape shapeInfoText = visApp.ActivePage.DrawRectangle(xInfoText - MmToInches(14), yInfoText - MmToInches(_dSize), xInfoText, yInfoText + MmToInches(_dSize));
                        shapeInfoText.Text = conn.Description;
                        shapeInfoText.get_CellsSRC((short)VisSectionIndices.visSectionCharacter, (short)VisRowIndices.visRowCharacter, (short)VisCellIndices.visCharacterColor).FormulaU = "RGB(0,0,0)";
                        shapeInfoText.get_CellsU("Fillforegnd").FormulaU = "RGB(255, 255, 255)";
                        shapeInfoText.get_CellsU("Geometry1.NoLine").FormulaU = "TRUE";
                        shapeInfoText.get_CellsU("Char.Size").FormulaU = "5 pt";
                        shapeInfoText.get_CellsU("Linecolor").FormulaU = "RGB(255,255,255)";
                        shapeInfoText.get_CellsSRC((short)VisSectionIndices.visSectionParagraph, (short)VisRowIndices.visRowParagraph, (short)VisCellIndices.visHorzAlign).FormulaU = "2"; //0 Left, 1 Center, 2 Right
                        shapeInfoText.FillStyle = "None";
                        shapes.Add(shapeInfoText);

                        double xCblInfo = x + MmToInches(_blockWidth) + MmToInches(2);
                        double yCblInfo = y + MmToInches(blockHeight) - MmToInches(addFirstLastSpace - 2) - (countOut * MmToInches(spaceHeight));
                        Shape shapeCblInfo = visApp.ActivePage.DrawRectangle(xCblInfo, yCblInfo - MmToInches(_cSize), xCblInfo + MmToInches(14), yCblInfo + MmToInches(_cSize));
                        shapeCblInfo.Text = correctedConnectorInfo;
                        shapeCblInfo.get_CellsSRC((short)VisSectionIndices.visSectionCharacter, (short)VisRowIndices.visRowCharacter, (short)VisCellIndices.visCharacterColor).FormulaU = "RGB(0,0,0)";
                        shapeCblInfo.get_CellsU("Fillforegnd").FormulaU = "RGB(255, 255, 255)";
                        shapeCblInfo.get_CellsU("Geometry1.NoLine").FormulaU = "TRUE";
                        shapeCblInfo.get_CellsU("Char.Size").FormulaU = "5 pt";
                        shapeCblInfo.get_CellsU("Linecolor").FormulaU = "RGB(255,255,255)";
                        shapeCblInfo.get_CellsSRC((short)VisSectionIndices.visSectionParagraph, (short)VisRowIndices.visRowParagraph, (short)VisCellIndices.visHorzAlign).FormulaU = "0"; //0 Left, 1 Center, 2 Right
                        shapeCblInfo.FillStyle = "None";
                        shapes.Add(shapeCblInfo);
                    }
                    countOut++;
                }

            }


            // The manufacturer, model and power captions use the same 30 mm boxes centred on the
            // block, placed relative to the top edge and the bottom edge y.
            double xManufacturer = (x + x + MmToInches(CYROTRO.Properties.Settings.Default.BlockWidth)) / 2;
            double yManufacturer = y + MmToInches(blockHeight - 2);
            Shape dvManufacturer = visApp.ActivePage.DrawRectangle(xManufacturer - MmToInches(15), yManufacturer - MmToInches(1.5), xManufacturer + MmToInches(15), yManufacturer + MmToInches(1.5));
            dvManufacturer.Text = dv.Manufacturer;
            dvManufacturer.get_CellsSRC((short)VisSectionIndices.visSectionCharacter, (short)VisRowIndices.visRowCharacter, (short)VisCellIndices.visCharacterColor).FormulaU = "RGB(0,0,0)";
            dvManufacturer.get_CellsU("Fillforegnd").FormulaU = "RGB(255, 255, 255)";
            dvManufacturer.get_CellsU("Geometry1.NoLine").FormulaU = "TRUE";
            dvManufacturer.get_CellsU("Char.Size").FormulaU = "7 pt";
            dvManufacturer.get_CellsU("Linecolor").FormulaU = "RGB(255,255,255)";
            dvManufacturer.FillStyle = "None";
            shapes.Add(dvManufacturer);

            double xModel = (x + x + MmToInches(CYROTRO.Properties.Settings.Default.BlockWidth)) / 2;
            double yModel = y + MmToInches(blockHeight - 2);
            Shape dvModel = visApp.ActivePage.DrawRectangle(xModel - MmToInches(15), yModel - MmToInches(spaceHeight), xModel + MmToInches(15), yModel - MmToInches(1));
            dvModel.Text = dv.Model;
            dvModel.get_CellsSRC((short)VisSectionIndices.visSectionCharacter, (short)VisRowIndices.visRowCharacter, (short)VisCellIndices.visCharacterColor).FormulaU = "RGB(0,0,0)";
            dvModel.get_CellsU("Fillforegnd").FormulaU = "RGB(255, 255, 255)";
            dvModel.get_CellsU("Geometry1.NoLine").FormulaU = "TRUE";
            dvModel.get_CellsU("Char.Size").FormulaU = "7 pt";
            dvModel.get_CellsU("Linecolor").FormulaU = "RGB(255,255,255)";
            dvModel.FillStyle = "None";
            shapes.Add(dvModel);

            double xPower = (x + x + MmToInches(CYROTRO.Properties.Settings.Default.BlockWidth)) / 2;
            double yPower = y;
            Shape dvPower = visApp.ActivePage.DrawRectangle(xPower - MmToInches(15), yPower - MmToInches(spaceHeight), xPower + MmToInches(15), yPower - MmToInches(1));
            dvPower.Text = dv.Power + " W";
            dvPower.get_CellsSRC((short)VisSectionIndices.visSectionCharacter, (short)VisRowIndices.visRowCharacter, (short)VisCellIndices.visCharacterColor).FormulaU = "RGB(0,0,0)";
            dvPower.get_CellsU("Fillforegnd").FormulaU = "RGB(255, 255, 255)";
            dvPower.get_CellsU("Geometry1.NoLine").FormulaU = "TRUE";
            dvPower.get_CellsU("Char.Size").FormulaU = "7 pt";
            dvPower.get_CellsU("Linecolor").FormulaU = "RGB(255,255,255)";
            dvPower.FillStyle = "None";
            shapes.Add(dvPower);

            // The selection is rebuilt from exactly the listed shapes and grouped, as in the first
            // constructor.
            var selection = visApp.ActiveWindow.Selection;
            selection.DeselectAll();

            foreach (var shape in shapes)
            {
                selection.Select(shape, 2);
            }

            var group = selection.Group();



            // Device data is attached to the new group with the same fixed "Device" and "Not Rack"
            // values.
            GalririoItemsMethods.SetDeviceInfo(group, dv, "Device", "Not Rack");

            // The options string is stored exactly as given; nothing is rebuilt from hardware or
            // software option choices.
            group.Data2 = _options;
        }

        /// <summary>
        /// Returns the running Visio Application found through its ProgID. GetActiveObject does not
        /// start Visio, so with no running instance the call throws instead of returning.
        /// </summary>
        private Application m_getVisio()
        {
            return (Application)Marshal.GetActiveObject(VisioAppID);
        }
    }
}
