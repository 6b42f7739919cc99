/*
 * Draws tables as Visio line and text shapes on the active page, in place of the shape that is
 * currently selected. Each DrawTable overload reads the selection's bounding box, deletes the
 * primary selected shape and uses the box's top-left corner as the table origin. It then moves a
 * cursor point across cells from left to right and down the rows. Sizes are worked out in
 * millimetres and converted with MmToInches before every Visio call. Every line and text shape
 * drawn is collected, then selected and grouped so the table moves as one shape, and a shape must
 * be selected before any overload is called.
 */
using CYROTRO.Additional;
using CYROTRO.SQLite;
using CYROTRO.Tables.GUI;
using Microsoft.Office.Interop.Visio;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using static CYROTRO.Geometry.StaticGeometry;

namespace CYROTRO.Tables{
    public static class Table {
        
        /// <summary>
        /// Millimetres per inch; MmToInches divides by this because Visio page coordinates are in
        /// inches.
        /// </summary>
        const double _inchToMm = 25.4;
        const double _footToMm = 304.79999999999995;

        const double x = 32;
        /// <summary>
        /// Height of every row in millimetres; 5 mm becomes about 0.197 in after MmToInches.
        /// </summary>
        const double y = 5;

        /// <summary>
        /// Converts millimetres to inches; for example 210 mm becomes about 8.27 in.
        /// </summary>
        private static double MmToInches(double value) {
            return value / _inchToMm;
        }

        /// <summary>
        /// Returns the character count of the longest non-null string in the given column, scanning
        /// every row including any header row; a column holding only nulls gives 0. The int count
        /// is widened to double.
        /// </summary>
        private static double GetWidth(int column, string[,] str) {

            int length = 0;

            for (int i = 0; i < str.GetLength(0); i++) {
                if (str[i, column] != null) {
                    if (str[i, column].Length > length)
                        length = str[i, column].Length;
                }
            }

            return length;
        }

        /// <summary>
        /// Draws a grid with one column per selected header and one row per device, plus a header
        /// row when drawHeaders is true. Cell text comes from the GalririoItem property whose name
        /// equals the header's HeaderText, read through reflection and turned into a string.
        /// </summary>
        public static void DrawTable(List<GalririoItemHeader> selectedHeaders, bool drawHeaders, List<GalririoItem> devices, Application app) {

            var selection = app.ActiveWindow.Selection;

            double pagex, pagey, pagewidth, pageheight;

            // The out values come in Visio's order of left, bottom, right, top, so the fourth one
            // is the top edge despite its name, and orig below is the selection's top-left corner.
            selection.BoundingBox(1, out pagex, out pagey, out pagewidth, out pageheight);
            
            var selShp = selection.PrimaryItem;
            // Deletes the selected shape; the table is drawn where it stood.
            selShp.Delete();

            var orig = new GalririoPoint(pagex, pageheight);

            // y0 is the top-left corner of the cell about to be drawn. It moves right after each
            // cell and goes back to the left edge, one row lower, after each row.
            GalririoPoint y0 =  orig;

            var shapes = new List<Shape>();

            //+1 to length for header row

            var length = drawHeaders ? 1 : 0;

            // Row 0 holds the header texts when drawHeaders is true, and device rows start at
            // index length, so counter below begins at 1 or 0.
            var matrixData = new string[devices.Count + length, selectedHeaders.Count]; 

            if (drawHeaders) {
                for (int i = 0; i < selectedHeaders.Count; i++) {
                    matrixData[0, i] = selectedHeaders[i].HeaderText;
                }
            }

            var counter = length;

            foreach(var dev in devices) {
                for (int i = 0; i < selectedHeaders.Count; i++) {

                    Type type = typeof(GalririoItem);

                    // HeaderText has to match a property name on GalririoItem exactly for
                    // GetProperty to find it, and that property's value is turned into text with
                    // ToString.
                    PropertyInfo propInfo = type.GetProperty(selectedHeaders[i].HeaderText);

                    matrixData[counter, i] = propInfo.GetValue(dev, null).ToString();
                }

                counter += 1;
            }

            //Calculating widths of cell 
            var headerWidthHash = new Dictionary<int, double>();

            for (int i = 0; i < selectedHeaders.Count; i++) {

                // Column width in mm is 1.7 mm per character of the longest entry plus a 15 mm
                // margin. A longest entry of 10 characters gives 32 mm, about 1.26 in, and an
                // empty column gives 15 mm.
                var headerWidth = 1.7 * GetWidth(i, matrixData) + 15;
                headerWidthHash.Add(i, headerWidth);

            }

            GalririoPoint lastPoint = orig;

            for (int i = 0; i < devices.Count + length; i++) {
                for (int j = 0; j < selectedHeaders.Count; j++) {

                    // p1 is the top-left, p2 the top-right, p3 the bottom-left and p4 the
                    // bottom-right corner of the current cell.
                    var p1 = y0;
                    var p2 = new GalririoPoint(y0.X + MmToInches(headerWidthHash[j]), y0.Y);
                    var p3 = new GalririoPoint(y0.X, y0.Y - MmToInches(y));
                    var p4 = new GalririoPoint(y0.X + MmToInches(headerWidthHash[j]), y0.Y - MmToInches(y));

                    lastPoint = p4;

                    // Each cell draws all four of its edges, so an edge shared with a neighbouring
                    // cell is drawn twice.
                    shapes.Add(app.ActivePage.DrawLine(p3.X, p3.Y, p1.X, p1.Y));
                    shapes.Add(app.ActivePage.DrawLine(p1.X, p1.Y, p2.X, p2.Y));
                    shapes.Add(app.ActivePage.DrawLine(p2.X, p2.Y, p4.X, p4.Y));
                    shapes.Add(app.ActivePage.DrawLine(p3.X, p3.Y, p4.X, p4.Y));

                    // A null or empty cell gets only its border lines and no text shape.
                    if (!string.IsNullOrEmpty(matrixData[i, j])) {
                        // The text sits in a separate rectangle covering the cell, with black 12
                        // pt characters, a white line and fill style None. SendToBack places it
                        // behind the border lines.
                        var txt = app.ActivePage.DrawRectangle(p1.X, p1.Y, p4.X, p4.Y);
                        txt.get_CellsSRC((short)VisSectionIndices.visSectionCharacter, 0, (short)VisCellIndices.visCharacterColor).FormulaU = "RGB(0,0,0)";
                        txt.get_CellsU("Fillforegnd").FormulaU = "RGB(255, 255, 255)";
                        txt.get_Cells("Char.Size").FormulaU = "12 pt";
                        txt.get_Cells("Linecolor").FormulaU = "RGB(255,255,255)";
                        txt.FillStyle = "None";
                        txt.Text = matrixData[i, j];
                        txt.SendToBack();
                        shapes.Add(txt);
                    }

                    // The next cell starts at this cell's top-right corner.
                    y0 = new GalririoPoint(y0.X + MmToInches(headerWidthHash[j]), p2.Y);

                }

                // Row i+1 starts at the left edge, (i+1) row heights below the origin; for i = 2
                // that is 15 mm, about 0.59 in, down.
                y0 = new GalririoPoint(orig.X, orig.Y - MmToInches(y * (i + 1)));

            }

            var selobj = app.ActiveWindow.Selection;

            // Clears the current selection, selects every collected shape and groups them, so the
            // finished table is one group.
            selobj.DeselectAll();

            foreach (var shape in shapes) {
                selobj.Select(shape, (short)VisSelectArgs.visSelect);
            }

            var shps = selobj.Group();

        }

        /// <summary>
        /// Draws a fixed rack table 210 mm wide. A title row holds selectedRack across the full
        /// width, then each device gets a row with Location (65 mm), Sysname (35 mm), a description
        /// (100 mm) and a 10 mm cell.
        /// </summary>
        public static void DrawTable(string selectedRack, List<GalririoItem> devices, Application app) {

            var selection = app.ActiveWindow.Selection;

            double pagex, pagey, pagewidth, pageheight;

            selection.BoundingBox(1, out pagex, out pagey, out pagewidth, out pageheight);

            var selShp = selection.PrimaryItem;
            selShp.Delete();

            var orig = new GalririoPoint(pagex, pageheight);
            
            GalririoPoint y0 = orig;

            var shapes = new List<Shape>();
            var attributes = new Dictionary<int, double>();

            // The title row spans 210 mm, the same as the four device columns (65 + 35 + 100 +
            // 10). Its top, right and left edges are drawn here, and its bottom edge comes from
            // the top edges of the first device row.
            var p1 = new GalririoPoint(orig.X + MmToInches(210), orig.Y);
            
            shapes.Add(app.ActivePage.DrawLine(orig.X, orig.Y, p1.X, p1.Y));

            var p2 = new GalririoPoint(orig.X + MmToInches(210), orig.Y - MmToInches(y));

            shapes.Add(app.ActivePage.DrawLine(p1.X, p1.Y, p2.X, p2.Y));
            
            y0 = new GalririoPoint(orig.X, p2.Y);

            shapes.Add(app.ActivePage.DrawLine(orig.X, orig.Y, y0.X, y0.Y));

            var txt = app.ActivePage.DrawRectangle(orig.X, orig.Y, p1.X, p2.Y);
            txt.get_CellsSRC((short)VisSectionIndices.visSectionCharacter, 0, (short)VisCellIndices.visCharacterColor).FormulaU = "RGB(0,0,0)";
            txt.get_CellsU("Fillforegnd").FormulaU = "RGB(255, 255, 255)";
            txt.get_Cells("Char.Size").FormulaU = "12 pt";
            txt.get_Cells("Linecolor").FormulaU = "RGB(255,255,255)";
            txt.FillStyle = "None";
            txt.Text = selectedRack;
            txt.SendToBack();
            shapes.Add(txt);

            // Each device row draws its cells at x offsets of 0, 65, 100 and 200 mm from y0. Each
            // cell draws only its left, top and right edges, and one line per row closes the
            // bottom.
            for (int i = 0; i < devices.Count; i++) {
                
                p1 = y0;
                p2 = new GalririoPoint(y0.X + MmToInches(65), y0.Y);
                var p3 = new GalririoPoint(y0.X, y0.Y - MmToInches(y));
                var p4 = new GalririoPoint(y0.X + MmToInches(65), y0.Y - MmToInches(y));
                
                shapes.Add(app.ActivePage.DrawLine(p3.X, p3.Y, p1.X, p1.Y));
                shapes.Add(app.ActivePage.DrawLine(p1.X, p1.Y, p2.X, p2.Y));
                shapes.Add(app.ActivePage.DrawLine(p2.X, p2.Y, p4.X, p4.Y));

                // Bottom-left corner of the row, kept so the closing line at the end of the row
                // can run from here to the last cell's bottom-right corner.
                GalririoPoint last = p3;

                // An empty Location leaves the cell without a text shape; the Sysname and
                // description cells follow the same rule.
                if(devices.ElementAt(i).Location != "") {
                    txt = app.ActivePage.DrawRectangle(p1.X, p1.Y, p4.X, p4.Y);
                    txt.get_CellsSRC((short)VisSectionIndices.visSectionCharacter, 0, (short)VisCellIndices.visCharacterColor).FormulaU = "RGB(0,0,0)";
                    txt.get_CellsU("Fillforegnd").FormulaU = "RGB(255, 255, 255)";
                    txt.get_Cells("Char.Size").FormulaU = "12 pt";
                    txt.get_Cells("Linecolor").FormulaU = "RGB(255,255,255)";
                    txt.FillStyle = "None";
                    txt.Text = devices.ElementAt(i).Location;
                    txt.SendToBack();
                    shapes.Add(txt);
                }

                p1 = new GalririoPoint(y0.X + MmToInches(65), y0.Y);
                p2 = new GalririoPoint(p1.X + MmToInches(35), p1.Y);
                p3 = new GalririoPoint(p1.X, p1.Y - MmToInches(y));
                p4 = new GalririoPoint(p1.X + MmToInches(35), p1.Y - MmToInches(y));

                shapes.Add(app.ActivePage.DrawLine(p3.X, p3.Y, p1.X, p1.Y));
                shapes.Add(app.ActivePage.DrawLine(p1.X, p1.Y, p2.X, p2.Y));
                shapes.Add(app.ActivePage.DrawLine(p2.X, p2.Y, p4.X, p4.Y));

                if (devices.ElementAt(i).Sysname != "") {
                    txt = app.ActivePage.DrawRectangle(p1.X, p1.Y, p4.X, p4.Y);
                    txt.get_CellsSRC((short)VisSectionIndices.visSectionCharacter, 0, (short)VisCellIndices.visCharacterColor).FormulaU = "RGB(0,0,0)";
                    txt.get_CellsU("Fillforegnd").FormulaU = "RGB(255, 255, 255)";
                    txt.get_Cells("Char.Size").FormulaU = "12 pt";
                    txt.get_Cells("Linecolor").FormulaU = "RGB(255,255,255)";
                    txt.FillStyle = "None";
                    txt.Text = devices.ElementAt(i).Sysname;
                    txt.SendToBack();
                    shapes.Add(txt);
                }

                p1 = new GalririoPoint(y0.X + MmToInches(100), y0.Y);
                p2 = new GalririoPoint(p1.X + MmToInches(100), p1.Y);
                p3 = new GalririoPoint(p1.X, p1.Y - MmToInches(y));
                p4 = new GalririoPoint(p1.X + MmToInches(100), p1.Y - MmToInches(y));

                shapes.Add(app.ActivePage.DrawLine(p3.X, p3.Y, p1.X, p1.Y));
                shapes.Add(app.ActivePage.DrawLine(p1.X, p1.Y, p2.X, p2.Y));
                shapes.Add(app.ActivePage.DrawLine(p2.X, p2.Y, p4.X, p4.Y));

                // When Type is exactly "Device", the cell shows the manufacturer and the model
                // joined by a space. That string is " " only when both are null or empty, and then
                // no text is drawn. Any other non-empty Type is shown as it is.
                if (devices.ElementAt(i).Type == "Device")  {
                    if ($"{devices.ElementAt(i).Manufacturer} {devices.ElementAt(i).Model}" != " ") {
                        txt = app.ActivePage.DrawRectangle(p1.X, p1.Y, p4.X, p4.Y);
                        txt.get_CellsSRC((short)VisSectionIndices.visSectionCharacter, 0, (short)VisCellIndices.visCharacterColor).FormulaU = "RGB(0,0,0)";
                        txt.get_CellsU("Fillforegnd").FormulaU = "RGB(255, 255, 255)";
                        txt.get_Cells("Char.Size").FormulaU = "12 pt";
                        txt.get_Cells("Linecolor").FormulaU = "RGB(255,255,255)";
                        txt.FillStyle = "None";
                        txt.Text = $"{devices.ElementAt(i).Manufacturer} {devices.ElementAt(i).Model}";
                        txt.SendToBack();
                        shapes.Add(txt);
                    }
                } else {
                    if(devices.ElementAt(i).Type != "") {
                        txt = app.ActivePage.DrawRectangle(p1.X, p1.Y, p4.X, p4.Y);
                        txt.get_CellsSRC((short)VisSectionIndices.visSectionCharacter, 0, (short)VisCellIndices.visCharacterColor).FormulaU = "RGB(0,0,0)";
                        txt.get_CellsU("Fillforegnd").FormulaU = "RGB(255, 255, 255)";
                        txt.get_Cells("Char.Size").FormulaU = "12 pt";
                        txt.get_Cells("Linecolor").FormulaU = "RGB(255,255,255)";
                        txt.FillStyle = "None";
                        txt.Text = devices.ElementAt(i).Type;
                        txt.SendToBack();
                        shapes.Add(txt);
                    }
                }

                p1 = new GalririoPoint(y0.X + MmToInches(200), y0.Y);
                p2 = new GalririoPoint(p1.X + MmToInches(10), p1.Y);
                p3 = new GalririoPoint(p1.X, p1.Y - MmToInches(y));
                p4 = new GalririoPoint(p1.X + MmToInches(10), p1.Y - MmToInches(y));

                shapes.Add(app.ActivePage.DrawLine(p3.X, p3.Y, p1.X, p1.Y));
                shapes.Add(app.ActivePage.DrawLine(p1.X, p1.Y, p2.X, p2.Y));
                shapes.Add(app.ActivePage.DrawLine(p2.X, p2.Y, p4.X, p4.Y));

                // The last column gets the text "1" in every row, with no empty check.
                txt = app.ActivePage.DrawRectangle(p1.X, p1.Y, p4.X, p4.Y);
                txt.get_CellsSRC((short)VisSectionIndices.visSectionCharacter, 0, (short)VisCellIndices.visCharacterColor).FormulaU = "RGB(0,0,0)";
                txt.get_CellsU("Fillforegnd").FormulaU = "RGB(255, 255, 255)";
                txt.get_Cells("Char.Size").FormulaU = "12 pt";
                txt.get_Cells("Linecolor").FormulaU = "RGB(255,255,255)";
                txt.FillStyle = "None";
                txt.Text = "1";
                txt.SendToBack();
                shapes.Add(txt);

                //last

                shapes.Add(app.ActivePage.DrawLine(last.X, last.Y, p4.X, p4.Y));

                // Moves down one row height, using the bottom edge of the last cell as the next
                // row's top.
                y0 = new GalririoPoint(y0.X, p3.Y);

            }

            var selobj = app.ActiveWindow.Selection;

            // Clears the selection, selects every collected shape and groups them into one shape.
            selobj.DeselectAll();

            foreach (var shape in shapes) {
                selobj.Select(shape, (short)VisSelectArgs.visSelect);
            }

            var shps = selobj.Group();

        }

        /// <summary>
        /// Draws an attribute matrix with one column per attribute name plus a leading column of
        /// device names. Cell values come from the Devices table of GalririoParameters.sqlite3
        /// under filePath. Row 0 holds the attribute names, so the entry devices[0] is not printed
        /// in any cell, and each later device fills one row.
        /// </summary>
        public static void DrawTable(List<string> attributes, List<string> devices, string filePath, Application app) {

            var selection = app.ActiveWindow.Selection;

            double pagex, pagey, pagewidth, pageheight;

            selection.BoundingBox(1, out pagex, out pagey, out pagewidth, out pageheight);

            var selShp = selection.PrimaryItem;
            selShp.Delete();

            var orig = new GalririoPoint(pagex, pageheight);

            GalririoPoint y0 = orig;

            // Adds an empty first attribute so that column 0 becomes the device-name column. This
            // changes the caller's list, so a second call with the same list adds another leading
            // empty column.
            attributes.Insert(0, "");

            var shapes = new List<Shape>();
            var headerWidthHash = new Dictionary<int, double>();

            // The first pass only sizes the columns. It walks every cell value the drawing pass
            // will use and keeps a width in mm for each column index in headerWidthHash.
            for (var j = 0; j < devices.Count; j++) {

                // Single quotes in the system name are doubled so the name stays inside the SQL
                // string literal. Each returned row carries a ParameterForeign name and a Value.
                var data = SQLiteMethods.ReturnProjectAttributes($@"Data Source={filePath}\GalririoParameters.sqlite3",
                    $"SELECT * FROM Devices WHERE sysname='{devices.ElementAt(j)?.Replace("'", "''")}'");

                for (int i = 0; i < attributes.Count; i++) {

                    string val = "";

                    if (j == 0) {
                        val = attributes.ElementAt(i);
                    } else if (i == 0) {
                        val = devices.ElementAt(j);
                    } else {
                        if (data.Count > 0) {
                            try {
                                // First throws when no row has this attribute, and the catch turns
                                // that into an empty value.
                                val = data.Where(x => x.ParameterForeign == attributes.ElementAt(i)).First().Value;
                            } catch (Exception) {
                                val = "";
                            }
                        } else {
                            val = "";
                        }
                    }

                    // The first value in a column sets the width to 35 mm when it is empty, or
                    // else to 2 mm per character plus 15. A later value raises the width to 2 per
                    // character plus 15 only when the current width is below 2 per character, and
                    // then a floor of 20 applies. For example, a first value "" gives 35, and a
                    // later 20-character value gives 55 because 35 < 40. A first value "A" gives
                    // 17, which the next row raises to 20.
                    if (headerWidthHash.ContainsKey(i)) {

                        if (headerWidthHash[i] < (val.Length * 2)) {
                            headerWidthHash[i] = (val.Length * 2) + 15;
                        }

                        if (headerWidthHash[i] < 20) {
                            headerWidthHash[i] = 20;
                        }

                    } else {

                        if (val.Length == 0) {
                            headerWidthHash[i] = 35;
                        } else {
                            headerWidthHash[i] = (val.Length * 2) + 15;
                        }

                    }


                }

            }
            
            // The second pass draws the grid. Each cell draws only its top and left edges, and the
            // row's right and bottom edges are added once after the inner loop.
            for(int j = 0; j < devices.Count; j++) {

                for (int i = 0; i < attributes.Count; i++) {

                    var p1 = y0;
                    var p2 = new GalririoPoint(y0.X + MmToInches(headerWidthHash[i]), y0.Y);
                    var p3 = new GalririoPoint(y0.X, y0.Y - MmToInches(y));

                    shapes.Add(app.ActivePage.DrawLine(y0.X, y0.Y, p2.X, p2.Y));
                    shapes.Add(app.ActivePage.DrawLine(y0.X, y0.Y, p3.X, p3.Y));

                    if(j == 0) {
                        if(attributes.ElementAt(i) != "") {
                            // The rectangle is given by its top-right and bottom-left corners,
                            // which cover the same cell area as p1 to p4 would.
                            var txt = app.ActivePage.DrawRectangle(p2.X, p2.Y, p1.X, p3.Y);
                            txt.get_CellsSRC((short)VisSectionIndices.visSectionCharacter, 0, (short)VisCellIndices.visCharacterColor).FormulaU = "RGB(0,0,0)";
                            txt.get_CellsU("Fillforegnd").FormulaU = "RGB(255, 255, 255)";
                            txt.get_Cells("Char.Size").FormulaU = "12 pt";
                            txt.get_Cells("Linecolor").FormulaU = "RGB(255,255,255)";
                            txt.FillStyle = "None";
                            txt.Text = attributes.ElementAt(i);
                            txt.SendToBack();
                            shapes.Add(txt);
                        }
                    }
                    else {

                        if (i == 0) {
                            if (devices.ElementAt(j) != "") {
                                var txt = app.ActivePage.DrawRectangle(p2.X, p2.Y, p1.X, p3.Y);
                                txt.get_CellsSRC((short)VisSectionIndices.visSectionCharacter, 0, (short)VisCellIndices.visCharacterColor).FormulaU = "RGB(0,0,0)";
                                txt.get_CellsU("Fillforegnd").FormulaU = "RGB(255, 255, 255)";
                                txt.get_Cells("Char.Size").FormulaU = "12 pt";
                                txt.get_Cells("Linecolor").FormulaU = "RGB(255,255,255)";
                                txt.FillStyle = "None";
                                txt.Text = devices.ElementAt(j);
                                txt.SendToBack();
                                shapes.Add(txt);
                            }
                        } else {

                            // This repeats the sizing pass's query for every value cell, so each
                            // device is queried once for each attribute column here.
                            var data = SQLiteMethods.ReturnProjectAttributes($@"Data Source={filePath}\GalririoParameters.sqlite3",
                                $"SELECT * FROM Devices WHERE sysname='{devices.ElementAt(j)?.Replace("'", "''")}'");

                            if (data.Count > 0) {
                                try {

                                    // A missing attribute makes First throw, and the empty catch
                                    // below leaves the cell without text.
                                    var val = data.Where(x => x.ParameterForeign == attributes.ElementAt(i)).First().Value;

                                    if (val != "") {
                                        var txt = app.ActivePage.DrawRectangle(p2.X, p2.Y, p1.X, p3.Y);
                                        txt.get_CellsSRC((short)VisSectionIndices.visSectionCharacter, 0, (short)VisCellIndices.visCharacterColor).FormulaU = "RGB(0,0,0)";
                                        txt.get_CellsU("Fillforegnd").FormulaU = "RGB(255, 255, 255)";
                                        txt.get_Cells("Char.Size").FormulaU = "12 pt";
                                        txt.get_Cells("Linecolor").FormulaU = "RGB(255,255,255)";
                                        txt.FillStyle = "None";
                                        txt.Text = val;
                                        txt.SendToBack();
                                        shapes.Add(txt);
                                    }

                                } catch (Exception) {

                                }
                            }
                        }

                    }

                    // The next cell starts at this cell's top-right corner.
                    y0 = new GalririoPoint(y0.X + MmToInches(headerWidthHash[i]), y0.Y);

                }

                // After the last cell, y0 sits at the row's top-right corner, so rowEnd is the
                // row's bottom-right corner.
                var rowEnd = new GalririoPoint(y0.X, y0.Y - MmToInches(y));

                // Right edge of the whole row.
                shapes.Add(app.ActivePage.DrawLine(y0.X, y0.Y, rowEnd.X, rowEnd.Y));

                // y0 moves to the left edge of the next row, which is also this row's bottom-left
                // corner, so the next line is the row's full-width bottom edge.
                y0 = new GalririoPoint(orig.X, orig.Y - MmToInches(y * (j + 1)));

                shapes.Add(app.ActivePage.DrawLine(y0.X, y0.Y, rowEnd.X, rowEnd.Y));

            }

            // PreGroup

            var selobj = app.ActiveWindow.Selection;

            // Clears the selection, selects every collected shape and groups them into one shape.
            selobj.DeselectAll();

            foreach (var shape in shapes) {
                selobj.Select(shape, (short)VisSelectArgs.visSelect);
            }

            var shps = selobj.Group();

        }
    }


}
