/*
 * Draws one device or panel as an outlined rectangle inside a rack shape that is already on a
 * Visio page, placed at a chosen rack unit. The constructor reads the rack's width, unit count and
 * depth from its stored description with a regular expression. It then computes the rectangle's
 * position from those numbers and from the rack shape's bounding box, draws and styles it, and
 * tags it with device or panel data. Last, it refreshes cable labels with a text naming the rack
 * and unit. Nothing is drawn unless the description matches the expected pattern.
 */
using CYROTRO.Additional;
using static CYROTRO.Additional.AvicadItemsViewModel;
using Microsoft.Office.Interop.Visio;
using System;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;

namespace CYROTRO.Drawing
{
    /// <summary>
    /// Does all its work in the constructor; creating an instance draws the shape.
    /// </summary>
    class DrawDeviceInRack
    {
        double _dSize = 1.5;
        double _cSize = 1.0;
        /// <summary>
        /// ProgID used to attach to a Visio instance that is already running.
        /// </summary>
        const string VisioAppID = "visio.application";
        double _connectorLength = 6;
        double _blockWidth = 32;
        /// <summary>
        /// Converts millimetres to inches, the unit the Visio page coordinates use here.
        /// </summary>
        double MmToInches(double value)
        {
            return (value / 25.4);
        }
        /// <summary>
        /// Height and width are divided by 10 before conversion, so 445 becomes 44.5 mm, about 1.75
        /// in. Side selects the branch; front only matters when side is true.
        /// </summary>
        public DrawDeviceInRack(GalririoItem avi, Page page, double height, double width, Shape rackAvi, double selectedUnit, bool side, bool front, GalririoItem rack)
        {
            Application vApp = m_getVisio();
            Document vDoc = vApp.ActiveDocument;
            vApp.ActiveWindow.Activate();

            string aviView = avi.Location;
            // Label used for cable updates, e.g. sysname "R1", unit 3 and model "M" give "R1, Unit
            // 03, M"; Convert.ToInt16 rounds a fractional unit before it is padded to two digits.
            string cableText = rack.Sysname + ", Unit " + Convert.ToInt16(selectedUnit).ToString("D2") + ", " + rack.Model;

            double realHeight = MmToInches(height / 10.0);
            double realWidth = MmToInches(width / 10.0);

            GalririoItem rackInfo = GalririoItemsMethods.GetDeviceInfo(rackAvi);
            // Groups 4, 6 and 12 capture width, unit count and depth; for "Rack, width 600, 42
            // units, depth 800" they are 600, 42 and 800.
            Regex rackFrontSideRegex = new Regex(@"(Rack, )(width)( )(\d+)(, )(\d+)( )(units)(, )(depth)( )(\d+)");


            if (side == false)
            {
                double rackAviX, rackAviY, rackAviWidth, rackAviHeight;
                // The returned width and height are used as the right and top page coordinates of
                // the rack in every placement below.
                rackAvi.BoundingBox((short)VisBoundingBoxArgs.visBBoxUprightWH, out rackAviX, out rackAviY, out rackAviWidth, out rackAviHeight);


                if (rackFrontSideRegex.IsMatch(rackInfo.Description))
                {
                    Match rackInfoMatch = rackFrontSideRegex.Match(rackInfo.Description);
                    // The variable named rackDepth holds group 6, the unit count, which drives the
                    // vertical position.
                    double rackDepth = Convert.ToDouble(rackInfoMatch.Groups[6].Value);
                    double rackWidth = Convert.ToDouble(rackInfoMatch.Groups[4].Value);
                    // Top-down offset in mm is (units − unit + 1) × 4.4 + 4; for 42 units at unit
                    // 1 that is 188.8 mm, about 7.43 in below the top. The left edge sits at the
                    // rack's right coordinate minus the described width (600 → 60 mm).
                    Shape deviceInterface = page.DrawRectangle(
                        rackAviWidth - MmToInches(rackWidth / 10.0),
                        rackAviHeight - MmToInches(((rackDepth - selectedUnit + 1) * 4.4) + 4),
                        rackAviWidth - MmToInches(rackWidth / 10.0) + realWidth,
                        rackAviHeight - MmToInches(((rackDepth - selectedUnit + 1) * 4.4) + 4) + realHeight);

                    deviceInterface.Text = avi.Sysname;
                    // The foreground is set black and then white; with NoFill TRUE the rectangle
                    // stays transparent and only its black outline and 9 pt text show.
                    deviceInterface.get_CellsSRC((short)VisSectionIndices.visSectionObject,
                                                (short)VisRowIndices.visRowFill,
                                                (short)VisCellIndices.visFillForegnd).FormulaU = "RGB(0,0,0)";
                    deviceInterface.get_CellsU("Fillforegnd").FormulaU = "RGB(255, 255, 255)";
                    deviceInterface.get_CellsU("Geometry1.NoFill").FormulaU = "TRUE";
                    deviceInterface.Cells["Linecolor"].FormulaU = "RGB(0,0,0)";
                    deviceInterface.Cells["Char.Size"].FormulaU = "9 pt";
                    // Any type other than "Device" is stored with the panel variant of the data
                    // setter.
                    if (avi.Type == "Device")
                    {
                        
                        GalririoItemsMethods.SetDeviceInfo(deviceInterface, avi, avi.Type, "Rack");
                    }
                    else
                    {
                        GalririoItemsMethods.SetDeviceInfoPanel(deviceInterface, avi, avi.Type, "Rack");
                    }
                }


            }
            else if (side == true)
            {

                double rackAviX, rackAviY, rackAviWidth, rackAviHeight;
                rackAvi.BoundingBox((short)VisBoundingBoxArgs.visBBoxUprightWH, out rackAviX, out rackAviY, out rackAviWidth, out rackAviHeight);


                if (rackFrontSideRegex.IsMatch(rackInfo.Description))
                {
                    Match rackInfoMatch = rackFrontSideRegex.Match(rackInfo.Description);
                    double rackDepth = Convert.ToDouble(rackInfoMatch.Groups[6].Value);
                    // In the side view the horizontal offset comes from group 12, the depth,
                    // instead of the width.
                    double rackWidth = Convert.ToDouble(rackInfoMatch.Groups[12].Value);
                    if (front == true)
                    {
                        Shape deviceInterface = page.DrawRectangle(
                            rackAviWidth - MmToInches(rackWidth / 10.0),
                            rackAviHeight - MmToInches(((rackDepth - selectedUnit + 1) * 4.4) + 4),
                            rackAviWidth - MmToInches(rackWidth / 10.0) + realWidth,
                            rackAviHeight - MmToInches(((rackDepth - selectedUnit + 1) * 4.4) + 4) + realHeight);

                        deviceInterface.Text = avi.Sysname;
                        deviceInterface.get_CellsSRC((short)VisSectionIndices.visSectionObject,
                                                    (short)VisRowIndices.visRowFill,
                                                    (short)VisCellIndices.visFillForegnd).FormulaU = "RGB(0,0,0)";
                        deviceInterface.get_CellsU("Fillforegnd").FormulaU = "RGB(255, 255, 255)";
                        deviceInterface.get_CellsU("Geometry1.NoFill").FormulaU = "TRUE";
                        deviceInterface.Cells["Linecolor"].FormulaU = "RGB(0,0,0)";
                        deviceInterface.Cells["Char.Size"].FormulaU = "9 pt";
                        if (avi.Type == "Device")
                        {
                            GalririoItemsMethods.SetDeviceInfo(deviceInterface, avi, avi.Type, "Rack");
                        }
                        else
                        {
                            GalririoItemsMethods.SetDeviceInfoPanel(deviceInterface, avi, avi.Type, "Rack");
                        }
                    }
                    else if (front == false)
                    {
                        // The rear view anchors the rectangle to the rack's right coordinate and
                        // extends it leftward by the device width.
                        Shape deviceInterface = page.DrawRectangle(
                             rackAviWidth,
                            rackAviHeight - MmToInches(((rackDepth - selectedUnit + 1) * 4.4) + 4),
                             rackAviWidth - realWidth,
                            rackAviHeight - MmToInches(((rackDepth - selectedUnit + 1) * 4.4) + 4) + realHeight);

                        deviceInterface.Text = avi.Sysname;
                        deviceInterface.get_CellsSRC((short)VisSectionIndices.visSectionObject,
                                                    (short)VisRowIndices.visRowFill,
                                                    (short)VisCellIndices.visFillForegnd).FormulaU = "RGB(0,0,0)";
                        deviceInterface.get_CellsU("Fillforegnd").FormulaU = "RGB(255, 255, 255)";
                        deviceInterface.get_CellsU("Geometry1.NoFill").FormulaU = "TRUE";
                        deviceInterface.Cells["Linecolor"].FormulaU = "RGB(0,0,0)";
                        deviceInterface.Cells["Char.Size"].FormulaU = "9 pt";
                        if (avi.Type == "Device")
                        {
                            GalririoItemsMethods.SetDeviceInfo(deviceInterface, avi, avi.Type, "Rack");
                        }
                        else
                        {
                            GalririoItemsMethods.SetDeviceInfoPanel(deviceInterface, avi, avi.Type, "Rack");
                        }
                    }


                }



            }
            // Cable labels are updated only when the description matched, so nothing is refreshed
            // for an unparsed rack or a rack whose model is "Side".
            if (rack.Model != "Side" && rackFrontSideRegex.IsMatch(rackInfo.Description))
            {
                DrawCardInChassis.UpdateCables(vApp, avi.Sysname, aviView, cableText, "Rack");
            }
        }
        /// <summary>
        /// Marshal.GetActiveObject throws a COMException if no Visio instance is running.
        /// </summary>
        Microsoft.Office.Interop.Visio.Application m_getVisio()
        {
            Microsoft.Office.Interop.Visio.Application functionReturnValue;
            object COMVisApp = Marshal.GetActiveObject(VisioAppID);
            functionReturnValue = (Microsoft.Office.Interop.Visio.Application)COMVisApp;
            return functionReturnValue;
        }



    }
}
