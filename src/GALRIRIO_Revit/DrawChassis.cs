/*
 * Draws a chassis on the active Visio page in place of the selected shape. The device's width,
 * height and depth are read from the SQLite table by manufacturer and model. The old selection and
 * any chassis with the same Sysname are deleted, then an outline, a name strip, row and slot
 * number labels and divider lines are drawn. Configuration "V" stacks rows as horizontal bands
 * split into slots across the width; any other value turns rows into vertical columns split into
 * slots down the height. All drawn shapes are collected, grouped and tagged as a "Chassis" with a
 * rows x slots comment.
 */
using System;
using Microsoft.Office.Interop.Visio;
using System.Xml;
using System.Runtime.InteropServices;
using System.Collections.Generic;
using System.Linq;
using CYROTRO.Additional;
using CYROTRO.SQLite;
using Application = System.Windows.Application;

namespace GALRIRIO_Revit
{
    public class DrawChassis
    {
        private const string VisioAppID = "visio.application";
        
        /// <summary>
        /// Multiplies to convert inches to mm.
        /// </summary>
        private const double _inchToMm = 25.4;
        /// <summary>
        /// Multiplies to convert foot to mm.
        /// </summary>
        private const double _footToMm = 304.79999999999995;
        /// <summary>
        /// Width for a block. Value 32.
        /// </summary>
        private const double _blockWidth = 32;
        /// <summary>
        /// Length of connector. Value 6.
        /// </summary>
        private const double _connectorLength = 6;
        /// <summary>
        /// Height of a rack unit.
        /// </summary>
        private const double _rackUnit = 4.4;
        private const double _unitSign = 2;

        #region Public Classes
        /// <summary>
        /// Public class for points.
        /// </summary>
        public class PointD
        {
            /// <summary>
            /// The X value of a point.
            /// </summary>
            public double X { get; set; }
            /// <summary>
            /// The Y value of a point.
            /// </summary>
            public double Y { get; set; }
            /// <summary>
            /// Constructor for points.
            /// </summary>
            /// <param name="x">The X value of a point.</param>
            /// <param name="y">The Y value of a point.</param>
            public PointD(double x, double y)
            {
                X = x;
                Y = y;
            }
        }
        #endregion
        /// <summary>
        /// All drawing happens in the constructor. It needs a running Visio with a selection whose
        /// primary item is the shape to replace.
        /// </summary>
        public DrawChassis(Device dv, string chassisConfiguration, int rows, int slots)
        {
            Microsoft.Office.Interop.Visio.Application app = m_getVisio();
            Document doc = app.ActiveDocument;
            app.ActiveWindow.Activate();

            Selection currentSelection = app.ActiveWindow.Selection;
            double origX, origY, destX, destY;

            // origX and origY are the selection's left and bottom. The chassis hangs down from
            // origY, and its labels are stacked above that line.
            currentSelection.BoundingBox((short)VisBoundingBoxArgs.visBBoxUprightWH, out origX, out origY,
                                         out destX, out destY);

            string manufacturer = dv.Manufacturer;
            string model = dv.Model;

            List<string> queryResults = new List<string>();

            try
            {
                // Single quotes are doubled so that names containing ' stay inside the SQL
                // literals. The query returns one string shaped Width?Height?Depth, which is split
                // on '?' into three parts.
                string sqlResults = SQLiteMethods.GetSizeSQLite(manufacturer,
                    "SELECT Width || '?' || Height || '?' || Depth from Full_Table WHERE upper(Manufacturer) =  '" +
                        manufacturer.ToUpper().Replace("'", "''")
                        + "' AND upper(Model) = '" + model.ToUpper().Replace("'", "''") + "'");
                queryResults = sqlResults.Split('?').ToList();
            }
            catch (Exception ex)
            {
                string sqlError = ex.Message;
                // A failed lookup returns before anything in the drawing is deleted.
                System.Windows.MessageBox.Show("\nThe device doesn't exist in your database");
                return;
            }

            //delete old chassis
            Shape oldFrame = currentSelection.PrimaryItem;
            // The selection is deleted first, then any remaining chassis tagged with the same
            // Sysname, so drawing a chassis again doesn't leave a duplicate.
            oldFrame.Delete();

            RemoveExistingFrame(dv, app);


            //database sizes are given in inches
            double fWidth = XmlConvert.ToDouble(queryResults[0]);
            double fHeight = XmlConvert.ToDouble(queryResults[1]);
            double fDepth = XmlConvert.ToDouble(queryResults[2]);

            List<Shape> chassisElements = new List<Shape>();
            //outline frame
            Shape labelx = app.ActivePage.DrawRectangle(origX, origY + 0.2, origX + MmToFoot(fWidth), origY + 0.4);
            labelx.Text = dv.Sysname;
            chassisElements.Add(labelx);

            // The outline runs from origY down by the converted height, with black text and white
            // fill.
            Shape frame = app.ActivePage.DrawRectangle(origX, origY, origX + MmToFoot(fWidth),
                                                       origY - MmToFoot(fHeight));
            frame.CellsSRC[(short)VisSectionIndices.visSectionCharacter, (short)VisRowIndices.visRowCharacter, (short)VisCellIndices.visCharacterColor].FormulaU = "RGB(0,0,0)";
            frame.CellsU["Fillforegnd"].FormulaU = "RGB(255, 255, 255)";
            chassisElements.Add(frame);

            //get slot size and row size
            double slotWidth = MmToFoot(fWidth);
            double slotHeight = MmToFoot(fHeight);

            PointD P1 = new PointD(origX, origY);

            if (chassisConfiguration == "V")
            {
                // Example: a width of 1.5833 with 4 slots gives a slot width of 0.3958. The height
                // is split by rows, and ticks are 20% of a row's height.
                double width = slotWidth / slots;
                double height = slotHeight / rows;
                double heighttick = (slotHeight / rows) * .2;

                for (int i = 0; i < rows; i++)
                {
                    // Row 0's top edge is the outline itself, so separators start at row 1.
                    if (i != 0)
                    {
                        //row line
                        PointD rowline1 = new PointD(P1.X, P1.Y - height * i);
                        PointD rowline2 = new PointD(P1.X + slotWidth, P1.Y - height * i);

                        chassisElements.Add(CreateLine(rowline1, rowline2, app));
                    }

                    chassisElements.Add(RowNumbers(slotHeight, slotWidth, i, chassisConfiguration, P1, app, width, height));

                    //draw internal slot lines
                    for (int j = 0; j < slots; j++)
                    {
                        // At each inner slot boundary two short ticks are drawn, one down from the
                        // row's top and one up from its bottom, in place of a full divider.
                        if (j != 0)
                        {
                            //center line on the row axis
                            PointD line1_1 = new PointD(P1.X + width * j, P1.Y - height * i);
                            PointD line1_2 = new PointD(P1.X + width * j, P1.Y - height * i - heighttick);
                            chassisElements.Add(CreateLine(line1_1, line1_2, app));

                            PointD line2_1 = new PointD(P1.X + width * j, P1.Y - height * (i + 1));
                            PointD line2_2 = new PointD(P1.X + width * j, P1.Y - height * (i + 1) + heighttick);
                            chassisElements.Add(CreateLine(line2_1, line2_2, app));
                        }

                        // This call sits inside the row loop, so with 2 rows each slot label is
                        // drawn twice at the same spot above the frame, and both copies join the
                        // group.
                        chassisElements.Add(SlotNumbers(j, chassisConfiguration, P1, app, width, height));
                    }
                }
            }
            else
            {
                for (int i = 0; i < rows; i++)
                {
                    // Here rows are columns. The width is divided by rows and the height by slots,
                    // and ticks are 20% of a column's width, drawn in from its left and right
                    // edges at each inner slot boundary.
                    double width = slotWidth / rows;
                    double height = slotHeight / slots;
                    double widthtick = (slotWidth / rows) * .2;

                    if (i != 0)
                    {
                        //row line
                        PointD rowline1 = new PointD(P1.X + width * i, P1.Y);
                        PointD rowline2 = new PointD(P1.X + width * i, P1.Y - slotHeight);

                        chassisElements.Add(CreateLine(rowline1, rowline2, app));
                    }

                    chassisElements.Add(RowNumbers(slotHeight, slotWidth, i, chassisConfiguration, P1, app, width, height));

                    //draw internal slot lines
                    for (int j = 0; j < slots; j++)
                    {
                        if (j != 0)
                        {
                            //center line on the row axis
                            PointD line1_1 = new PointD(P1.X + width * i, P1.Y - height * j);
                            PointD line1_2 = new PointD(P1.X + width * i + widthtick, P1.Y - height * j);
                            chassisElements.Add(CreateLine(line1_1, line1_2, app));

                            PointD line2_1 = new PointD(P1.X + width * (i + 1) - widthtick, P1.Y - height * j);
                            PointD line2_2 = new PointD(P1.X + width * (i + 1), P1.Y - height * j);
                            chassisElements.Add(CreateLine(line2_1, line2_2, app));
                        }
                        chassisElements.Add(SlotNumbers(j, chassisConfiguration, P1, app, width, height));
                    }


                }
            }



            //And now group the frame 

            Selection currSel = app.ActiveWindow.Selection;

            currSel.DeselectAll();
            //select all of the shapes
            foreach (Shape lineShape in chassisElements)
            {
                currSel.Select(lineShape, (short)VisSelectArgs.visSelect);
            }
            // Group() merges every selected shape into one Visio group, so the chassis moves and
            // is deleted as one shape.
            Shape frameGroup = currSel.Group();


            // Comment records the layout; for example, 2 rows of 8 slots in "V" becomes 2x8|V.
            dv.Comment = string.Format("{0}x{1}|{2}", rows, slots, chassisConfiguration);

            // The "Chassis" type set here is what RemoveExistingFrame matches on, together with
            // Sysname.
            AvicadItemsViewModel.GalririoItemsMethods.SetDeviceInfo(frameGroup, dv, "Chassis");
        }
        /// <summary>
        /// Removes an existing chassis frame with the same system name.
        /// </summary>
        private void RemoveExistingFrame(Device dv, Microsoft.Office.Interop.Visio.Application app)
        {
            Shape deleteFrame = null;
            // Only the first match is kept, and it is deleted after the loop so that the page's
            // Shapes collection isn't changed while it is enumerated. Shapes whose info can't be
            // read throw into the empty catch and are skipped.
            foreach (Microsoft.Office.Interop.Visio.Shape shape in app.ActivePage.Shapes)
            {
                try
                {
                    GalririoItem items = AvicadItemsViewModel.GalririoItemsMethods.GetFrameInfo(shape);

                    if (items != null && items.Type == "Chassis" && items.Sysname == dv.Sysname)
                    {
                        deleteFrame = shape;
                        break;
                    }
                }
                catch
                {
                }
            }

            if (deleteFrame != null)
            {
                deleteFrame.Delete();
            }
        }

        /// <summary>
        /// Row numbers of a frame.
        /// </summary>
        private Shape RowNumbers(double frameheight, double framewidth,
            int row, string slot_arrangement, PointD P1, Microsoft.Office.Interop.Visio.Application app,
            double slotWidth, double slotHeight)
        {
            // In "V" the label is a box one slot wide to the left of the frame and one row high,
            // right-aligned through HorzAlign 2. Otherwise it is a 0.2-high box above the frame,
            // one column wide. slotWidth and slotHeight are the per-cell sizes, so in "V" row
            // index 1 spans P1.Y - h down to P1.Y - 2h.
            if (slot_arrangement == "V")
            {
                Shape label = app.ActivePage.DrawRectangle(P1.X, P1.Y - slotHeight * row,
                    P1.X - slotWidth, P1.Y - slotHeight * (row + 1));
                // Labels are 1-based, so row index 0 shows 1.
                label.Text = (row + 1).ToString();

                label.CellsSRC[(short)VisSectionIndices.visSectionCharacter, (short)VisRowIndices.visRowCharacter, (short)VisCellIndices.visCharacterColor].FormulaU = "RGB(0,0,0)";
                label.CellsU["Fillforegnd"].FormulaU = "RGB(255, 255, 255)";
                label.CellsU["Geometry1.NoLine"].FormulaU = "FALSE";
                label.CellsU["Geometry1.NoFill"].FormulaU = "TRUE";
                label.Cells["Char.Size"].FormulaU = "6 pt";
                label.Cells["Linecolor"].FormulaU = "RGB(0,0,0)";
                label.CellsSRC[(short)VisSectionIndices.visSectionParagraph, (short)VisRowIndices.visRowParagraph, (short)VisCellIndices.visHorzAlign].FormulaU = "2";

                return label;
            }

            else
            {
                Shape label = app.ActivePage.DrawRectangle(P1.X + slotWidth * row, P1.Y,
                    P1.X + slotWidth * (row + 1), P1.Y + 0.2);
                label.Text = (row + 1).ToString();

                label.CellsSRC[(short)VisSectionIndices.visSectionCharacter, (short)VisRowIndices.visRowCharacter, (short)VisCellIndices.visCharacterColor].FormulaU = "RGB(0,0,0)";
                label.CellsU["Fillforegnd"].FormulaU = "RGB(255, 255, 255)";
                label.CellsU["Geometry1.NoLine"].FormulaU = "FALSE";
                label.CellsU["Geometry1.NoFill"].FormulaU = "TRUE";
                label.Cells["Char.Size"].FormulaU = "6 pt";
                label.Cells["Linecolor"].FormulaU = "RGB(0,0,0)";
                return label;
            }
        }

        /// <summary>
        /// Maps a slot count to a size: up to 8 gives 1.6, 9 to 15 gives 1.4, 16 to 23 gives 1, and
        /// 24 or more gives 0.6, including counts of 33 and above.
        /// </summary>
        private double GetSizeFromSlots(int slots)
        {
            if (slots <= 8)
                return 1.6;
            else if (slots < 16)
                return 1.4;
            else if (slots < 24)
                return 1;
            else if (slots < 33)
                return 0.6;

            return 0.6;
        }
        /// <summary>
        /// Slot numbers of a frame.
        /// </summary>
        private Shape SlotNumbers(int j, string slot_arrangement,
                                        PointD P1,
                                        Microsoft.Office.Interop.Visio.Application app,
                                        double slotWidth, double slotHeight)
        {

            // In "V" slot labels are 0.2-high boxes above the frame, one slot wide. Otherwise they
            // are 0.2-wide boxes to the left of the frame, one slot high and right-aligned.
            if (slot_arrangement == "V")
            {
                Shape label = app.ActivePage.DrawRectangle(P1.X + slotWidth * j,
                        P1.Y, P1.X + slotWidth * (j + 1),
                        P1.Y + 0.2);
                label.Text = (j + 1).ToString();
                label.CellsSRC[(short)VisSectionIndices.visSectionCharacter, (short)VisRowIndices.visRowCharacter, (short)VisCellIndices.visCharacterColor].FormulaU = "RGB(0,0,0)";
                label.CellsU["Fillforegnd"].FormulaU = "RGB(255, 255, 255)";
                label.CellsU["Geometry1.NoLine"].FormulaU = "FALSE";
                label.CellsU["Geometry1.NoFill"].FormulaU = "TRUE";
                label.Cells["Char.Size"].FormulaU = "6 pt";
                label.Cells["Linecolor"].FormulaU = "RGB(0,0,0)";

                Cell vAlignSlot = label.CellsU["VerticalAlign"];
                Cell tAlignSlot = label.Cells["VerticalAlign"];

                return label;
            }

            else
            {
                Shape label = app.ActivePage.DrawRectangle(P1.X, P1.Y - slotHeight * j,
                                                            P1.X - 0.2, P1.Y - slotHeight * (j + 1));

                label.Text = (j + 1).ToString();
                label.CellsSRC[(short)VisSectionIndices.visSectionCharacter, (short)VisRowIndices.visRowCharacter, (short)VisCellIndices.visCharacterColor].FormulaU = "RGB(0,0,0)";
                label.CellsU["Fillforegnd"].FormulaU = "RGB(255, 255, 255)";
                label.CellsU["Geometry1.NoLine"].FormulaU = "FALSE";
                label.CellsU["Geometry1.NoFill"].FormulaU = "TRUE";
                label.Cells["Char.Size"].FormulaU = "6 pt";
                label.Cells["Linecolor"].FormulaU = "RGB(0,0,0)";
                label.CellsSRC[(short)VisSectionIndices.visSectionParagraph, (short)VisRowIndices.visRowParagraph, (short)VisCellIndices.visHorzAlign].FormulaU = "2";

                return label;
            }

        }
        /// <summary>
        /// Method to draw a line.
        /// </summary>
        public Shape CreateLine(PointD p1, PointD p2, Microsoft.Office.Interop.Visio.Application app)
        {
            // DrawLine takes both end points in page coordinates and adds the line to the active
            // page.
            Shape lineShape = app.ActivePage.DrawLine(p1.X, p1.Y, p2.X, p2.Y);
            return lineShape;

        }
        /// <summary>
        /// Method to convert feet in mm.
        /// </summary>
        public static double FeetToMillimeters(double feet)
        {
            // For example, 2 feet give 609.6.
            return feet * 304.8;
        }
        /// <summary>
        /// Divides a length by the foot-to-millimetre factor.
        /// </summary>
        static double MmToFoot(double length)
        {
            return length / _footToMm;
        }
        ///<summary>
        ///Method to get visio.
        ///</summary>
        private Microsoft.Office.Interop.Visio.Application m_getVisio()
        {
            // Returns the running Visio instance. GetActiveObject throws a COMException when Visio
            // isn't running, and the constructor calls this outside its try block.
            Microsoft.Office.Interop.Visio.Application t_Visio;
            object t_visioAppGetActive;
            t_visioAppGetActive = Marshal.GetActiveObject(VisioAppID);
            t_Visio = (Microsoft.Office.Interop.Visio.Application)t_visioAppGetActive;
            return t_Visio;
        }
    }
}
