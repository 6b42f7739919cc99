/*
 * Draws outline masks on the active page of a running Visio instance, around parts of the selected
 * device shape. The constructor does all the work: it attaches to Visio, takes the selection's
 * bounding box and primary shape, and, when that shape's Data1 contains "Device", scans its
 * sub-shapes. Each empty-text sub-shape whose width equals the configured block width gets a
 * rectangle, a polyline outline or a rounded rectangle, chosen by type. The horizontal offset
 * comes from the character size of a label found by GetConnectorTextSize, converted with
 * MmToInches. Any exception is reported in a message box.
 */
using CYROTRO.Additional;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using static CYROTRO.Additional.AvicadItemsViewModel;

namespace CYROTRO.Masks
{
    class MasksClass
    {
        private const string VisioAppID = "visio.application";

        /// <summary>
        /// Attaches to an already running Visio by its ProgID; if none is running, GetActiveObject
        /// throws, and the constructor's catch reports it.
        /// </summary>
        private Microsoft.Office.Interop.Visio.Application m_getVisio()
        {
            Microsoft.Office.Interop.Visio.Application visioObjRef;
            object anyObjectRef;
            anyObjectRef = Marshal.GetActiveObject(VisioAppID);
            visioObjRef = (Microsoft.Office.Interop.Visio.Application)anyObjectRef;
            return visioObjRef;
        }

        public MasksClass(string type, bool connectors, string spaces)
        {
            try
            {
                Microsoft.Office.Interop.Visio.Application visio = m_getVisio();
                Microsoft.Office.Interop.Visio.Document thisDocument = visio.ActiveDocument;
                Microsoft.Office.Interop.Visio.Selection thisSelection = visio.ActiveWindow.Selection;
                double x1, y1, x2, y2;
                // Sub-shape boxes below are added to x1 and y1, so each mask is placed relative to
                // this corner of the selection.
                thisSelection.BoundingBox(1, out x1, out y1, out x2, out y2);
                Microsoft.Office.Interop.Visio.Shape selectedDevice = thisSelection.PrimaryItem;
                // Shapes without "Device" in Data1 get no mask, and no message is shown.
                if (selectedDevice.Data1.Contains("Device"))
                {
                    GalririoItem devInfo = GalririoItemsMethods.GetDeviceInfo(selectedDevice);
                    Microsoft.Office.Interop.Visio.Shapes shapes = selectedDevice.Shapes;
                    int textSize = GetConnectorTextSize(shapes, devInfo);

                    Microsoft.Office.Interop.Visio.Shape connectorShape = null;

                    // For textSize 8, origin is 5 and diff = MmToInches(5 - 8 + 5) = 2 mm (about
                    // 0.0787 in); for textSize 3, origin is -5 and diff is -3 mm; for exactly 5,
                    // or 0 when no label was found, diff is 0.
                    double origin = 0;
                    if (MmToInches(textSize - 5) > 0) { origin = 5; }
                    else if (MmToInches(textSize - 5) < 0) { origin = -5; }
                    double diff = MmToInches(5 - textSize + origin);
                    foreach (Microsoft.Office.Interop.Visio.Shape item in shapes)
                    {
                        double shapeX1, shapeY1, shapeX2, shapeY2;
                        item.BoundingBox(1, out shapeX1, out shapeY1, out shapeX2, out shapeY2);
                        double sizeW = shapeX2 - shapeX1;
                        // Both widths are rounded to 5 decimal inches before comparison, so a tiny
                        // floating difference in Visio's result still matches the configured
                        // width, which is in millimetres.
                        double blockW = MmToInches(Properties.Settings.Default.BlockWidth);
                        // Only sub-shapes with no text are masked; labelled sub-shapes are
                        // skipped.
                        if (string.IsNullOrEmpty(item.Text))
                        {
                            if (Math.Round(sizeW, 5) == Math.Round(blockW, 5))
                            {
                                if (type == "Rectangle")
                                {
                                    // The rectangle covers the sub-shape's width shifted right by
                                    // diff and extends 5 mm below and above it.
                                    Microsoft.Office.Interop.Visio.Shape newShape = visio.ActivePage.DrawRectangle(
                                        x1 + shapeX1 + diff, y1 + shapeY1 - MmToInches(5),
                                        x1 + shapeX2 + diff, y1 + shapeY2 + MmToInches(5)
                                    );
                                    newShape.get_CellsSRC((short)Microsoft.Office.Interop.Visio.VisSectionIndices.visSectionCharacter, (short)Microsoft.Office.Interop.Visio.VisRowIndices.visRowCharacter, (short)Microsoft.Office.Interop.Visio.VisCellIndices.visCharacterColor).FormulaU = "RGB(0,0,0)";
                                    newShape.get_CellsU("Fillforegnd").FormulaU = "RGB(255, 255, 255)"; ;
                                    newShape.FillStyle = "None";
                                    // Set the new shape to TOP
                                    newShape.BringToFront();
                                }
                                else if (type == "Hexagon")
                                {
                                    List<double> xyList = new List<double>();
                                    xyList.Add(x1 + shapeX1 + diff);
                                    xyList.Add(y1 + shapeY1 - MmToInches(2.5));
                                    xyList.Add(x1 + shapeX1 + diff);
                                    xyList.Add(y1 + shapeY2 + MmToInches(2.5));
                                    xyList.Add(x1 + shapeX1 + MmToInches(2.5) + diff);
                                    xyList.Add(y1 + shapeY2 + MmToInches(5));
                                    xyList.Add(x1 + shapeX2 - MmToInches(2.5) + diff);
                                    xyList.Add(y1 + shapeY2 + MmToInches(5));
                                    xyList.Add(x1 + shapeX2 + diff);
                                    xyList.Add(y1 + shapeY2 + MmToInches(2.5));
                                    xyList.Add(x1 + shapeX2 + diff);
                                    xyList.Add(y1 + shapeY1 - MmToInches(2.5));
                                    xyList.Add(x1 + shapeX2 - MmToInches(2.5) + diff);
                                    xyList.Add(y1 + shapeY1 - MmToInches(5));
                                    xyList.Add(x1 + shapeX1 + MmToInches(2.5) + diff);
                                    xyList.Add(y1 + shapeY1 - MmToInches(5));
                                    xyList.Add(x1 + shapeX1 + diff);
                                    xyList.Add(y1 + shapeY1 - MmToInches(2.5));

                                    Array xyArray = xyList.ToArray();
                                    // DrawPolyline takes the flat coordinate array by reference,
                                    // in page inches.
                                    Microsoft.Office.Interop.Visio.Shape newShape = visio.ActivePage.DrawPolyline(ref xyArray, 0);
                                    newShape.get_CellsSRC((short)Microsoft.Office.Interop.Visio.VisSectionIndices.visSectionCharacter, (short)Microsoft.Office.Interop.Visio.VisRowIndices.visRowCharacter, (short)Microsoft.Office.Interop.Visio.VisCellIndices.visCharacterColor).FormulaU = "RGB(0,0,0)";
                                    newShape.get_CellsU("Fillforegnd").FormulaU = "RGB(255, 255, 255)"; ;
                                    newShape.FillStyle = "None";
                                    // Set the new shape to TOP
                                    newShape.BringToFront();
                                }
                                else if (type == "Rounded")
                                {
                                    Microsoft.Office.Interop.Visio.Shape newShape = visio.ActivePage.DrawRectangle(
                                        x1 + shapeX1 + diff, y1 + shapeY1 - MmToInches(5),
                                        x1 + shapeX2 + diff, y1 + shapeY2 + MmToInches(5)
                                    );
                                    newShape.get_CellsSRC((short)Microsoft.Office.Interop.Visio.VisSectionIndices.visSectionCharacter, (short)Microsoft.Office.Interop.Visio.VisRowIndices.visRowCharacter, (short)Microsoft.Office.Interop.Visio.VisCellIndices.visCharacterColor).FormulaU = "RGB(0,0,0)";
                                    newShape.get_CellsU("Fillforegnd").FormulaU = "RGB(255, 255, 255)";
                                    newShape.FillStyle = "None";
                                    newShape.BringToFront();
                                    // Same box as Rectangle, with corner rounding of 2.5 mm
                                    // applied after drawing.
                                    newShape.get_Cells("Rounding").ResultIUForce = MmToInches(2.5);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception error)
            {
                // This also covers the case where no Visio is running, there is no selection, or
                // GetConnectorTextSize cannot parse a size.
                MessageBox.Show(error.Message + "\nPossibly you have chosen the entity with the wrong type", "Information");
            }
        }

        /// <summary>
        /// Returns the character size of the first sub-shape whose text is non-empty and differs
        /// from the model, manufacturer, sysname and the power followed by " W", or 0 when none
        /// qualifies. The size is the leading number of the Char.Size formula, e.g. "8 pt" splits
        /// to "8" and gives 8; a formula that does not start with a number makes Convert throw.
        /// </summary>
        private int GetConnectorTextSize(Microsoft.Office.Interop.Visio.Shapes shapes, GalririoItem avi)
        {
            foreach (Microsoft.Office.Interop.Visio.Shape shape in shapes)
            {
                if (shape.Text != avi.Model && shape.Text != avi.Manufacturer && shape.Text != avi.Sysname && shape.Text != "" && shape.Text != avi.Power + " W")
                {
                    string horzAlign = shape.get_CellsSRC((short)Microsoft.Office.Interop.Visio.VisSectionIndices.visSectionParagraph, (short)Microsoft.Office.Interop.Visio.VisRowIndices.visRowParagraph, (short)Microsoft.Office.Interop.Visio.VisCellIndices.visHorzAlign).FormulaU;
                    double width = shape.get_Cells("Width").ResultIU;
                    double locPinX = shape.get_Cells("LocPinX").ResultIU;
                    string charSize = shape.get_Cells("Char.Size").FormulaU;
                    short size = Convert.ToInt16(charSize.Split(' ').ElementAt(0));
                    return size;
                }
            }
            return 0;
        }

        /// <summary>
        /// Divides by 25.4 millimetres per inch, e.g. 5 mm becomes about 0.19685 in.
        /// </summary>
        private double MmToInches(double value)
        {
            return value / 25.4;
        }
    }
}
