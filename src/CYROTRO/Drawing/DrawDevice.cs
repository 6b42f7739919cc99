/*
 * Draws one device as a grouped block on the active page of a running Visio instance. The block
 * has an outlined rectangle, a system-name caption above it, and a short stub line per input on
 * the left and per output on the right. Each stub has a label inside the block and a connector
 * label outside it, and manufacturer, model and power captions complete the block. The three
 * constructors differ in where the block's position comes from (passed coordinates, or the
 * bounding box of the selected shape, which is deleted) and where connectors come from (parsed
 * from the device's INs and OUTs, or given as ConnectorInfo lists). Layer names from AddLayers are
 * added to the page before any shape is assigned to a layer. Every drawn shape is collected in one
 * list, grouped at the end and tagged through SetDeviceInfo, and an options string is written to
 * the group's Data2; all lengths are millimetres converted to inches.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.Office.Interop.Visio;
using System.Runtime.InteropServices;
using static CYROTRO.Additional.AvicadItemsViewModel;
using CYROTRO.Additional;
using CYROTRO.Properties;
using CYROTRO.GUI;
using CYROTRO.SHARED;

namespace CYROTRO.Drawing
{
    /// <summary>
    /// An instance keeps nothing of the drawing except the success flag read through GetResult; the
    /// fields below are size constants shared by the three constructors.
    /// </summary>
    internal class DrawDevice
    {
        /// <summary>
        /// Half-height in millimetres of each description label inside the block: the label spans
        /// 1.5 mm above and below its stub line, 3 mm in all, so its text stays centred on the
        /// line.
        /// </summary>
        double _dSize = 1.5;
        /// <summary>
        /// Half-height in millimetres of each connector-info label outside the block; with 1 mm
        /// either side the label is 2 mm tall, and the addSpace - 2 term lifts its centre 2 mm
        /// above the stub so the text sits over the line rather than on it.
        /// </summary>
        double _cSize = 1;
        /// <summary>
        /// ProgID that m_getVisio hands to Marshal.GetActiveObject to reach a Visio instance that
        /// is already running; nothing here starts one.
        /// </summary>
        private const string VisioAppID = "visio.application";
        /// <summary>
        /// Length in millimetres of each stub line: inputs run from 6 mm left of the block to its
        /// left edge, outputs from the right edge to 6 mm beyond it.
        /// </summary>
        double _connectorLength = 6;
        /// <summary>
        /// Block width in millimetres, used for the right-hand positions of output stubs and
        /// labels; each constructor overwrites it from the BlockWidth setting before drawing, so
        /// the initial 32 is replaced before any use.
        /// </summary>
        double _blockWidth = 32;
        /// <summary>
        /// Set to true only by the constructor that takes its position from the selection, and only
        /// after it has stored the options on the group; its cancel path returns earlier and leaves
        /// it false.
        /// </summary>
        bool setSuccessful = false;
        /// <summary>
        /// Turns millimetres into the inches Visio uses for page coordinates, at 25.4 mm per inch;
        /// the default 32 mm block width becomes about 1.26 in and the 6 mm stub about 0.236 in.
        /// </summary>
        double MmToInches(double value)
        {
            return value / 25.4;
        }
        /// <summary>
        /// Full path of a plain-text file listing extra layer names, one per line; AddLayers
        /// creates it empty when it is absent. The field is public and not readonly, so other code
        /// can point it elsewhere before AddLayers runs.
        /// </summary>
        public static string _layersPath = @"C:\Users\Public\SharedLibrary\Settings\Layers.txt";
        /// <summary>
        /// Folder holding the layer file; it has to be the directory part of _layersPath, because
        /// AddLayers creates this folder and then creates the file by its full path, which would
        /// fail if the two disagreed.
        /// </summary>
        public static string _layersFolderPath = @"C:\Users\Public\SharedLibrary\Settings\";
        /// <summary>
        /// Returns the layer names a drawn device needs: 15 fixed names in a fixed order, then
        /// every line of the layer file except empty or single-space lines, in file order. Names
        /// are not deduplicated, so a line repeating a fixed name or another line appears twice and
        /// reaches Layers.Add twice. The file system is touched on every call.
        /// </summary>
        public static List<string> AddLayers()
        {
            List<string> layerNames = new List<string>();
            layerNames.Add("Device_Border");
            layerNames.Add("VideoA");
            layerNames.Add("VideoD");
            layerNames.Add("AudioA");
            layerNames.Add("AudioD");
            layerNames.Add("LAN");
            layerNames.Add("CTRL");
            layerNames.Add("PWR");
            layerNames.Add("Sync");
            layerNames.Add("Fibre");
            layerNames.Add("Data");
            layerNames.Add("PoE");
            layerNames.Add("RF");
            layerNames.Add("Hybrid");
            layerNames.Add("Intercom");
            // Creating the folder first lets File.Create below succeed on a machine where this
            // settings folder has never existed.
            if (!Directory.Exists(_layersFolderPath))
                Directory.CreateDirectory(_layersFolderPath);
            // A missing file is created empty and its stream closed at once; File.Create keeps the
            // file open and unshared, so without the Close the ReadAllLines call below would fail
            // on a file in use.
            if (!File.Exists(_layersPath))
            {
                var myFile = File.Create(_layersPath);
                myFile.Close();
            }

            // An empty file yields no lines, so the result is then just the 15 fixed names.
            string[] lines = File.ReadAllLines(_layersPath);
            foreach (var line in lines)
            {
                // Only a line that is empty or exactly one space is skipped; a line of two spaces
                // or a tab is kept, and no name is trimmed, so surrounding spaces become part of
                // the layer name.
                if (line == " " || line == "")
                    continue;
                try
                {
                    layerNames.Add(line);
                }
                catch { }
            }

            return layerNames;
        }
        /// <summary>
        /// Draws a device block whose left edge is at minX and whose top edge is at maxY, in page
        /// inches. Unless changeFilter is set, it first asks for the system name, then offers hard
        /// options that extend dv.INs and dv.OUTs, and after drawing offers soft options. With
        /// changeFilter set, all three dialogs are skipped, dv is drawn as given and the options
        /// argument is stored on the group unchanged.
        /// </summary>
        public DrawDevice(Additional.Device dv, List<string> typesOfSignal, bool changeFilter, List<string> hoListCF, List<string> soListCF, double minX, double maxY, string options)
        {
            var visioApplication = m_getVisio();
            var vDoc = visioApplication.ActiveDocument;
            var myHardOptions = new List<HardOption>();
            var mySoftOptions = new List<string>();
            // The system-name dialog runs before any layer or shape is created, so cancelling it
            // leaves nothing new drawn.
            if (!changeFilter)
            {
                var sysnameInput = new EnterSysname(dv.Sysname, visioApplication.ActivePage);
                sysnameInput.ShowDialog();
                if (sysnameInput.DialogResult != true)
                {
                    // Any dialog result other than true deletes the shape that is primary in the
                    // active selection and ends construction, so the caller gets an object with no
                    // block drawn.
                    visioApplication.ActiveWindow.Selection.PrimaryItem.Delete();
                    return;
                }
                dv.Sysname = sysnameInput.GetSysname();
            }
            // Reactivates the drawing window after the modal dialog; the grouping at the end goes
            // through this window's selection.
            visioApplication.ActiveWindow.Activate();
            var vSelection = visioApplication.ActiveWindow.Selection;
            var layers = visioApplication.ActivePage.Layers;
            var layersNames = AddLayers();
            // Width and the local spaceHeight both come from user settings, so block width and row
            // pitch can differ between drawings; spaceHeight is in millimetres like every other
            // length here.
            _blockWidth = Properties.Settings.Default.BlockWidth;
            var spaceHeight = Properties.Settings.Default.SpaceHeight;
            // Every name from AddLayers is added to the page before drawing, because the code
            // below looks layers up by name for the outline and for each connector's Layer.
            foreach (var layer in layersNames)
            {
                layers.Add(layer);
            }

            if (!changeFilter)
            {
                // Hard options apply only when the device is marked "Yes"; they are merged before
                // GetConnectors below, because the extra inputs and outputs change both the
                // connector lists and the block height derived from them.
                if (dv.HardOptions == "Yes")
                {
                    // The dialog is opened for this manufacturer and model, and its selection is
                    // read after it closes whether or not anything was picked.
                    var hardOptionsInput = new AADB.HardOptions_wpf(dv.Manufacturer, dv.Model);
                    hardOptionsInput.ShowDialog();
                    myHardOptions = hardOptionsInput.GetSelectedOptions();
                    if (myHardOptions.Count > 0)
                    {
                        foreach (var option in myHardOptions)
                        {
                            if (option.INs != "No")
                            {
                                // "No" marks an empty list. Each option's INs are appended after a
                                // backslash, or replace "No": starting from "No", options with INs
                                // "A" and then "B" leave dv.INs as "A\B". OUTs follow the same
                                // rule, and an option whose field is "No" adds nothing. The merge
                                // changes dv itself, so the caller's device keeps the longer
                                // lists.
                                if (dv.INs != "No") dv.INs += @"\" + option.INs; else dv.INs = option.INs;
                            }
                            if (option.OUTs != "No")
                            {
                                if (dv.OUTs != "No") dv.OUTs += @"\" + option.OUTs; else dv.OUTs = option.OUTs;
                            }
                        }
                    }
                }
            }
            // Both sides are parsed with the same signal-type list, and connectorHeight, in
            // millimetres, is the block height computed from both resulting lists; every vertical
            // position below is derived from it.
            var visIn = BlockCalculations.GetConnectors(dv.INs, typesOfSignal);
            var visOut = BlockCalculations.GetConnectors(dv.OUTs, typesOfSignal);
            var connectorHeight = BlockCalculations.BlockHeight(visIn, visOut);

            // addSpace is the distance in millimetres from the block's top edge down to the first
            // row. With AddFirstLastSpace on and a spaceHeight of 6 it is 6 - 4 + 8 = 10 mm; with
            // the setting off it is 8 mm whatever spaceHeight is.
            var addSpace = Properties.Settings.Default.AddFirstLastSpace ? spaceHeight - 4 : 0;
            addSpace += 8;


            // Subtracting the height makes maxY the block's top edge and _viewMaxY its bottom:
            // with maxY 10 in and a height of 50.8 mm (2 in), the block spans 8 in to 10 in.
            var _viewMaxY = maxY - MmToInches(connectorHeight);
            var shapesList = new List<Shape>();

            // The outline runs from minX to minX plus the configured width and from the bottom
            // edge to maxY; as the first entry of shapesList it becomes part of the final group.
            var vShape = visioApplication.ActivePage.DrawRectangle(minX, _viewMaxY,
                minX + MmToInches(Properties.Settings.Default.BlockWidth), _viewMaxY + MmToInches(connectorHeight));
            shapesList.Add(vShape);
            // The outline goes on the Device_Border layer, which is always among the names added
            // from AddLayers.
            layers["Device_Border"].Add(vShape, 1);
            vShape.get_CellsSRC((short)VisSectionIndices.visSectionCharacter, (short)VisRowIndices.visRowCharacter,
                (short)VisCellIndices.visCharacterColor).FormulaU = @"RGB(0,0,0)";
            vShape.get_CellsU("Fillforegnd").FormulaU = @"RGB(255, 255, 255)";

            // The system-name caption spans 1 mm to 4 mm above the block's top edge, is as wide as
            // the block so the text centres over it, and uses 12 pt text.
            var sysnameShape = visioApplication.ActivePage.DrawRectangle(minX, _viewMaxY + MmToInches(connectorHeight + 1),
                minX + MmToInches(Properties.Settings.Default.BlockWidth), _viewMaxY + MmToInches(connectorHeight + 4));
            sysnameShape.get_CellsSRC((short)VisSectionIndices.visSectionCharacter, (short)VisRowIndices.visRowCharacter,
                (short)VisCellIndices.visCharacterColor).FormulaU = @"RGB(0,0,0)";
            sysnameShape.get_CellsU("Fillforegnd").FormulaU = @"RGB(255, 255, 255)";
            // The caption's geometry line is switched off and its line set to white, so only the
            // black name text shows above the block.
            sysnameShape.get_CellsU(@"Geometry1.NoLine").FormulaU = @"TRUE";
            sysnameShape.get_CellsU(@"Char.Size").FormulaU = "12 pt";
            sysnameShape.get_CellsU(@"Linecolor").FormulaU = @"RGB(255,255,255)";
            sysnameShape.FillStyle = @"None";
            sysnameShape.Text = dv.Sysname;
            // Sending the caption back puts it beneath the shapes already on the page in stacking
            // order.
            sysnameShape.SendToBack();
            shapesList.Add(sysnameShape);

            vShape.get_CellsSRC((short)VisSectionIndices.visSectionObject, (short)VisRowIndices.visRowLine,
                (short)VisCellIndices.visLineColor).FormulaU = @"RGB(0,0,0)";
            vShape.FillStyle = @"None";

            // countIn is the row index on the input side. It advances once per drawn stub and once
            // per spacer entry, so spacers leave an empty row; row n sits n * spaceHeight
            // millimetres below the first row.
            int countIn = 0;
            for (int i = 0; i < visIn.Count; i++)
            {
                var vcs = visIn.ElementAt(i);
                // An entry counts as a spacer only when both Description and ConnectorInfo equal
                // "SPACE" exactly; then nothing is drawn but a row is used. An entry with only one
                // of them set to "SPACE" is drawn as an ordinary connector showing that text.
                if (vcs.Description == "SPACE" && vcs.ConnectorInfo == "SPACE")
                {
                    countIn++;
                }
                else
                {
                    // One stub is drawn per unit of Quantity, each on its own row; a quantity of
                    // zero or less draws nothing and, unlike a spacer, uses no row.
                    for (int j = 0; j < Convert.ToInt32(vcs.Quantity); j++)
                    {
                        // Начало и конец стрелочки
                        double arrowStartX = minX - MmToInches(_connectorLength);
                        // Both ends share one Y: the top edge minus addSpace minus countIn rows.
                        // With the top at 10 in, addSpace 10 mm and spaceHeight 6 mm, row 2 lies
                        // 10 + 12 = 22 mm down, at 10 - 22/25.4 ≈ 9.134 in.
                        double arrowStartY = _viewMaxY + MmToInches(connectorHeight) - MmToInches(addSpace) - countIn * MmToInches(spaceHeight);
                        double arrowEndX = minX;
                        double arrowEndY = _viewMaxY + MmToInches(connectorHeight) - MmToInches(addSpace) - countIn * MmToInches(spaceHeight);

                        // The line is drawn from its outer end toward the block, so its begin
                        // point is the free end left of the block.
                        var vShape1 = visioApplication.ActivePage.DrawLine(arrowStartX, arrowStartY, arrowEndX, arrowEndY);
                        // A connection point is appended in the line's local coordinates at X 0
                        // and Y Height*0.5. X 0 is the outer left end, and a horizontal line has
                        // zero height, so the point sits on that free end where connectors can be
                        // glued.
                        short connectorRow = vShape1.AddRow((short)VisSectionIndices.visSectionConnectionPts,
                            (short)VisRowIndices.visRowLast, (short)VisRowTags.visTagDefault);
                        vShape1.get_CellsSRC((short)VisSectionIndices.visSectionConnectionPts, connectorRow, (short)VisCellIndices.visCnnctX).Formula = "0";
                        vShape1.get_CellsSRC((short)VisSectionIndices.visSectionConnectionPts, connectorRow, (short)VisCellIndices.visCnnctY).Formula = "Height*0.5";
                        vShape1.get_CellsU(@"LineWeight").Formula = @"0.25 pt";
                        vShape1.BringToFront();
                        // The stub goes on the layer named by the connector, which has to be one
                        // of the names added above. A Layer value that is not on the page makes
                        // the lookup fail and stops drawing partway, leaving the shapes drawn so
                        // far on the page ungrouped.
                        layers[vcs.Layer].Add(vShape1, 1);
                        vShape1.get_CellsSRC((short)VisSectionIndices.visSectionObject, (short)VisRowIndices.visRowLine,
                            (short)VisCellIndices.visLineColor).FormulaU = @"RGB(0, 0, 0)";
                        shapesList.Add(vShape1);
                        // With more than one unit, the inside label gets a two-digit running
                        // number: a Description of "In" with Quantity 3 yields "In 01", "In 02"
                        // and "In 03" on consecutive rows, while the connector label repeats
                        // unchanged.
                        if (Convert.ToInt32(vcs.Quantity) > 1)
                        {
                            var connectorInfo = string.IsNullOrWhiteSpace(vcs.ConnectorInfo) ? "-" : vcs.ConnectorInfo;
                            // Blank or whitespace-only text is shown as "-"; the Description
                            // replacement is written back into the connector object, so it
                            // persists after drawing.
                            vcs.Description = string.IsNullOrWhiteSpace(vcs.Description) ? "-" : vcs.Description;
                            var indexedDescription = vcs.Description + " " + (j + 1).ToString("D2");

                            // The description box lies inside the block from 1 mm to 15 mm right
                            // of the left edge, 3 mm tall (±_dSize) and centred on the stub's Y.
                            var vShape2 = visioApplication.ActivePage.DrawRectangle(minX + MmToInches(1),
                                _viewMaxY + MmToInches(connectorHeight) - MmToInches(addSpace) - countIn * MmToInches(spaceHeight) - MmToInches(_dSize),
                                minX + MmToInches(1) + MmToInches(14),
                                _viewMaxY + MmToInches(connectorHeight) - MmToInches(addSpace) - countIn * MmToInches(spaceHeight) + MmToInches(_dSize));
                            vShape2.Text = indexedDescription;
                            vShape2.get_CellsSRC((short)VisSectionIndices.visSectionCharacter, (short)VisRowIndices.visRowCharacter,
                                (short)VisCellIndices.visCharacterColor).FormulaU = @"RGB(0,0,0)";
                            vShape2.get_CellsU("Fillforegnd").FormulaU = @"RGB(0, 255, 255)";
                            vShape2.get_CellsU(@"Geometry1.NoLine").FormulaU = @"TRUE";
                            vShape2.get_CellsU(@"Char.Size").FormulaU = "5 pt";
                            vShape2.get_CellsU(@"Linecolor").FormulaU = @"RGB(0,255,255)";
                            // Horizontal alignment 0 is left, so the description starts just
                            // inside the left edge next to its stub.
                            vShape2.get_CellsSRC((short)VisSectionIndices.visSectionParagraph, (short)VisRowIndices.visRowParagraph,
                                (short)VisCellIndices.visHorzAlign).FormulaU = "0";
                            vShape2.FillStyle = @"None";
                            shapesList.Add(vShape2);

                            // The connector-info box lies outside the block, 2 mm to 16 mm left of
                            // its edge, so it reaches beyond the 6 mm stub; addSpace - 2 raises
                            // its centre 2 mm above the stub, and ±_cSize makes it 2 mm tall.
                            var vShape3 = visioApplication.ActivePage.DrawRectangle((minX) - MmToInches(2),
                                _viewMaxY + MmToInches(connectorHeight) - MmToInches(addSpace - 2) - countIn * MmToInches(spaceHeight) - MmToInches(_cSize),
                                (minX) - MmToInches(2) - MmToInches(14),
                                _viewMaxY + MmToInches(connectorHeight) - MmToInches(addSpace - 2) - countIn * MmToInches(spaceHeight) + MmToInches(_cSize));
                            vShape3.Text = connectorInfo;
                            vShape3.get_CellsSRC((short)VisSectionIndices.visSectionCharacter, (short)VisRowIndices.visRowCharacter,
                                (short)VisCellIndices.visCharacterColor).FormulaU = @"RGB(0,0,0)";
                            vShape3.get_CellsU("Fillforegnd").FormulaU = @"RGB(255, 255, 255)";
                            vShape3.get_CellsU(@"Geometry1.NoLine").FormulaU = @"TRUE";
                            vShape3.get_CellsU(@"Char.Size").FormulaU = "5 pt";
                            vShape3.get_CellsU(@"Linecolor").FormulaU = @"RGB(255,255,255)";
                            // Alignment 2 is right, so the text ends near the block edge and grows
                            // outward to the left.
                            vShape3.get_CellsSRC((short)VisSectionIndices.visSectionParagraph, (short)VisRowIndices.visRowParagraph,
                                (short)VisCellIndices.visHorzAlign).FormulaU = "2";
                            vShape3.FillStyle = @"None";
                            shapesList.Add(vShape3);
                        }
                        else
                        {
                            // This branch only runs for a quantity of exactly one, since the loop
                            // needs at least one unit; the label then shows the plain description
                            // without a running number.
                            var connectorInfo = string.IsNullOrWhiteSpace(vcs.ConnectorInfo) ? "-" : vcs.ConnectorInfo;
                            vcs.Description = string.IsNullOrWhiteSpace(vcs.Description) ? "-" : vcs.Description;
                            var indexedDescription = vcs.Description + " " + (j + 1).ToString("D2");

                            var vShape2 = visioApplication.ActivePage.DrawRectangle(minX + MmToInches(1),
                                _viewMaxY + MmToInches(connectorHeight) - MmToInches(addSpace) - countIn * MmToInches(spaceHeight) - MmToInches(_dSize),
                                minX + MmToInches(1) + MmToInches(14),
                                _viewMaxY + MmToInches(connectorHeight) - MmToInches(addSpace) - countIn * MmToInches(spaceHeight) + MmToInches(_dSize));
                            vShape2.Text = vcs.Description;
                            vShape2.get_CellsSRC((short)VisSectionIndices.visSectionCharacter, (short)VisRowIndices.visRowCharacter,
                                (short)VisCellIndices.visCharacterColor).FormulaU = @"RGB(0,0,0)";
                            vShape2.get_CellsU("Fillforegnd").FormulaU = @"RGB(255, 255, 255)";
                            vShape2.get_CellsU(@"Geometry1.NoLine").FormulaU = @"TRUE";
                            vShape2.get_CellsU(@"Char.Size").FormulaU = "5 pt";
                            vShape2.get_CellsU(@"Linecolor").FormulaU = @"RGB(255,255,255)";
                            vShape2.get_CellsSRC((short)VisSectionIndices.visSectionParagraph, (short)VisRowIndices.visRowParagraph,
                                (short)VisCellIndices.visHorzAlign).FormulaU = "0";
                            vShape2.FillStyle = @"None";
                            shapesList.Add(vShape2);

                            var vShape3 = visioApplication.ActivePage.DrawRectangle((minX) - MmToInches(2),
                                _viewMaxY + MmToInches(connectorHeight) - MmToInches(addSpace - 2) - countIn * MmToInches(spaceHeight) - MmToInches(_cSize),
                                (minX) - MmToInches(2) - MmToInches(14),
                                _viewMaxY + MmToInches(connectorHeight) - MmToInches(addSpace - 2) - countIn * MmToInches(spaceHeight) + MmToInches(_cSize));
                            vShape3.Text = connectorInfo;
                            vShape3.get_CellsSRC((short)VisSectionIndices.visSectionCharacter, (short)VisRowIndices.visRowCharacter,
                                (short)VisCellIndices.visCharacterColor).FormulaU = @"RGB(0,0,0)";
                            vShape3.get_CellsU("Fillforegnd").FormulaU = @"RGB(255, 255, 255)";
                            vShape3.get_CellsU(@"Geometry1.NoLine").FormulaU = @"TRUE";
                            vShape3.get_CellsU(@"Char.Size").FormulaU = "5 pt";
                            vShape3.get_CellsU(@"Linecolor").FormulaU = @"RGB(255,255,255)";
                            vShape3.get_CellsSRC((short)VisSectionIndices.visSectionParagraph, (short)VisRowIndices.visRowParagraph,
                                (short)VisCellIndices.visHorzAlign).FormulaU = "2";
                            vShape3.FillStyle = @"None";
                            shapesList.Add(vShape3);
                        }
                        // The row index advances after each unit, so all units of one entry take
                        // consecutive rows before the next entry starts.
                        countIn++;
                    }
                }
            }
            // The output column repeats the input logic on the right edge with its own row counter
            // from 0, so the first output is level with the first input whatever the number of
            // inputs.
            int countOut = 0;
            for (int i = 0; i < visOut.Count; i++)
            {
                var vcs = visOut.ElementAt(i);
                if (vcs.Description == "SPACE" && vcs.ConnectorInfo == "SPACE")
                {
                    countOut++;
                }
                else
                {
                    for (int j = 0; j < Convert.ToInt32(vcs.Quantity); j++)
                    {

                        // Начало и конец линии
                        double arrowStartX = minX + MmToInches(_blockWidth);
                        // Output stubs start at the right edge, minX plus the block width, and run
                        // 6 mm outward; Y uses the same top-down row formula with countOut.
                        double arrowStartY = _viewMaxY + MmToInches(connectorHeight) - MmToInches(addSpace) - countOut * MmToInches(spaceHeight);
                        double arrowEndX = minX + MmToInches(_blockWidth) + MmToInches(_connectorLength);
                        double arrowEndY = _viewMaxY + MmToInches(connectorHeight) - MmToInches(addSpace) - countOut * MmToInches(spaceHeight);

                        var vShape1 = visioApplication.ActivePage.DrawLine(arrowStartX, arrowStartY, arrowEndX, arrowEndY);
                        vShape1.get_CellsSRC((short)VisSectionIndices.visSectionObject, (short)VisRowIndices.visRowLine,
                            (short)VisCellIndices.visLineColor).FormulaU = @"RGB(0,0,0)";
                        vShape1.get_CellsU(@"LineWeight").Formula = @"0.25 pt";
                        short connectorRow = vShape1.AddRow((short)VisSectionIndices.visSectionConnectionPts,
                            (short)VisRowIndices.visRowLast, (short)VisRowTags.visTagDefault);
                        // Here the connection point is at X Width, the line's right end, which
                        // again is the free end outside the block.
                        vShape1.get_CellsSRC((short)VisSectionIndices.visSectionConnectionPts, connectorRow, (short)VisCellIndices.visCnnctX).Formula = "Width";
                        vShape1.get_CellsSRC((short)VisSectionIndices.visSectionConnectionPts, connectorRow, (short)VisCellIndices.visCnnctY).Formula = "Height*0.5";

                        layers[vcs.Layer].Add(vShape1, 1);
                        shapesList.Add(vShape1);
                        if (Convert.ToInt32(vcs.Quantity) > 1)
                        {
                            var connectorInfo = string.IsNullOrWhiteSpace(vcs.ConnectorInfo) ? "-" : vcs.ConnectorInfo;
                            vcs.Description = string.IsNullOrWhiteSpace(vcs.Description) ? "-" : vcs.Description;
                            var indexedDescription = vcs.Description + " " + (j + 1).ToString("D2");

                            // The output description sits inside the block from 15 mm to 1 mm left
                            // of the right edge and is right-aligned (alignment 2), so it ends
                            // next to its stub.
                            var vShape2 = visioApplication.ActivePage.DrawRectangle(minX + MmToInches(_blockWidth) - MmToInches(1) - MmToInches(14),
                                _viewMaxY + MmToInches(connectorHeight) - MmToInches(addSpace) - countOut * MmToInches(spaceHeight) - MmToInches(_dSize),
                                minX + MmToInches(_blockWidth) - MmToInches(1),
                                _viewMaxY + MmToInches(connectorHeight) - MmToInches(addSpace) - countOut * MmToInches(spaceHeight) + MmToInches(_dSize));
                            vShape2.Text = indexedDescription;
                            vShape2.get_CellsSRC((short)VisSectionIndices.visSectionCharacter, (short)VisRowIndices.visRowCharacter,
                                (short)VisCellIndices.visCharacterColor).FormulaU = @"RGB(0,0,0)";
                            vShape2.get_CellsU("Fillforegnd").FormulaU = @"RGB(255, 255, 255)";
                            vShape2.get_CellsU(@"Geometry1.NoLine").FormulaU = @"TRUE";
                            vShape2.get_CellsU(@"Char.Size").FormulaU = "5 pt";
                            vShape2.get_CellsU(@"Linecolor").FormulaU = @"RGB(255,255,255)";
                            vShape2.get_CellsSRC((short)VisSectionIndices.visSectionParagraph, (short)VisRowIndices.visRowParagraph,
                                (short)VisCellIndices.visHorzAlign).FormulaU = "2";
                            vShape2.FillStyle = @"None";
                            shapesList.Add(vShape2);

                            // The output connector label runs from 2 mm to 16 mm right of the
                            // block and is left-aligned (alignment 0), mirroring the input side.
                            var vShape3 = visioApplication.ActivePage.DrawRectangle((minX + MmToInches(_blockWidth)) + MmToInches(2),
                                _viewMaxY + MmToInches(connectorHeight) - MmToInches(addSpace - 2) - countOut * MmToInches(spaceHeight) - MmToInches(_cSize),
                                (minX + MmToInches(_blockWidth)) + MmToInches(2) + MmToInches(14),
                                _viewMaxY + MmToInches(connectorHeight) - MmToInches(addSpace - 2) - countOut * MmToInches(spaceHeight) + MmToInches(_cSize));
                            vShape3.Text = connectorInfo;
                            vShape3.get_CellsSRC((short)VisSectionIndices.visSectionCharacter, (short)VisRowIndices.visRowCharacter,
                                (short)VisCellIndices.visCharacterColor).FormulaU = @"RGB(0,0,0)";
                            vShape3.get_CellsU("Fillforegnd").FormulaU = @"RGB(255, 255, 255)";
                            vShape3.get_CellsU(@"Geometry1.NoLine").FormulaU = @"TRUE";
                            vShape3.get_CellsU(@"Char.Size").FormulaU = "5 pt";
                            vShape3.get_CellsU(@"Linecolor").FormulaU = @"RGB(255,255,255)";
                            vShape3.get_CellsSRC((short)VisSectionIndices.visSectionParagraph, (short)VisRowIndices.visRowParagraph,
                                (short)VisCellIndices.visHorzAlign).FormulaU = "0";
                            vShape3.FillStyle = @"None";
                            shapesList.Add(vShape3);
                        }
                        else
                        {
                            // A single output shows its plain description; no running number is
                            // built on this side.
                            var connectorInfo = string.IsNullOrWhiteSpace(vcs.ConnectorInfo) ? "-" : vcs.ConnectorInfo;
                            vcs.Description = string.IsNullOrWhiteSpace(vcs.Description) ? "-" : vcs.Description;

                            var vShape2 = visioApplication.ActivePage.DrawRectangle(minX + MmToInches(_blockWidth) - MmToInches(1) - MmToInches(14),
                                _viewMaxY + MmToInches(connectorHeight) - MmToInches(addSpace) - countOut * MmToInches(spaceHeight) - MmToInches(_dSize),
                                minX + MmToInches(_blockWidth) - MmToInches(1),
                                _viewMaxY + MmToInches(connectorHeight) - MmToInches(addSpace) - countOut * MmToInches(spaceHeight) + MmToInches(_dSize));
                            vShape2.Text = vcs.Description;
                            vShape2.get_CellsSRC((short)VisSectionIndices.visSectionCharacter, (short)VisRowIndices.visRowCharacter,
                                (short)VisCellIndices.visCharacterColor).FormulaU = @"RGB(0,0,0)";
                            vShape2.get_CellsU("Fillforegnd").FormulaU = @"RGB(255, 255, 255)";
                            vShape2.get_CellsU(@"Geometry1.NoLine").FormulaU = @"TRUE";
                            vShape2.get_CellsU(@"Char.Size").FormulaU = "5 pt";
                            vShape2.get_CellsU(@"Linecolor").FormulaU = @"RGB(255,255,255)";
                            vShape2.get_CellsSRC((short)VisSectionIndices.visSectionParagraph, (short)VisRowIndices.visRowParagraph,
                                (short)VisCellIndices.visHorzAlign).FormulaU = "2";
                            vShape2.FillStyle = @"None";
                            shapesList.Add(vShape2);

                            var vShape3 = visioApplication.ActivePage.DrawRectangle((minX + MmToInches(_blockWidth)) + MmToInches(2),
                                _viewMaxY + MmToInches(connectorHeight) - MmToInches(addSpace - 2) - countOut * MmToInches(spaceHeight) - MmToInches(_cSize),
                                (minX + MmToInches(_blockWidth)) + MmToInches(2) + MmToInches(14),
                                _viewMaxY + MmToInches(connectorHeight) - MmToInches(addSpace - 2) - countOut * MmToInches(spaceHeight) + MmToInches(_cSize));
                            vShape3.Text = connectorInfo;
                            vShape3.get_CellsSRC((short)VisSectionIndices.visSectionCharacter, (short)VisRowIndices.visRowCharacter,
                                (short)VisCellIndices.visCharacterColor).FormulaU = @"RGB(0,0,0)";
                            vShape3.get_CellsU("Fillforegnd").FormulaU = @"RGB(255, 255, 255)";
                            vShape3.get_CellsU(@"Geometry1.NoLine").FormulaU = @"TRUE";
                            vShape3.get_CellsU(@"Char.Size").FormulaU = "5 pt";
                            vShape3.get_CellsU(@"Linecolor").FormulaU = @"RGB(255,255,255)";
                            vShape3.get_CellsSRC((short)VisSectionIndices.visSectionParagraph, (short)VisRowIndices.visRowParagraph,
                                (short)VisCellIndices.visHorzAlign).FormulaU = "0";
                            vShape3.FillStyle = @"None";
                            shapesList.Add(vShape3);

                        }
                        countOut++;
                    }
                }

            }
            // All three captions share the block's horizontal centre, minX plus half the width;
            // with 32 mm that is 16 mm in, so each 30 mm caption leaves 1 mm on either side. The
            // manufacturer caption is centred 2 mm below the top edge and spans 0.5 mm to 3.5 mm
            // below it.
            var cX = (minX + minX + MmToInches(Properties.Settings.Default.BlockWidth)) / 2;
            var cY = _viewMaxY + MmToInches(connectorHeight - 2);
            var v1 = visioApplication.ActivePage.DrawRectangle(cX - MmToInches(15),
                cY - MmToInches(1.5), cX + MmToInches(15), cY + MmToInches(1.5));
            v1.Text = dv.Manufacturer;
            v1.get_CellsSRC((short)VisSectionIndices.visSectionCharacter, (short)VisRowIndices.visRowCharacter,
                (short)VisCellIndices.visCharacterColor).FormulaU = @"RGB(0,0,0)";
            v1.get_CellsU("Fillforegnd").FormulaU = @"RGB(255, 255, 255)";
            v1.get_CellsU(@"Geometry1.NoLine").FormulaU = @"TRUE";
            v1.get_CellsU(@"Char.Size").FormulaU = "7 pt";
            v1.get_CellsU(@"Linecolor").FormulaU = @"RGB(255,255,255)";
            v1.FillStyle = @"None";
            shapesList.Add(v1);

            // The model caption spans 3 mm to 6 mm below the top edge, just under the
            // manufacturer; with addSpace at 8 mm, the first description box spans 6.5 mm to 9.5
            // mm below the top and stays clear of it.
            var cX1 = (minX + minX + MmToInches(Properties.Settings.Default.BlockWidth)) / 2;
            var cY1 = _viewMaxY + MmToInches(connectorHeight - 2);
            var v2 = visioApplication.ActivePage.DrawRectangle(cX1 - MmToInches(15),
                cY1 - MmToInches(4), cX1 + MmToInches(15), cY1 - MmToInches(1));
            v2.Text = dv.Model;
            v2.get_CellsSRC((short)VisSectionIndices.visSectionCharacter, (short)VisRowIndices.visRowCharacter,
                (short)VisCellIndices.visCharacterColor).FormulaU = @"RGB(0,0,0)";
            v2.get_CellsU("Fillforegnd").FormulaU = @"RGB(255, 255, 255)";
            v2.get_CellsU(@"Geometry1.NoLine").FormulaU = @"TRUE";
            v2.get_CellsU(@"Char.Size").FormulaU = "7 pt";
            v2.get_CellsU(@"Linecolor").FormulaU = @"RGB(255,255,255)";
            v2.FillStyle = @"None";
            shapesList.Add(v2);

            // The power caption goes below the block, 1 mm to 4 mm under its bottom edge, as the
            // device's Power value followed by " W".
            var cX2 = (minX + minX + MmToInches(Properties.Settings.Default.BlockWidth)) / 2;
            var cY2 = _viewMaxY;
            var v3 = visioApplication.ActivePage.DrawRectangle(cX2 - MmToInches(15),
                cY2 - MmToInches(4), cX2 + MmToInches(15), cY2 - MmToInches(1));
            v3.Text = dv.Power + " W";
            v3.get_CellsSRC((short)VisSectionIndices.visSectionCharacter, (short)VisRowIndices.visRowCharacter,
                (short)VisCellIndices.visCharacterColor).FormulaU = @"RGB(0,0,0)";
            v3.get_CellsU("Fillforegnd").FormulaU = @"RGB(255, 255, 255)";
            v3.get_CellsU(@"Geometry1.NoLine").FormulaU = @"TRUE";
            v3.get_CellsU(@"Char.Size").FormulaU = "7 pt";
            v3.get_CellsU(@"Linecolor").FormulaU = @"RGB(255,255,255)";
            v3.FillStyle = @"None";
            shapesList.Add(v3);

            // Grouping works through the window selection: it is cleared first so shapes the user
            // had selected are not pulled in, then each shape in shapesList is selected and Group
            // returns the new group shape.
            var s = visioApplication.ActiveWindow.Selection;
            s.DeselectAll();
            foreach (var item in shapesList)
            {
                s.Select(item, (short)VisSelectArgs.visSelect);
            }
            var groupShape = s.Group();
            // The device record is attached to the group with the labels "Device" and "Not Rack";
            // this runs before the soft-option dialog, whose choices reach only Data2 below.
            GalririoItemsMethods.SetDeviceInfo(groupShape, dv, "Device", "Not Rack");

            if (!changeFilter)
            {
                // Soft options are asked for only after the block is drawn and grouped; the chosen
                // names change neither dv nor any drawn shape.
                if (dv.SoftOptions == "Yes")
                {
                    var softOptionsInput = new AADB.SoftOptions_wpf(dv.Manufacturer, dv.Model);
                    softOptionsInput.ShowDialog();
                    mySoftOptions = softOptionsInput.GetSelectedOptions();
                }
            }
            // options1 holds the hard option names joined by "???", then "|||", then the soft
            // names joined by "???". Hard options A and B with soft option C give "A???B|||C", and
            // no options at all give just "|||"; with changeFilter set, the caller's string is
            // kept as is.
            string options1 = "";
            if (!changeFilter)
            {
                var hOptions = myHardOptions.Select(x => x.OptName).ToList();
                options1 += string.Join("???", hOptions);
                options1 += "|||";
                options1 += string.Join("???", mySoftOptions);
            }
            else
            {
                options1 = options;
            }
            // Data2 is a per-shape text property saved with the document, so the chosen options
            // travel with the group.
            groupShape.Data2 = options1;
        }

        /// <summary>
        /// Draws the same block as the first constructor but takes its position from the selected
        /// shape, which it deletes and replaces with the block. It is the only constructor that
        /// sets setSuccessful, which it does once it reaches its end.
        /// </summary>
        public DrawDevice(Additional.Device dv, List<string> typesOfSignal, bool changeFilter, List<string> hoListCF, List<string> soListCF, string options)
        {

            var visioApplication = m_getVisio();
            var vDoc = visioApplication.ActiveDocument;
            var myHardOptions = new List<HardOption>();
            var mySoftOptions = new List<string>();
            _blockWidth = Properties.Settings.Default.BlockWidth;
            var spaceHeight = Properties.Settings.Default.SpaceHeight;
            // Same row offset as in the first constructor: 8 mm, plus spaceHeight - 4 when
            // AddFirstLastSpace is on.
            var addSpace = Properties.Settings.Default.AddFirstLastSpace ? spaceHeight - 4 : 0;
            addSpace += 8;
            if (!changeFilter)
            {
                var sysnameInput = new EnterSysname(dv.Sysname, visioApplication.ActivePage);
                sysnameInput.ShowDialog();
                if (sysnameInput.DialogResult != true)
                {
                    // On cancel, the selected shape is deleted before its bounding box is read, so
                    // nothing replaces it and setSuccessful stays false for GetResult.
                    visioApplication.ActiveWindow.Selection.PrimaryItem.Delete();
                    return;
                }
                dv.Sysname = sysnameInput.GetSysname();
            }

            visioApplication.ActiveWindow.Activate();
            var vSelection = visioApplication.ActiveWindow.Selection;
            // BoundingBox fills left, bottom, right and top in that order, so minX gets the left
            // edge and maxY the lower edge of the selection, while right and top are discarded;
            // unlike the first constructor, the block is therefore built upward from maxY.
            vSelection.BoundingBox((short)VisBoundingBoxArgs.visBBoxUprightWH, out double minX, out double maxY, out double _, out double _);
            var selShape = vSelection.PrimaryItem;
            // The positioning shape is removed only after its box has been read; the block then
            // takes its place.
            selShape.Delete();

            var layers = visioApplication.ActivePage.Layers;
            var layersNames = AddLayers();
            foreach (var layer in layersNames)
            {
                layers.Add(layer);
            }
            if (!changeFilter)
            {
                if (dv.HardOptions == "Yes")
                {
                    var hardOptionsInput = new AADB.HardOptions_wpf(dv.Manufacturer, dv.Model);
                    hardOptionsInput.ShowDialog();
                    myHardOptions = hardOptionsInput.GetSelectedOptions();
                    if (myHardOptions.Count > 0)
                    {
                        foreach (var option in myHardOptions)
                        {
                            if (option.INs != "No")
                            {
                                if (dv.INs != "No") dv.INs += @"\" + option.INs; else dv.INs = option.INs;
                            }
                            if (option.OUTs != "No")
                            {
                                if (dv.OUTs != "No") dv.OUTs += @"\" + option.OUTs; else dv.OUTs = option.OUTs;
                            }
                        }
                    }
                }
            }

            // Connectors are parsed after the hard-option merge, as in the first constructor, so
            // added inputs and outputs are drawn and enlarge the block.
            var visIn = BlockCalculations.GetConnectors(dv.INs, typesOfSignal);
            var visOut = BlockCalculations.GetConnectors(dv.OUTs, typesOfSignal);
            var connectorHeight = BlockCalculations.BlockHeight(visIn, visOut);

            var shapesList = new List<Shape>();
            // Here maxY is the bottom edge and maxY plus the height is the top, so a 50.8 mm block
            // drawn at maxY 8 in spans 8 in to 10 in.
            var vShape = visioApplication.ActivePage.DrawRectangle(minX, maxY,
                minX + MmToInches(Properties.Settings.Default.BlockWidth), maxY + MmToInches(connectorHeight));
            shapesList.Add(vShape);
            layers["Device_Border"].Add(vShape, 1);
            vShape.get_CellsSRC((short)VisSectionIndices.visSectionCharacter, (short)VisRowIndices.visRowCharacter,
                (short)VisCellIndices.visCharacterColor).FormulaU = @"RGB(0,0,0)";
            vShape.get_CellsU("Fillforegnd").FormulaU = @"RGB(255, 255, 255)";

            // The caption sits 1 mm to 4 mm above the top edge, measured from maxY plus the block
            // height.
            var sysnameShape = visioApplication.ActivePage.DrawRectangle(minX, maxY + MmToInches(connectorHeight + 1),
                minX + MmToInches(Properties.Settings.Default.BlockWidth), maxY + MmToInches(connectorHeight + 4));
            sysnameShape.get_CellsSRC((short)VisSectionIndices.visSectionCharacter, (short)VisRowIndices.visRowCharacter,
                (short)VisCellIndices.visCharacterColor).FormulaU = @"RGB(0,0,0)";
            sysnameShape.get_CellsU("Fillforegnd").FormulaU = @"RGB(255, 255, 255)";
            sysnameShape.get_CellsU(@"Geometry1.NoLine").FormulaU = @"TRUE";
            sysnameShape.get_CellsU(@"Char.Size").FormulaU = "12 pt";
            sysnameShape.get_CellsU(@"Linecolor").FormulaU = @"RGB(255,255,255)";
            sysnameShape.FillStyle = @"None";
            sysnameShape.Text = dv.Sysname;
            sysnameShape.SendToBack();
            shapesList.Add(sysnameShape);

            vShape.get_CellsSRC((short)VisSectionIndices.visSectionObject, (short)VisRowIndices.visRowLine,
            (short)VisCellIndices.visLineColor).FormulaU = @"RGB(0,0,0)";
            vShape.FillStyle = @"None";

            // Rows are counted downward from the top edge, maxY plus the height: the first row is
            // addSpace below it, and each further row or spacer is one spaceHeight lower.
            int countIn = 0;
            for (int i = 0; i < visIn.Count; i++)
            {
                var vcs = visIn.ElementAt(i);
                if (vcs.Description == "SPACE" && vcs.ConnectorInfo == "SPACE")
                {
                    countIn++;
                }
                else
                {
                    // Each unit of Quantity produces one stub row; zero or negative quantities
                    // produce none and consume no row.
                    for (int j = 0; j < Convert.ToInt32(vcs.Quantity); j++)
                    {
                        // Начало и конец стрелочки
                        double arrowStartX = minX - MmToInches(_connectorLength);
                        // With maxY at 8 in, a 2 in block, addSpace 8 mm and spaceHeight 5 mm, row
                        // 1 lies 13 mm under the top edge, at 10 - 13/25.4 ≈ 9.488 in.
                        double arrowStartY = maxY + MmToInches(connectorHeight) - MmToInches(addSpace) - countIn * MmToInches(spaceHeight);
                        double arrowEndX = minX;
                        double arrowEndY = maxY + MmToInches(connectorHeight) - MmToInches(addSpace) - countIn * MmToInches(spaceHeight);

                        var vShape1 = visioApplication.ActivePage.DrawLine(arrowStartX, arrowStartY, arrowEndX, arrowEndY);
                        short connectorRow = vShape1.AddRow((short)VisSectionIndices.visSectionConnectionPts, (short)VisRowIndices.visRowLast,
                            (short)VisRowTags.visTagDefault);
                        // The connection point at local X 0 marks the stub's outer left end for
                        // gluing, as in the first constructor.
                        vShape1.get_CellsSRC((short)VisSectionIndices.visSectionConnectionPts, connectorRow, (short)VisCellIndices.visCnnctX).Formula = "0";
                        vShape1.get_CellsSRC((short)VisSectionIndices.visSectionConnectionPts, connectorRow,
                            (short)VisCellIndices.visCnnctY).Formula = "Height*0.5";
                        vShape1.get_CellsU(@"LineWeight").Formula = @"0.25 pt";
                        vShape1.BringToFront();
                        // The connector's Layer name has to be among the names added above, or the
                        // lookup fails before the group is formed.
                        layers[vcs.Layer].Add(vShape1, 1);
                        vShape1.get_CellsSRC((short)VisSectionIndices.visSectionObject, (short)VisRowIndices.visRowLine,
                            (short)VisCellIndices.visLineColor).FormulaU = @"RGB(0, 0, 0)";
                        shapesList.Add(vShape1);
                        // Running numbers appear only for quantities above one and are padded to
                        // two digits; D2 sets a minimum width only, so the tenth unit reads " 10"
                        // and a hundredth " 100".
                        if (Convert.ToInt32(vcs.Quantity) > 1)
                        {
                            var connectorInfo = string.IsNullOrWhiteSpace(vcs.ConnectorInfo) ? "-" : vcs.ConnectorInfo;
                            vcs.Description = string.IsNullOrWhiteSpace(vcs.Description) ? "-" : vcs.Description;
                            var indexedDescription = vcs.Description + " " + (j + 1).ToString("D2");

                            var vShape2 = visioApplication.ActivePage.DrawRectangle(minX + MmToInches(1),
                                maxY + MmToInches(connectorHeight) - MmToInches(addSpace) - countIn * MmToInches(spaceHeight) - MmToInches(_dSize),
                                minX + MmToInches(1) + MmToInches(14),
                                maxY + MmToInches(connectorHeight) - MmToInches(addSpace) - countIn * MmToInches(spaceHeight) + MmToInches(_dSize));
                            vShape2.Text = indexedDescription;
                            vShape2.get_CellsSRC((short)VisSectionIndices.visSectionCharacter, (short)VisRowIndices.visRowCharacter,
                                (short)VisCellIndices.visCharacterColor).FormulaU = @"RGB(0,0,0)";
                            vShape2.get_CellsU("Fillforegnd").FormulaU = @"RGB(255, 255, 255)";
                            vShape2.get_CellsU(@"Geometry1.NoLine").FormulaU = @"TRUE";
                            vShape2.get_CellsU(@"Char.Size").FormulaU = "5 pt";
                            vShape2.get_CellsU(@"Linecolor").FormulaU = @"RGB(255,255,255)";
                            vShape2.get_CellsSRC((short)VisSectionIndices.visSectionParagraph, (short)VisRowIndices.visRowParagraph,
                                (short)VisCellIndices.visHorzAlign).FormulaU = "0";
                            vShape2.FillStyle = @"None";
                            shapesList.Add(vShape2);

                            // Connector text goes outside the left edge, 2 mm to 16 mm away,
                            // centred 2 mm above the stub and right-aligned toward the block.
                            var vShape3 = visioApplication.ActivePage.DrawRectangle((minX) - MmToInches(2),
                                maxY + MmToInches(connectorHeight) - MmToInches(addSpace - 2) - countIn * MmToInches(spaceHeight) - MmToInches(_cSize),
                                (minX) - MmToInches(2) - MmToInches(14),
                                maxY + MmToInches(connectorHeight) - MmToInches(addSpace - 2) - countIn * MmToInches(spaceHeight) + MmToInches(_cSize));
                            vShape3.Text = connectorInfo;
                            vShape3.get_CellsSRC((short)VisSectionIndices.visSectionCharacter, (short)VisRowIndices.visRowCharacter,
                                (short)VisCellIndices.visCharacterColor).FormulaU = @"RGB(0,0,0)";
                            vShape3.get_CellsU("Fillforegnd").FormulaU = @"RGB(255, 255, 255)";
                            vShape3.get_CellsU(@"Geometry1.NoLine").FormulaU = @"TRUE";
                            vShape3.get_CellsU(@"Char.Size").FormulaU = "5 pt";
                            vShape3.get_CellsU(@"Linecolor").FormulaU = @"RGB(255,255,255)";
                            vShape3.get_CellsSRC((short)VisSectionIndices.visSectionParagraph, (short)VisRowIndices.visRowParagraph,
                                (short)VisCellIndices.visHorzAlign).FormulaU = "2";
                            vShape3.FillStyle = @"None";
                            shapesList.Add(vShape3);
                        }
                        else
                        {
                            var connectorInfo = string.IsNullOrWhiteSpace(vcs.ConnectorInfo) ? "-" : vcs.ConnectorInfo;
                            vcs.Description = string.IsNullOrWhiteSpace(vcs.Description) ? "-" : vcs.Description;
                            var indexedDescription = vcs.Description + " " + (j + 1).ToString("D2");

                            var vShape2 = visioApplication.ActivePage.DrawRectangle(minX + MmToInches(1),
                                maxY + MmToInches(connectorHeight) - MmToInches(addSpace) - countIn * MmToInches(spaceHeight) - MmToInches(_dSize),
                                minX + MmToInches(1) + MmToInches(14),
                                maxY + MmToInches(connectorHeight) - MmToInches(addSpace) - countIn * MmToInches(spaceHeight) + MmToInches(_dSize));
                            vShape2.Text = vcs.Description;
                            vShape2.get_CellsSRC((short)VisSectionIndices.visSectionCharacter, (short)VisRowIndices.visRowCharacter,
                                (short)VisCellIndices.visCharacterColor).FormulaU = @"RGB(0,0,0)";
                            vShape2.get_CellsU("Fillforegnd").FormulaU = @"RGB(255, 255, 255)";
                            vShape2.get_CellsU(@"Geometry1.NoLine").FormulaU = @"TRUE";
                            vShape2.get_CellsU(@"Char.Size").FormulaU = "5 pt";
                            vShape2.get_CellsU(@"Linecolor").FormulaU = @"RGB(255,255,255)";
                            vShape2.get_CellsSRC((short)VisSectionIndices.visSectionParagraph, (short)VisRowIndices.visRowParagraph,
                                (short)VisCellIndices.visHorzAlign).FormulaU = "0";
                            vShape2.FillStyle = @"None";
                            shapesList.Add(vShape2);

                            var vShape3 = visioApplication.ActivePage.DrawRectangle((minX) - MmToInches(2),
                                maxY + MmToInches(connectorHeight) - MmToInches(addSpace - 2) - countIn * MmToInches(spaceHeight) - MmToInches(_cSize),
                                (minX) - MmToInches(2) - MmToInches(14),
                                maxY + MmToInches(connectorHeight) - MmToInches(addSpace - 2) - countIn * MmToInches(spaceHeight) + MmToInches(_cSize));
                            vShape3.Text = connectorInfo;
                            vShape3.get_CellsSRC((short)VisSectionIndices.visSectionCharacter, (short)VisRowIndices.visRowCharacter,
                                (short)VisCellIndices.visCharacterColor).FormulaU = @"RGB(0,0,0)";
                            vShape3.get_CellsU("Fillforegnd").FormulaU = @"RGB(255, 255, 255)";
                            vShape3.get_CellsU(@"Geometry1.NoLine").FormulaU = @"TRUE";
                            vShape3.get_CellsU(@"Char.Size").FormulaU = "5 pt";
                            vShape3.get_CellsU(@"Linecolor").FormulaU = @"RGB(255,255,255)";
                            vShape3.get_CellsSRC((short)VisSectionIndices.visSectionParagraph, (short)VisRowIndices.visRowParagraph,
                                (short)VisCellIndices.visHorzAlign).FormulaU = "2";
                            vShape3.FillStyle = @"None";
                            shapesList.Add(vShape3);
                        }
                        countIn++;
                    }
                }
            }
            // Outputs restart at row 0, so the input and output columns are each laid out from the
            // top independently.
            int countOut = 0;
            for (int i = 0; i < visOut.Count; i++)
            {
                var vcs = visOut.ElementAt(i);
                if (vcs.Description == "SPACE" && vcs.ConnectorInfo == "SPACE")
                {
                    countOut++;
                }
                else
                {
                    for (int j = 0; j < Convert.ToInt32(vcs.Quantity); j++)
                    {

                        // Начало и конец линии
                        double arrowStartX = minX + MmToInches(_blockWidth);
                        // Output stubs start on the right edge at minX plus _blockWidth;
                        // _blockWidth was set from the same setting as the outline width, so the
                        // stubs touch the outline.
                        double arrowStartY = maxY + MmToInches(connectorHeight) - MmToInches(addSpace) - countOut * MmToInches(spaceHeight);
                        double arrowEndX = minX + MmToInches(_blockWidth) + MmToInches(_connectorLength);
                        double arrowEndY = maxY + MmToInches(connectorHeight) - MmToInches(addSpace) - countOut * MmToInches(spaceHeight);

                        var vShape1 = visioApplication.ActivePage.DrawLine(arrowStartX, arrowStartY, arrowEndX, arrowEndY);
                        vShape1.get_CellsSRC((short)VisSectionIndices.visSectionObject, (short)VisRowIndices.visRowLine,
                            (short)VisCellIndices.visLineColor).FormulaU = @"RGB(0,0,0)";
                        vShape1.get_CellsU(@"LineWeight").Formula = @"0.25 pt";

                        short connectorRow = vShape1.AddRow((short)VisSectionIndices.visSectionConnectionPts,
                            (short)VisRowIndices.visRowLast, (short)VisRowTags.visTagDefault);
                        // X Width puts the connection point at the right, free end of the output
                        // stub.
                        vShape1.get_CellsSRC((short)VisSectionIndices.visSectionConnectionPts, connectorRow, (short)VisCellIndices.visCnnctX).Formula = "Width";
                        vShape1.get_CellsSRC((short)VisSectionIndices.visSectionConnectionPts, connectorRow,
                            (short)VisCellIndices.visCnnctY).Formula = "Height*0.5";
                        layers[vcs.Layer].Add(vShape1, 1);
                        shapesList.Add(vShape1);
                        if (Convert.ToInt32(vcs.Quantity) > 1)
                        {
                            var connectorInfo = string.IsNullOrWhiteSpace(vcs.ConnectorInfo) ? "-" : vcs.ConnectorInfo;
                            vcs.Description = string.IsNullOrWhiteSpace(vcs.Description) ? "-" : vcs.Description;
                            var indexedDescription = vcs.Description + " " + (j + 1).ToString("D2");

                            // Inside label for an output: 15 mm to 1 mm left of the right edge,
                            // right-aligned, with the running number because Quantity exceeds one
                            // here.
                            var vShape2 = visioApplication.ActivePage.DrawRectangle(minX + MmToInches(_blockWidth) - MmToInches(1) - MmToInches(14),
                                maxY + MmToInches(connectorHeight) - MmToInches(addSpace) - countOut * MmToInches(spaceHeight) - MmToInches(_dSize),
                                minX + MmToInches(_blockWidth) - MmToInches(1),
                                maxY + MmToInches(connectorHeight) - MmToInches(addSpace) - countOut * MmToInches(spaceHeight) + MmToInches(_dSize));
                            vShape2.Text = indexedDescription;
                            vShape2.get_CellsSRC((short)VisSectionIndices.visSectionCharacter, (short)VisRowIndices.visRowCharacter,
                                (short)VisCellIndices.visCharacterColor).FormulaU = @"RGB(0,0,0)";
                            vShape2.get_CellsU("Fillforegnd").FormulaU = @"RGB(255, 255, 255)";
                            vShape2.get_CellsU(@"Geometry1.NoLine").FormulaU = @"TRUE";
                            vShape2.get_CellsU(@"Char.Size").FormulaU = "5 pt";
                            vShape2.get_CellsU(@"Linecolor").FormulaU = @"RGB(255,255,255)";
                            vShape2.get_CellsSRC((short)VisSectionIndices.visSectionParagraph, (short)VisRowIndices.visRowParagraph,
                                (short)VisCellIndices.visHorzAlign).FormulaU = "2";
                            vShape2.FillStyle = @"None";
                            shapesList.Add(vShape2);

                            // Outside label for an output: 2 mm to 16 mm right of the block,
                            // left-aligned and lifted 2 mm above the stub.
                            var vShape3 = visioApplication.ActivePage.DrawRectangle((minX + MmToInches(_blockWidth)) + MmToInches(2),
                                maxY + MmToInches(connectorHeight) - MmToInches(addSpace - 2) - countOut * MmToInches(spaceHeight) - MmToInches(_cSize),
                                (minX + MmToInches(_blockWidth)) + MmToInches(2) + MmToInches(14),
                                maxY + MmToInches(connectorHeight) - MmToInches(addSpace - 2) - countOut * MmToInches(spaceHeight) + MmToInches(_cSize));
                            vShape3.Text = connectorInfo;
                            vShape3.get_CellsSRC((short)VisSectionIndices.visSectionCharacter, (short)VisRowIndices.visRowCharacter,
                                (short)VisCellIndices.visCharacterColor).FormulaU = @"RGB(0,0,0)";
                            vShape3.get_CellsU("Fillforegnd").FormulaU = @"RGB(255, 255, 255)";
                            vShape3.get_CellsU(@"Geometry1.NoLine").FormulaU = @"TRUE";
                            vShape3.get_CellsU(@"Char.Size").FormulaU = "5 pt";
                            vShape3.get_CellsU(@"Linecolor").FormulaU = @"RGB(255,255,255)";
                            vShape3.get_CellsSRC((short)VisSectionIndices.visSectionParagraph, (short)VisRowIndices.visRowParagraph,
                                (short)VisCellIndices.visHorzAlign).FormulaU = "0";
                            vShape3.FillStyle = @"None";
                            shapesList.Add(vShape3);
                        }
                        else
                        {
                            var connectorInfo = string.IsNullOrWhiteSpace(vcs.ConnectorInfo) ? "-" : vcs.ConnectorInfo;
                            vcs.Description = string.IsNullOrWhiteSpace(vcs.Description) ? "-" : vcs.Description;

                            var vShape2 = visioApplication.ActivePage.DrawRectangle(minX + MmToInches(_blockWidth) - MmToInches(1) - MmToInches(14),
                                maxY + MmToInches(connectorHeight) - MmToInches(addSpace) - countOut * MmToInches(spaceHeight) - MmToInches(_dSize),
                                minX + MmToInches(_blockWidth) - MmToInches(1),
                                maxY + MmToInches(connectorHeight) - MmToInches(addSpace) - countOut * MmToInches(spaceHeight) + MmToInches(_dSize));
                            vShape2.Text = vcs.Description;
                            vShape2.get_CellsSRC((short)VisSectionIndices.visSectionCharacter, (short)VisRowIndices.visRowCharacter,
                                (short)VisCellIndices.visCharacterColor).FormulaU = @"RGB(0,0,0)";
                            vShape2.get_CellsU("Fillforegnd").FormulaU = @"RGB(255, 255, 255)";
                            vShape2.get_CellsU(@"Geometry1.NoLine").FormulaU = @"TRUE";
                            vShape2.get_CellsU(@"Char.Size").FormulaU = "5 pt";
                            vShape2.get_CellsU(@"Linecolor").FormulaU = @"RGB(255,255,255)";
                            vShape2.get_CellsSRC((short)VisSectionIndices.visSectionParagraph, (short)VisRowIndices.visRowParagraph,
                                (short)VisCellIndices.visHorzAlign).FormulaU = "2";
                            vShape2.FillStyle = @"None";
                            shapesList.Add(vShape2);

                            var vShape3 = visioApplication.ActivePage.DrawRectangle((minX + MmToInches(_blockWidth)) + MmToInches(2),
                                maxY + MmToInches(connectorHeight) - MmToInches(addSpace - 2) - countOut * MmToInches(spaceHeight) - MmToInches(_cSize),
                                (minX + MmToInches(_blockWidth)) + MmToInches(2) + MmToInches(14),
                                maxY + MmToInches(connectorHeight) - MmToInches(addSpace - 2) - countOut * MmToInches(spaceHeight) + MmToInches(_cSize));
                            vShape3.Text = connectorInfo;
                            vShape3.get_CellsSRC((short)VisSectionIndices.visSectionCharacter, (short)VisRowIndices.visRowCharacter,
                                (short)VisCellIndices.visCharacterColor).FormulaU = @"RGB(0,0,0)";
                            vShape3.get_CellsU("Fillforegnd").FormulaU = @"RGB(255, 255, 255)";
                            vShape3.get_CellsU(@"Geometry1.NoLine").FormulaU = @"TRUE";
                            vShape3.get_CellsU(@"Char.Size").FormulaU = "5 pt";
                            vShape3.get_CellsU(@"Linecolor").FormulaU = @"RGB(255,255,255)";
                            vShape3.get_CellsSRC((short)VisSectionIndices.visSectionParagraph, (short)VisRowIndices.visRowParagraph,
                                (short)VisCellIndices.visHorzAlign).FormulaU = "0";
                            vShape3.FillStyle = @"None";
                            shapesList.Add(vShape3);
                        }
                        countOut++;

                    }
                }
            }
            // Manufacturer and model captions are measured from the top edge, maxY plus the
            // height; the power caption below is measured from maxY itself.
            var cX = (minX + minX + MmToInches(Properties.Settings.Default.BlockWidth)) / 2;
            var cY = maxY + MmToInches(connectorHeight - 2);
            var v1 = visioApplication.ActivePage.DrawRectangle(cX - MmToInches(15),
                cY - MmToInches(1.5), cX + MmToInches(15), cY + MmToInches(1.5));
            v1.Text = dv.Manufacturer;
            v1.get_CellsSRC((short)VisSectionIndices.visSectionCharacter, (short)VisRowIndices.visRowCharacter,
                (short)VisCellIndices.visCharacterColor).FormulaU = @"RGB(0,0,0)";
            v1.get_CellsU("Fillforegnd").FormulaU = @"RGB(255, 255, 255)";
            v1.get_CellsU(@"Geometry1.NoLine").FormulaU = @"TRUE";
            v1.get_CellsU(@"Char.Size").FormulaU = "7 pt";
            v1.get_CellsU(@"Linecolor").FormulaU = @"RGB(255,255,255)";
            v1.FillStyle = @"None";
            shapesList.Add(v1);

            var cX1 = (minX + minX + MmToInches(Properties.Settings.Default.BlockWidth)) / 2;
            var cY1 = maxY + MmToInches(connectorHeight - 2);
            var v2 = visioApplication.ActivePage.DrawRectangle(cX1 - MmToInches(15),
                cY1 - MmToInches(4), cX1 + MmToInches(15), cY1 - MmToInches(1));
            v2.Text = dv.Model;
            v2.get_CellsSRC((short)VisSectionIndices.visSectionCharacter, (short)VisRowIndices.visRowCharacter,
                (short)VisCellIndices.visCharacterColor).FormulaU = @"RGB(0,0,0)";
            v2.get_CellsU("Fillforegnd").FormulaU = @"RGB(255, 255, 255)";
            v2.get_CellsU(@"Geometry1.NoLine").FormulaU = @"TRUE";
            v2.get_CellsU(@"Char.Size").FormulaU = "7 pt";
            v2.get_CellsU(@"Linecolor").FormulaU = @"RGB(255,255,255)";
            v2.FillStyle = @"None";
            shapesList.Add(v2);

            // Power text goes 1 mm to 4 mm below maxY, the block's lower edge.
            var cX2 = (minX + minX + MmToInches(Properties.Settings.Default.BlockWidth)) / 2;
            var cY2 = maxY;
            var v3 = visioApplication.ActivePage.DrawRectangle(cX2 - MmToInches(15),
                cY2 - MmToInches(4), cX2 + MmToInches(15), cY2 - MmToInches(1));
            v3.Text = dv.Power + " W";
            v3.get_CellsSRC((short)VisSectionIndices.visSectionCharacter, (short)VisRowIndices.visRowCharacter,
                (short)VisCellIndices.visCharacterColor).FormulaU = @"RGB(0,0,0)";
            v3.get_CellsU("Fillforegnd").FormulaU = @"RGB(255, 255, 255)";
            v3.get_CellsU(@"Geometry1.NoLine").FormulaU = @"TRUE";
            v3.get_CellsU(@"Char.Size").FormulaU = "7 pt";
            v3.get_CellsU(@"Linecolor").FormulaU = @"RGB(255,255,255)";
            v3.FillStyle = @"None";
            shapesList.Add(v3);


            // Clearing the selection before selecting the collected shapes keeps anything else out
            // of the group.
            var s = visioApplication.ActiveWindow.Selection;
            s.DeselectAll();
            foreach (var item in shapesList)
            {
                s.Select(item, (short)VisSelectArgs.visSelect);
            }
            var groupShape = s.Group();
            GalririoItemsMethods.SetDeviceInfo(groupShape, dv, "Device", "Not Rack");

            if (!changeFilter)
            {
                if (dv.SoftOptions == "Yes")
                {
                    var softOptionsInput = new AADB.SoftOptions_wpf(dv.Manufacturer, dv.Model);
                    softOptionsInput.ShowDialog();
                    mySoftOptions = softOptionsInput.GetSelectedOptions();
                }
            }
            // Same encoding as the first constructor: hard names, "|||", soft names, with each
            // list joined by "???".
            string options1 = "";
            if (!changeFilter)
            {
                var hOptions = myHardOptions.Select(x => x.OptName).ToList();
                options1 += string.Join("???", hOptions);
                options1 += "|||";
                options1 += string.Join("???", mySoftOptions);
            }
            else
            {
                options1 = options;
            }
            groupShape.Data2 = options1;

            // Reached only after the group exists and Data2 is set; the cancel return, or any
            // exception thrown earlier, leaves the flag false.
            setSuccessful = true;
        }

        /// <summary>
        /// Reports whether the selection-based constructor ran to its end; objects built with
        /// either of the other constructors return false, since those never set the flag.
        /// </summary>
        public bool GetResult()
        {
            return setSuccessful;
        }

        /// <summary>
        /// Redraws a block from ready connector lists without any dialog: there is no system-name
        /// prompt, hard-option merge or soft-option choice. The position comes from the selected
        /// shape, which is deleted, and _options is stored on the group verbatim. dv supplies only
        /// the captions and the device info, since its INs and OUTs are not read here.
        /// </summary>
        public DrawDevice(CYROTRO.Additional.Device dv, List<ConnectorInfo> listInsCI, List<ConnectorInfo> listOutsCO, string _options)
        {

            var visioApplication = m_getVisio();
            var vDoc = visioApplication.ActiveDocument;
            var myHardOptions = new List<HardOption>();
            var mySoftOptions = new List<string>();
            _blockWidth = Properties.Settings.Default.BlockWidth;
            var spaceHeight = Properties.Settings.Default.SpaceHeight;
            var addSpace = Properties.Settings.Default.AddFirstLastSpace? spaceHeight - 4 : 0;
            addSpace += 8;
            // No modal dialog comes first here, so the window is activated straight away before
            // its selection is read.
            visioApplication.ActiveWindow.Activate();
            var vSelection = visioApplication.ActiveWindow.Selection;
            // As in the second constructor, minX and maxY receive the left and lower edges of the
            // selection's bounding box.
            vSelection.BoundingBox((short)VisBoundingBoxArgs.visBBoxUprightWH, out var minX, out var maxY, out var _, out var _);
            var selShape = vSelection.PrimaryItem;
            // The selected shape is deleted unconditionally; this constructor has no cancel path.
            selShape.Delete();

            var layers = visioApplication.ActivePage.Layers;
            var layersNames = AddLayers();
            foreach (var layer in layersNames)
            {
                layers.Add(layer);
            }

            // Each ConnectorInfo is wrapped in a Connector, so the height calculation and drawing
            // loops work on the same type as the parsed path; list order is kept and decides the
            // row order.
            List<Connector> visIn = new List<Connector>();
            foreach (var item in listInsCI) { visIn.Add(new Connector(item)); }
            List<Connector> visOut = new List<Connector>();
            foreach (var item in listOutsCO) { visOut.Add(new Connector(item)); }
            // The height comes from the wrapped lists alone; the device's INs and OUTs take no
            // part.
            var connectorHeight = BlockCalculations.BlockHeight(visIn, visOut);

            var shapesList = new List<Shape>();
            // The block is built upward from maxY, the selection's lower edge, as in the second
            // constructor.
            var vShape = visioApplication.ActivePage.DrawRectangle(minX, maxY,
                minX + MmToInches(Properties.Settings.Default.BlockWidth), maxY + MmToInches(connectorHeight));
            shapesList.Add(vShape);
            layers["Device_Border"].Add(vShape, 1);
            vShape.get_CellsSRC((short)VisSectionIndices.visSectionCharacter, (short)VisRowIndices.visRowCharacter,
                (short)VisCellIndices.visCharacterColor).FormulaU = @"RGB(0,0,0)";
            vShape.get_CellsU("Fillforegnd").FormulaU = @"RGB(255, 255, 255)";

            var sysnameShape = visioApplication.ActivePage.DrawRectangle(minX, maxY + MmToInches(connectorHeight + 1),
                minX + MmToInches(Properties.Settings.Default.BlockWidth), maxY + MmToInches(connectorHeight + 4));
            sysnameShape.get_CellsSRC((short)VisSectionIndices.visSectionCharacter, (short)VisRowIndices.visRowCharacter,
                (short)VisCellIndices.visCharacterColor).FormulaU = @"RGB(0,0,0)";
            sysnameShape.get_CellsU("Fillforegnd").FormulaU = @"RGB(255, 255, 255)";
            sysnameShape.get_CellsU(@"Geometry1.NoLine").FormulaU = @"TRUE";
            sysnameShape.get_CellsU(@"Char.Size").FormulaU = "12 pt";
            sysnameShape.get_CellsU(@"Linecolor").FormulaU = @"RGB(255,255,255)";
            sysnameShape.FillStyle = @"None";
            sysnameShape.Text = dv.Sysname;
            sysnameShape.SendToBack();
            shapesList.Add(sysnameShape);

            vShape.get_CellsSRC((short)VisSectionIndices.visSectionObject, (short)VisRowIndices.visRowLine,
                (short)VisCellIndices.visLineColor).FormulaU = @"RGB(0,0,0)";
            vShape.FillStyle = @"None";

            int countIn = 0;
            for (int i = 0; i < visIn.Count; i++)
            {
                var vcs = visIn.ElementAt(i);
                // Spacer entries in the given lists behave as elsewhere: both texts equal to
                // "SPACE" reserve an empty row.
                if (vcs.Description == "SPACE" && vcs.ConnectorInfo == "SPACE")
                {
                    countIn++;
                }
                else
                {
                    // Quantity is converted with Convert.ToInt32 on each test of the loop and
                    // again at the branch; each unit gets its own row.
                    for (int j = 0; j < Convert.ToInt32(vcs.Quantity); j++)
                    {
                        // Начало и конец стрелочки
                        double arrowStartX = minX - MmToInches(_connectorLength);
                        double arrowStartY = maxY + MmToInches(connectorHeight) - MmToInches(addSpace) - countIn * MmToInches(spaceHeight);
                        double arrowEndX = minX;
                        double arrowEndY = maxY + MmToInches(connectorHeight) - MmToInches(addSpace) - countIn * MmToInches(spaceHeight);

                        var vShape1 = visioApplication.ActivePage.DrawLine(arrowStartX, arrowStartY, arrowEndX, arrowEndY);
                        short connectorRow = vShape1.AddRow((short)VisSectionIndices.visSectionConnectionPts, (short)VisRowIndices.visRowLast,
                            (short)VisRowTags.visTagDefault);
                        vShape1.get_CellsSRC((short)VisSectionIndices.visSectionConnectionPts, connectorRow, (short)VisCellIndices.visCnnctX).Formula = "0";
                        vShape1.get_CellsSRC((short)VisSectionIndices.visSectionConnectionPts, connectorRow,
                            (short)VisCellIndices.visCnnctY).Formula = "Height*0.5";
                        vShape1.get_CellsU(@"LineWeight").Formula = @"0.25 pt";
                        vShape1.BringToFront();
                        layers[vcs.Layer].Add(vShape1, 1);
                        vShape1.get_CellsSRC((short)VisSectionIndices.visSectionObject, (short)VisRowIndices.visRowLine,
                            (short)VisCellIndices.visLineColor).FormulaU = @"RGB(0, 0, 0)";
                        shapesList.Add(vShape1);
                        // Above one unit, descriptions get " 01", " 02" and so on, and the "-"
                        // default for blank text is assigned to the wrapping Connector's
                        // Description.
                        if (Convert.ToInt32(vcs.Quantity) > 1)
                        {
                            var connectorInfo = string.IsNullOrWhiteSpace(vcs.ConnectorInfo) ? "-" : vcs.ConnectorInfo;
                            vcs.Description = string.IsNullOrWhiteSpace(vcs.Description) ? "-" : vcs.Description;
                            var indexedDescription = vcs.Description + " " + (j + 1).ToString("D2");

                            var vShape2 = visioApplication.ActivePage.DrawRectangle(minX + MmToInches(1),
                                maxY + MmToInches(connectorHeight) - MmToInches(addSpace) - countIn * MmToInches(spaceHeight) - MmToInches(_dSize),
                                minX + MmToInches(1) + MmToInches(14),
                                maxY + MmToInches(connectorHeight) - MmToInches(addSpace) - countIn * MmToInches(spaceHeight) + MmToInches(_dSize));
                            vShape2.Text = indexedDescription;
                            vShape2.get_CellsSRC((short)VisSectionIndices.visSectionCharacter, (short)VisRowIndices.visRowCharacter,
                                (short)VisCellIndices.visCharacterColor).FormulaU = @"RGB(0,0,0)";
                            vShape2.get_CellsU("Fillforegnd").FormulaU = @"RGB(255, 255, 255)";
                            vShape2.get_CellsU(@"Geometry1.NoLine").FormulaU = @"TRUE";
                            vShape2.get_CellsU(@"Char.Size").FormulaU = "5 pt";
                            vShape2.get_CellsU(@"Linecolor").FormulaU = @"RGB(255,255,255)";
                            vShape2.get_CellsSRC((short)VisSectionIndices.visSectionParagraph, (short)VisRowIndices.visRowParagraph,
                                (short)VisCellIndices.visHorzAlign).FormulaU = "0";
                            vShape2.FillStyle = @"None";
                            shapesList.Add(vShape2);

                            var vShape3 = visioApplication.ActivePage.DrawRectangle((minX) - MmToInches(2),
                                maxY + MmToInches(connectorHeight) - MmToInches(addSpace - 2) - countIn * MmToInches(spaceHeight) - MmToInches(_cSize),
                                (minX) - MmToInches(2) - MmToInches(14),
                                maxY + MmToInches(connectorHeight) - MmToInches(addSpace - 2) - countIn * MmToInches(spaceHeight) + MmToInches(_cSize));
                            vShape3.Text = connectorInfo;
                            vShape3.get_CellsSRC((short)VisSectionIndices.visSectionCharacter, (short)VisRowIndices.visRowCharacter,
                                (short)VisCellIndices.visCharacterColor).FormulaU = @"RGB(0,0,0)";
                            vShape3.get_CellsU("Fillforegnd").FormulaU = @"RGB(255, 255, 255)";
                            vShape3.get_CellsU(@"Geometry1.NoLine").FormulaU = @"TRUE";
                            vShape3.get_CellsU(@"Char.Size").FormulaU = "5 pt";
                            vShape3.get_CellsU(@"Linecolor").FormulaU = @"RGB(255,255,255)";
                            vShape3.get_CellsSRC((short)VisSectionIndices.visSectionParagraph, (short)VisRowIndices.visRowParagraph,
                                (short)VisCellIndices.visHorzAlign).FormulaU = "2";
                            vShape3.FillStyle = @"None";
                            shapesList.Add(vShape3);
                        }
                        else
                        {
                            var connectorInfo = string.IsNullOrWhiteSpace(vcs.ConnectorInfo) ? "-" : vcs.ConnectorInfo;
                            vcs.Description = string.IsNullOrWhiteSpace(vcs.Description) ? "-" : vcs.Description;
                            var indexedDescription = vcs.Description + " " + (j + 1).ToString("D2");

                            var vShape2 = visioApplication.ActivePage.DrawRectangle(minX + MmToInches(1),
                                maxY + MmToInches(connectorHeight) - MmToInches(addSpace) - countIn * MmToInches(spaceHeight) - MmToInches(_dSize),
                                minX + MmToInches(1) + MmToInches(14),
                                maxY + MmToInches(connectorHeight) - MmToInches(addSpace) - countIn * MmToInches(spaceHeight) + MmToInches(_dSize));
                            vShape2.Text = vcs.Description;
                            vShape2.get_CellsSRC((short)VisSectionIndices.visSectionCharacter, (short)VisRowIndices.visRowCharacter,
                                (short)VisCellIndices.visCharacterColor).FormulaU = @"RGB(0,0,0)";
                            vShape2.get_CellsU("Fillforegnd").FormulaU = @"RGB(255, 255, 255)";
                            vShape2.get_CellsU(@"Geometry1.NoLine").FormulaU = @"TRUE";
                            vShape2.get_CellsU(@"Char.Size").FormulaU = "5 pt";
                            vShape2.get_CellsU(@"Linecolor").FormulaU = @"RGB(255,255,255)";
                            vShape2.get_CellsSRC((short)VisSectionIndices.visSectionParagraph, (short)VisRowIndices.visRowParagraph,
                                (short)VisCellIndices.visHorzAlign).FormulaU = "0";
                            vShape2.FillStyle = @"None";
                            shapesList.Add(vShape2);

                            var vShape3 = visioApplication.ActivePage.DrawRectangle((minX) - MmToInches(2),
                                maxY + MmToInches(connectorHeight) - MmToInches(addSpace - 2) - countIn * MmToInches(spaceHeight) - MmToInches(_cSize),
                                (minX) - MmToInches(2) - MmToInches(14),
                                maxY + MmToInches(connectorHeight) - MmToInches(addSpace - 2) - countIn * MmToInches(spaceHeight) + MmToInches(_cSize));
                            vShape3.Text = connectorInfo;
                            vShape3.get_CellsSRC((short)VisSectionIndices.visSectionCharacter, (short)VisRowIndices.visRowCharacter,
                                (short)VisCellIndices.visCharacterColor).FormulaU = @"RGB(0,0,0)";
                            vShape3.get_CellsU("Fillforegnd").FormulaU = @"RGB(255, 255, 255)";
                            vShape3.get_CellsU(@"Geometry1.NoLine").FormulaU = @"TRUE";
                            vShape3.get_CellsU(@"Char.Size").FormulaU = "5 pt";
                            vShape3.get_CellsU(@"Linecolor").FormulaU = @"RGB(255,255,255)";
                            vShape3.get_CellsSRC((short)VisSectionIndices.visSectionParagraph, (short)VisRowIndices.visRowParagraph,
                                (short)VisCellIndices.visHorzAlign).FormulaU = "2";
                            vShape3.FillStyle = @"None";
                            shapesList.Add(vShape3);
                        }
                        countIn++;
                    }
                }
            }
            int countOut = 0;
            for (int i = 0; i < visOut.Count; i++)
            {
                var vcs = visOut.ElementAt(i);
                // Outputs use their own counter from 0, level with the first input row.
                if (vcs.Description == "SPACE" && vcs.ConnectorInfo == "SPACE")
                {
                    countOut++;
                }
                else
                {
                    for (int j = 0; j < Convert.ToInt32(vcs.Quantity); j++)
                    {

                        // Начало и конец линии
                        double arrowStartX = minX + MmToInches(_blockWidth);
                        double arrowStartY = maxY + MmToInches(connectorHeight) - MmToInches(addSpace) - countOut * MmToInches(spaceHeight);
                        double arrowEndX = minX + MmToInches(_blockWidth) + MmToInches(_connectorLength);
                        double arrowEndY = maxY + MmToInches(connectorHeight) - MmToInches(addSpace) - countOut * MmToInches(spaceHeight);

                        var vShape1 = visioApplication.ActivePage.DrawLine(arrowStartX, arrowStartY, arrowEndX, arrowEndY);
                        vShape1.get_CellsSRC((short)VisSectionIndices.visSectionObject, (short)VisRowIndices.visRowLine,
                            (short)VisCellIndices.visLineColor).FormulaU = @"RGB(0,0,0)";
                        vShape1.get_CellsU(@"LineWeight").Formula = @"0.25 pt";

                        short connectorRow = vShape1.AddRow((short)VisSectionIndices.visSectionConnectionPts,
                            (short)VisRowIndices.visRowLast, (short)VisRowTags.visTagDefault);
                        // The connection point sits on the stub's right, free end, where outgoing
                        // connectors can be glued.
                        vShape1.get_CellsSRC((short)VisSectionIndices.visSectionConnectionPts, connectorRow, (short)VisCellIndices.visCnnctX).Formula = "Width";
                        vShape1.get_CellsSRC((short)VisSectionIndices.visSectionConnectionPts, connectorRow,
                            (short)VisCellIndices.visCnnctY).Formula = "Height*0.5";
                        layers[vcs.Layer].Add(vShape1, 1);
                        shapesList.Add(vShape1);
                        if (Convert.ToInt32(vcs.Quantity) > 1)
                        {
                            var connectorInfo = string.IsNullOrWhiteSpace(vcs.ConnectorInfo) ? "-" : vcs.ConnectorInfo;
                            vcs.Description = string.IsNullOrWhiteSpace(vcs.Description) ? "-" : vcs.Description;
                            var indexedDescription = vcs.Description + " " + (j + 1).ToString("D2");

                            var vShape2 = visioApplication.ActivePage.DrawRectangle(minX + MmToInches(_blockWidth) - MmToInches(1) - MmToInches(14),
                                maxY + MmToInches(connectorHeight) - MmToInches(addSpace) - countOut * MmToInches(spaceHeight) - MmToInches(_dSize),
                                minX + MmToInches(_blockWidth) - MmToInches(1),
                                maxY + MmToInches(connectorHeight) - MmToInches(addSpace) - countOut * MmToInches(spaceHeight) + MmToInches(_dSize));
                            vShape2.Text = indexedDescription;
                            vShape2.get_CellsSRC((short)VisSectionIndices.visSectionCharacter, (short)VisRowIndices.visRowCharacter,
                                (short)VisCellIndices.visCharacterColor).FormulaU = @"RGB(0,0,0)";
                            vShape2.get_CellsU("Fillforegnd").FormulaU = @"RGB(255, 255, 255)";
                            vShape2.get_CellsU(@"Geometry1.NoLine").FormulaU = @"TRUE";
                            vShape2.get_CellsU(@"Char.Size").FormulaU = "5 pt";
                            vShape2.get_CellsU(@"Linecolor").FormulaU = @"RGB(255,255,255)";
                            vShape2.get_CellsSRC((short)VisSectionIndices.visSectionParagraph, (short)VisRowIndices.visRowParagraph,
                                (short)VisCellIndices.visHorzAlign).FormulaU = "2";
                            vShape2.FillStyle = @"None";
                            shapesList.Add(vShape2);

                            var vShape3 = visioApplication.ActivePage.DrawRectangle((minX + MmToInches(_blockWidth)) + MmToInches(2),
                                maxY + MmToInches(connectorHeight) - MmToInches(addSpace - 2) - countOut * MmToInches(spaceHeight) - MmToInches(_cSize),
                                (minX + MmToInches(_blockWidth)) + MmToInches(2) + MmToInches(14),
                                maxY + MmToInches(connectorHeight) - MmToInches(addSpace - 2) - countOut * MmToInches(spaceHeight) + MmToInches(_cSize));
                            vShape3.Text = connectorInfo;
                            vShape3.get_CellsSRC((short)VisSectionIndices.visSectionCharacter, (short)VisRowIndices.visRowCharacter,
                                (short)VisCellIndices.visCharacterColor).FormulaU = @"RGB(0,0,0)";
                            vShape3.get_CellsU("Fillforegnd").FormulaU = @"RGB(255, 255, 255)";
                            vShape3.get_CellsU(@"Geometry1.NoLine").FormulaU = @"TRUE";
                            vShape3.get_CellsU(@"Char.Size").FormulaU = "5 pt";
                            vShape3.get_CellsU(@"Linecolor").FormulaU = @"RGB(255,255,255)";
                            vShape3.get_CellsSRC((short)VisSectionIndices.visSectionParagraph, (short)VisRowIndices.visRowParagraph,
                                (short)VisCellIndices.visHorzAlign).FormulaU = "0";
                            vShape3.FillStyle = @"None";
                            shapesList.Add(vShape3);
                        }
                        else
                        {
                            var connectorInfo = string.IsNullOrWhiteSpace(vcs.ConnectorInfo) ? "-" : vcs.ConnectorInfo;
                            vcs.Description = string.IsNullOrWhiteSpace(vcs.Description) ? "-" : vcs.Description;
                           

                            var vShape2 = visioApplication.ActivePage.DrawRectangle(minX + MmToInches(_blockWidth) - MmToInches(1) - MmToInches(14),
                                maxY + MmToInches(connectorHeight) - MmToInches(addSpace) - countOut * MmToInches(spaceHeight) - MmToInches(_dSize),
                                minX + MmToInches(_blockWidth) - MmToInches(1),
                                maxY + MmToInches(connectorHeight) - MmToInches(addSpace) - countOut * MmToInches(spaceHeight) + MmToInches(_dSize));
                            vShape2.Text = vcs.Description;
                            vShape2.get_CellsSRC((short)VisSectionIndices.visSectionCharacter, (short)VisRowIndices.visRowCharacter,
                                (short)VisCellIndices.visCharacterColor).FormulaU = @"RGB(0,0,0)";
                            vShape2.get_CellsU("Fillforegnd").FormulaU = @"RGB(255, 255, 255)";
                            vShape2.get_CellsU(@"Geometry1.NoLine").FormulaU = @"TRUE";
                            vShape2.get_CellsU(@"Char.Size").FormulaU = "5 pt";
                            vShape2.get_CellsU(@"Linecolor").FormulaU = @"RGB(255,255,255)";
                            vShape2.get_CellsSRC((short)VisSectionIndices.visSectionParagraph, (short)VisRowIndices.visRowParagraph,
                                (short)VisCellIndices.visHorzAlign).FormulaU = "2";
                            vShape2.FillStyle = @"None";
                            shapesList.Add(vShape2);

                            var vShape3 = visioApplication.ActivePage.DrawRectangle((minX + MmToInches(_blockWidth)) + MmToInches(2),
                                maxY + MmToInches(connectorHeight) - MmToInches(addSpace - 2) - countOut * MmToInches(spaceHeight) - MmToInches(_cSize),
                                (minX + MmToInches(_blockWidth)) + MmToInches(2) + MmToInches(14),
                                maxY + MmToInches(connectorHeight) - MmToInches(addSpace - 2) - countOut * MmToInches(spaceHeight) + MmToInches(_cSize));
                            vShape3.Text = connectorInfo;
                            vShape3.get_CellsSRC((short)VisSectionIndices.visSectionCharacter, (short)VisRowIndices.visRowCharacter,
                                (short)VisCellIndices.visCharacterColor).FormulaU = @"RGB(0,0,0)";
                            vShape3.get_CellsU("Fillforegnd").FormulaU = @"RGB(255, 255, 255)";
                            vShape3.get_CellsU(@"Geometry1.NoLine").FormulaU = @"TRUE";
                            vShape3.get_CellsU(@"Char.Size").FormulaU = "5 pt";
                            vShape3.get_CellsU(@"Linecolor").FormulaU = @"RGB(255,255,255)";
                            vShape3.get_CellsSRC((short)VisSectionIndices.visSectionParagraph, (short)VisRowIndices.visRowParagraph,
                                (short)VisCellIndices.visHorzAlign).FormulaU = "0";
                            vShape3.FillStyle = @"None";
                            shapesList.Add(vShape3);
                        }
                        countOut++;

                    }
                }
            }
            // Caption geometry matches the other constructors: centred on minX plus half the
            // width, with the manufacturer 0.5 mm to 3.5 mm and the model 3 mm to 6 mm below the
            // top edge.
            var cX = (minX + minX + MmToInches(Properties.Settings.Default.BlockWidth)) / 2;
            var cY = maxY + MmToInches(connectorHeight - 2);
            var v1 = visioApplication.ActivePage.DrawRectangle(cX - MmToInches(15),
                cY - MmToInches(1.5), cX + MmToInches(15), cY + MmToInches(1.5));
            v1.Text = dv.Manufacturer;
            v1.get_CellsSRC((short)VisSectionIndices.visSectionCharacter, (short)VisRowIndices.visRowCharacter,
                (short)VisCellIndices.visCharacterColor).FormulaU = @"RGB(0,0,0)";
            v1.get_CellsU("Fillforegnd").FormulaU = @"RGB(255, 255, 255)";
            v1.get_CellsU(@"Geometry1.NoLine").FormulaU = @"TRUE";
            v1.get_CellsU(@"Geometry1.NoLine").FormulaU = @"TRUE";
            v1.get_CellsU(@"Char.Size").FormulaU = "7 pt";
            v1.get_CellsU(@"Linecolor").FormulaU = @"RGB(255,255,255)";
            v1.FillStyle = @"None";
            shapesList.Add(v1);

            var cX1 = (minX + minX + MmToInches(Properties.Settings.Default.BlockWidth)) / 2;
            var cY1 = maxY + MmToInches(connectorHeight - 2);
            var v2 = visioApplication.ActivePage.DrawRectangle(cX1 - MmToInches(15),
                cY1 - MmToInches(4), cX1 + MmToInches(15), cY1 - MmToInches(1));
            v2.Text = dv.Model;
            v2.get_CellsSRC((short)VisSectionIndices.visSectionCharacter, (short)VisRowIndices.visRowCharacter,
                (short)VisCellIndices.visCharacterColor).FormulaU = @"RGB(0,0,0)";
            v2.get_CellsU("Fillforegnd").FormulaU = @"RGB(255, 255, 255)";
            v2.get_CellsU(@"Geometry1.NoLine").FormulaU = @"TRUE";
            v2.get_CellsU(@"Char.Size").FormulaU = "7 pt";
            v2.get_CellsU(@"Linecolor").FormulaU = @"RGB(255,255,255)";
            v2.FillStyle = @"None";
            shapesList.Add(v2);

            // The power caption sits 1 mm to 4 mm below maxY.
            var cX2 = (minX + minX + MmToInches(Properties.Settings.Default.BlockWidth)) / 2;
            var cY2 = maxY;
            var v3 = visioApplication.ActivePage.DrawRectangle(cX2 - MmToInches(15),
                cY2 - MmToInches(4), cX2 + MmToInches(15), cY2 - MmToInches(1));
            v3.Text = dv.Power + " W";
            v3.get_CellsSRC((short)VisSectionIndices.visSectionCharacter, (short)VisRowIndices.visRowCharacter,
                (short)VisCellIndices.visCharacterColor).FormulaU = @"RGB(0,0,0)";
            v3.get_CellsU("Fillforegnd").FormulaU = @"RGB(255, 255, 255)";
            v3.get_CellsU(@"Geometry1.NoLine").FormulaU = @"TRUE";
            v3.get_CellsU(@"Char.Size").FormulaU = "7 pt";
            v3.get_CellsU(@"Linecolor").FormulaU = @"RGB(255,255,255)";
            v3.FillStyle = @"None";
            shapesList.Add(v3);

            // Grouping again goes through a cleared window selection holding exactly the shapes in
            // shapesList.
            var s = visioApplication.ActiveWindow.Selection;
            s.DeselectAll();
            foreach (var item in shapesList)
            {
                s.Select(item, (short)VisSelectArgs.visSelect);
            }
            var groupShape = s.Group();
            // Device info is attached to the group before Data2 is set, as in the other
            // constructors.
            GalririoItemsMethods.SetDeviceInfo(groupShape, dv, "Device", "Not Rack");
            // _options is stored unchanged; the other constructors write a hard "???" list, "|||"
            // and a soft "???" list into this same field.
            groupShape.Data2 = _options;
        }

        /// <summary>
        /// Attaches by ProgID to a Visio instance already registered in the running object table.
        /// When none is running, GetActiveObject throws a COMException, which ends the calling
        /// constructor before anything is drawn because each constructor calls this first. Each
        /// constructor calls it once and uses the result for all page, window and layer access.
        /// </summary>
        private Application m_getVisio()
        {
            Application visioApp;
            object visLink = Marshal.GetActiveObject(VisioAppID);
            visioApp = (Application)visLink;
            return visioApp;
        }
    }
}
