/*
 * Replaces the selected shape on the active Visio page with a drawn patch panel. The constructor
 * reads the selection's bounding box, deletes the primary shape, and then draws one row per unit
 * of panel.Quantity from the box midpoint, each row 4 mm lower than the one before. Each row is
 * built with CreateLine, CreateText, CreateNumber and CreateConnector. All four draw on
 * _app.ActivePage, so _app has to be assigned before any of them runs. The shapes of one row are
 * selected together, grouped, and the group is tagged with a GalririoItem through
 * SetDeviceInfoPanel.
 */
using System.Collections.Generic;
using Visio = Microsoft.Office.Interop.Visio;
using CYROTRO.Additional;
using static CYROTRO.Additional.AvicadItemsViewModel;
using System.Linq;
using System;


namespace CYROTRO
{
    class DrawPatchPanel
    {
        /// <summary>
        /// Millimetres per inch. Page coordinates here are in inches, so every millimetre dimension
        /// goes through MmToInches before it reaches DrawLine or DrawRectangle.
        /// </summary>
        const double _inchToMm = 25.4;

        /// <summary>
        /// Millimetres per foot, 25.4 × 12 = 304.8, read by MmToFoot.
        /// </summary>
        const double _footToMm = _inchToMm * 12;

        // Ширина стандартного блока
        const double _blockWidth = 32;

        // Длина коннектора
        const double _connectorLength = 6;

        const double _rackUnit = 4.4;

        // Длина обозначения юнита
        const double _unitSign = 2;

        // Длина обозначения коннектора
        const double _connLine = 2;

        // Расстояние между коннекторами
        const double _betweenConnectors = 4;

        /// <summary>
        /// Mutable pair of page coordinates in inches, used to hand corner and anchor positions to
        /// the drawing helpers.
        /// </summary>
        public class GalririoPoint
        {
            public double X { get; set; }
            public double Y { get; set; }
            public GalririoPoint(double Point_X, double Point_Y)
            {
                X = Point_X;
                Y = Point_Y;
            }
        }
        /// <summary>
        /// Application whose active page receives every drawn shape; the constructor assigns it
        /// first because each Create helper reads it.
        /// </summary>
        Visio.Application _app;


        /// <summary>
        /// Draws a 0.25 pt black line from P1 to P2 and brings it to the front, so the label boxes
        /// sent to the back stay beneath it. When point is true, a connection point row is appended
        /// after the last row (the -2 argument). Its X cell is set to 0 when start is true, which
        /// puts the point at the line's start, or to Width otherwise, which puts it at the far end;
        /// Y keeps the row default. When point is false, no connection point is added.
        /// </summary>
        private Visio.Shape CreateLine(GalririoPoint P1, GalririoPoint P2, bool point, bool start)
        {
            Visio.Shape line = _app.ActivePage.DrawLine(P1.X, P1.Y, P2.X, P2.Y);

            line.Cells["Linecolor"].FormulaU = "RGB(0,0,0)";
            line.Cells["LineWeight"].Formula = "0.25 pt";

            if (point)
            {
                if (start)
                {
                    var row = line.AddRow((short)Visio.VisSectionIndices.visSectionConnectionPts, -2, (short)Visio.VisRowTags.visTagDefault);
                    line.CellsSRC[(short)Visio.VisSectionIndices.visSectionConnectionPts, row, 0].Formula = 0.ToString();
                }
                else
                {
                    var row = line.AddRow((short)Visio.VisSectionIndices.visSectionConnectionPts, -2, (short)Visio.VisRowTags.visTagDefault);
                    line.CellsSRC[(short)Visio.VisSectionIndices.visSectionConnectionPts, row, 0].Formula = "Width";
                }
            }
            line.BringToFront();
            return line;
        }


        /// <summary>
        /// Divides by 25.4; for example, the 4 mm row pitch becomes about 0.157 inches.
        /// </summary>
        private double MmToInches(double value)
        {
            return value / _inchToMm;
        }

        /// <summary>
        /// Draws a borderless box 7 mm wide, centred horizontally on P and reaching from 0.3 mm
        /// below P to 1.7 mm above it, holding black 5 pt text. The box is sent to the back so the
        /// panel lines stay on top of it.
        /// </summary>
        private Visio.Shape CreateText (GalririoPoint P ,string text)
        {
            Visio.Shape shape = _app.ActivePage.DrawRectangle(P.X - MmToInches(3.5), P.Y - MmToInches(0.3), P.X + MmToInches(3.5), P.Y + MmToInches(1.7));
            shape.CellsSRC[(short)(Visio.VisSectionIndices.visSectionCharacter), 0, (short)(Visio.VisCellIndices.visCharacterColor)].FormulaU = "RGB(0,0,0)";
            shape.Cells["Fillforegnd"].FormulaU = "RGB(255, 255, 255)";
            shape.Cells["Geometry1.NoLine"].FormulaU = "TRUE";
            shape.Cells["Char.Size"].FormulaU = "5 pt";
            shape.Cells["Linecolor"].FormulaU = "RGB(255,255,255)";
            shape.FillStyle = "None";
            shape.Text = text;
            shape.SendToBack();
            return shape;
        }

        /// <summary>
        /// Draws a 5 mm by 4 mm borderless box centred on P with black 4 pt text, used for the row
        /// numbers placed at the centre of each small box.
        /// </summary>
        private Visio.Shape CreateNumber(GalririoPoint P, string text)
        {
            Visio.Shape shape = _app.ActivePage.DrawRectangle(P.X - MmToInches(2.5), P.Y - MmToInches(2), P.X + MmToInches(2.5), P.Y + MmToInches(2));
            shape.CellsSRC[(short)(Visio.VisSectionIndices.visSectionCharacter), 0, (short)(Visio.VisCellIndices.visCharacterColor)].FormulaU = "RGB(0,0,0)";
            shape.Cells["Fillforegnd"].FormulaU = "RGB(255, 255, 255)";
            shape.Cells["Geometry1.NoLine"].FormulaU = "TRUE";
            shape.Cells["Char.Size"].FormulaU = "4 pt";
            shape.Cells["Linecolor"].FormulaU = "RGB(255,255,255)";
            shape.FillStyle = "None";
            shape.Text = text;
            shape.SendToBack();
            return shape;
        }

        /// <summary>
        /// Draws a 9 mm by 2 mm box whose right edge is at P.X and which is centred vertically on
        /// P. Setting paragraph horizontal alignment to 2 right-aligns the 4 pt text, so the label
        /// ends at P.X and grows leftwards as it gets longer.
        /// </summary>
        private Visio.Shape CreateConnector(GalririoPoint P, string text)
        {
            Visio.Shape shape = _app.ActivePage.DrawRectangle(P.X - MmToInches(9), P.Y - MmToInches(1), P.X + MmToInches(0), P.Y + MmToInches(1));
            shape.CellsSRC[(short)(Visio.VisSectionIndices.visSectionCharacter), 0, (short)(Visio.VisCellIndices.visCharacterColor)].FormulaU = "RGB(0,0,0)";
            shape.Cells["Fillforegnd"].FormulaU = "RGB(255, 255, 255)";
            shape.Cells["Geometry1.NoLine"].FormulaU = "TRUE";
            shape.Cells["Char.Size"].FormulaU = "4 pt";
            shape.Cells["Linecolor"].FormulaU = "RGB(255,255,255)";
            shape.FillStyle = "None";
            shape.Text = text;
            shape.CellsSRC[(short)(Visio.VisSectionIndices.visSectionParagraph), 0, (short)(Visio.VisCellIndices.visHorzAlign)].FormulaU = "2";
            shape.SendToBack();
            return shape;
        }

        /// <summary>
        /// Expects the active window's selection to hold the shape being replaced. Only the
        /// midpoint of its bounding box survives the deletion and serves as the origin for every
        /// row. If the quantity is zero or less, nothing is drawn, but the shape is still deleted.
        /// </summary>
        public DrawPatchPanel(PatchPanel panel , Visio.Application app, List<string> connectors, bool patch)
        {
            _app = app;

            Visio.Selection sel = app.ActiveWindow.Selection;

            // Привязываем свойства панелек коммутации
            double _blockSize = Properties.Settings.Default.PatchPanelWidth;

            // Получили точки всего собранного юнита
            double P1_X, P1_Y, P1_X2, P1_Y2;
            // BoundingBox fills left, bottom, right and top in page inches. It must run before
            // Delete, because SRack is computed from these values.
            sel.BoundingBox((short)Visio.VisBoundingBoxArgs.visBBoxUprightWH, out P1_X, out P1_Y, out P1_X2, out P1_Y2);

            //Delete Device
            Visio.Shape device = sel.PrimaryItem;
            // Deletes the primary selected item.
            device.Delete();

            // Середина для рисования устройства
            GalririoPoint SRack = new GalririoPoint((P1_X + P1_X2) / 2,(P1_Y + P1_Y2) / 2);

            // Перебор каунтом
            for (int i = 0; i < Convert.ToInt32(panel.Quantity); i++)
            {
                // Формирование списка фигур юнита
                List<Visio.Shape> regroup_list = new List<Visio.Shape>();
                // Точки стандартного блока
                GalririoPoint DTL_1 = new GalririoPoint(SRack.X, SRack.Y - i * MmToInches(4));
                // DTL_1 to DTL_2 is a 2 mm stub (32 / 16) along the row's centre line, starting at
                // SRack.X. DTL_2 to DTL_5 outline a box from 2 mm to 5 mm, reaching 1.5 mm above
                // and below that line. Every Y subtracts i × 4 mm, so row index 2 sits 8 mm below
                // row index 0.
                GalririoPoint DTL_2 = new GalririoPoint(SRack.X + MmToInches(_blockWidth / 16), SRack.Y - i * MmToInches(4));
                GalririoPoint DTL_3 = new GalririoPoint(SRack.X + MmToInches(_blockWidth / 16), SRack.Y + MmToInches(1.5) - i * MmToInches(4));
                GalririoPoint DTL_4 = new GalririoPoint(SRack.X + MmToInches(5), SRack.Y + MmToInches(1.5) - i * MmToInches(4));
                GalririoPoint DTL_5 = new GalririoPoint(SRack.X + MmToInches(5), SRack.Y - MmToInches(1.5) - i * MmToInches(4));
                GalririoPoint DTL_6 = new GalririoPoint(SRack.X + MmToInches(_blockWidth / 16), SRack.Y - MmToInches(1.5) - i * MmToInches(4));


                // Точки блока с юнитом
                GalririoPoint C1 = new GalririoPoint(SRack.X + MmToInches(5), SRack.Y - i * MmToInches(4));
                // C1 to C2 is a line starting at 5 mm whose length is the PatchPanelWidth setting
                // in millimetres; C2 to C5 outline a second 3 mm by 3 mm box right after it. With
                // a width of 20, C2 is at 25 mm and that box spans 25 to 28 mm.
                GalririoPoint C2 = new GalririoPoint(SRack.X + MmToInches(5 + _blockSize), SRack.Y - i * MmToInches(4));
                GalririoPoint C3 = new GalririoPoint(SRack.X + MmToInches(5 + _blockSize), SRack.Y + MmToInches(1.5) - i * MmToInches(4));
                GalririoPoint C4 = new GalririoPoint(SRack.X + MmToInches(5 + _blockSize + 3), SRack.Y + MmToInches(1.5) - i * MmToInches(4));
                GalririoPoint C5 = new GalririoPoint(SRack.X + MmToInches(5 + _blockSize + 3), SRack.Y - MmToInches(1.5) - i * MmToInches(4));
                GalririoPoint C6 = new GalririoPoint(SRack.X + MmToInches(5 + _blockSize), SRack.Y - MmToInches(1.5) - i * MmToInches(4));



                // Точки подключения коннектора
                GalririoPoint CON1 = new GalririoPoint(SRack.X + MmToInches(5 + _blockSize + 3), SRack.Y - i * MmToInches(4));
                // A 2 mm stub leaving the second box, for example from 28 to 30 mm with width 20.
                GalririoPoint CON2 = new GalririoPoint(SRack.X + MmToInches(5 + _blockSize + 3 + 2), SRack.Y - i * MmToInches(4));


                // Рисую первый блок у рамы из стандарта, но с учетом юнита
                regroup_list.Add(CreateLine(DTL_1, DTL_2, true, true));
                regroup_list.Add(CreateLine(DTL_2, DTL_3, false, false));
                regroup_list.Add(CreateLine(DTL_3, DTL_4, false, false));
                regroup_list.Add(CreateLine(DTL_4, DTL_5, false, false));
                regroup_list.Add(CreateLine(DTL_5, DTL_6, false, false));
                // DTL_6 back to DTL_2 closes the left box; among these six lines, only the first
                // stub carries a connection point, at its start on SRack.X.
                regroup_list.Add(CreateLine(DTL_6, DTL_2, false, false));


                // Рисую второй блок
                regroup_list.Add(CreateLine(C1, C2, false, false));
                regroup_list.Add(CreateLine(C2, C3, false, false));
                regroup_list.Add(CreateLine(C3, C4, false, false));
                regroup_list.Add(CreateLine(C4, C5, false, false));
                regroup_list.Add(CreateLine(C5, C6, false, false));
                // C6 back to C2 closes the right box.
                regroup_list.Add(CreateLine(C6, C2, false, false));


                // Рисую обозначение коннектора
                regroup_list.Add(CreateLine(CON1, CON2, true, false));

                // The Sysname label is centred over the C1 to C2 line, 1 mm above the row's centre
                // line, so CreateText's box spans from 0.7 mm to 2.7 mm above that line.
                GalririoPoint PText = new GalririoPoint((C1.X + C2.X) / 2, SRack.Y + MmToInches(1) - i * MmToInches(4));

                regroup_list.Add(CreateText(PText, panel.Sysname));

                // Рисую номер на первом блоке
                GalririoPoint PUnit1 = new GalririoPoint((DTL_2.X + C1.X) / 2, SRack.Y - i * MmToInches(4));
                // Row numbers are 1-based and zero-padded to two digits: i = 0 gives 01 and i = 9
                // gives 10, while a hundredth row gives three digits.
                regroup_list.Add(CreateNumber(PUnit1, $"{(i + 1).ToString("D2")}"));

                // Рисую номер на втором блоке
                GalririoPoint PUnit2 = new GalririoPoint((C2.X + CON1.X) / 2, SRack.Y - i * MmToInches(4));
                // The second number sits halfway between C2 and CON1; with width 20 that is at
                // 26.5 mm.
                regroup_list.Add(CreateNumber(PUnit2, $"{(i + 1).ToString("D2")}"));

                // PCon lies 1.5 mm right of SRack.X and 1.2 mm below the row line, so the
                // right-aligned label runs from -7.5 mm to 1.5 mm, to the left of the boxes. Every
                // row shows the same panel.Connector text.
                GalririoPoint PCon = new GalririoPoint((DTL_1.X + DTL_2.X) / 2 + MmToInches(0.5), SRack.Y - MmToInches(1.2) - i * MmToInches(4));
                regroup_list.Add(CreateConnector(PCon, panel.Connector));


                // Each row gets its own item with identical content. Quantity is 1 per row group,
                // while the panel's quantity goes into Description.
                GalririoItem item = new GalririoItem()
                {
                    Type = "Patch Panel",
                    Sysname = panel.Sysname,
                    Power = "",
                    Location = "",
                    Manufacturer = "",
                    Description = $"Size is {panel.Quantity}, connectors type {panel.Connector}",
                    Model = $"Width {panel.Width}, Depth {panel.Depth}, Height {panel.Height}",
                    IP = "",
                    Note = "",
                    Quantity = "1"
                };

                // Дальше страшный мутный жуткий код регруппировки (Меня этому BaseRack научил!!!!!!!!!!!!!!)
                Visio.Selection selected_list = app.ActiveWindow.Selection;
                // The window selection is reused for grouping, so it is cleared first; otherwise
                // anything still selected would be grouped in as well.
                selected_list.DeselectAll();
                foreach (var AddSelect in regroup_list)
                {
                    selected_list.Select(AddSelect, (short)Visio.VisSelectArgs.visSelect);
                }

                // Group merges the selected row shapes into one shape, which then receives the
                // item data together with the Patch Panel and Not Rack labels.
                Visio.Shape NewGroup = selected_list.Group();

                GalririoItemsMethods.SetDeviceInfoPanel(NewGroup, item, "Patch Panel", "Not Rack");

            }
        }


        /// <summary>
        /// Divides by 304.8; for example, 609.6 mm gives 2 feet.
        /// </summary>
        private static double MmToFoot(double length)
        {
            return length / _footToMm;
        }
    }

}
