/*
 * The marks SelectConnectorsFA leaves at each end of a cable drawn without a line. At a stub's
 * outer end p (page inches) it draws, outward of the block (rightwards on its OUT side,
 * leftwards on its IN side):
 * - the marked shape: the outline, Data1 = its kind, Text = the cable number, Data2 and Data3 =
 *   the cable's OUT and IN end as "Sysname|Connector|Description|Model|Location|Layer";
 * - the label group: Data2 = "FeatherArrowInfo", Data1 = the 13-field cable record, Data3 =
 *   side + "|||" + its text, one text child naming the far end (its Data1 = the far sysname),
 *   with its inner corner on p: left-bottom on the OUT side, right-top on the IN side.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CYROTRO.Additional;
using Microsoft.Office.Interop.Visio;
using GalririoPoint = CYROTRO.Geometry.StaticGeometry.GalririoPoint;

namespace CYROTRO.Geometry
{
    internal static class CableMarker
    {
        private const double Mm = 1 / 25.4;

        /// <summary>
        /// Draws one end's marks; the outline is polylines of x,y pairs in mm from p, x outward.
        /// The marks are at the cable's IN end (cin) when side == (inOut == "OUT"), else at cout.
        /// </summary>
        internal static void Draw(GalririoPoint p, bool side, ConnectorInfo cin, ConnectorInfo cout, string inOut, string cableNumber, string kind, params double[][] outline)
        {
            bool atIn = side == (inOut == "OUT");
            ConnectorInfo far = atIn ? cout : cin;
            Page page = (atIn ? cin : cout).Page;
            double dir = inOut == "OUT" ? 1 : -1;
            Selection selection = page.Application.ActiveWindow.Selection;

            List<Shape> pieces = outline.Select(line =>
            {
                Array xy = line.Select((v, i) => i % 2 == 0 ? p.X + dir * v * Mm : p.Y + v * Mm).ToArray();
                Shape piece = page.DrawPolyline(ref xy, 0);
                piece.get_CellsU("LineWeight").Formula = "0.25 pt";
                piece.FillStyle = "None";
                return piece;
            }).ToList();
            Shape marked = pieces.Count == 1 ? pieces[0] : Group(selection, pieces);
            marked.get_CellsU("Char.Size").FormulaU = "5 pt";
            marked.Text = cableNumber;
            marked.Data1 = kind;
            marked.Data2 = End(cout);
            marked.Data3 = End(cin);

            string text = far.Sysname + " " + far.Description;
            Shape farEnd = page.DrawRectangle(p.X, p.Y, p.X + dir * 30 * Mm, p.Y + dir * 6 * Mm);
            farEnd.get_CellsU("Geometry1.NoLine").FormulaU = "TRUE";
            farEnd.get_CellsU("Char.Size").FormulaU = "5 pt";
            farEnd.get_CellsSRC((short)VisSectionIndices.visSectionParagraph, (short)VisRowIndices.visRowParagraph,
                (short)VisCellIndices.visHorzAlign).FormulaU = dir > 0 ? "0" : "2";
            farEnd.FillStyle = "None";
            farEnd.Text = text;
            farEnd.Data1 = far.Sysname;
            Shape label = Group(selection, new List<Shape> { farEnd });
            label.Data1 = string.Join("||", cableNumber, cout.Sysname, cout.Connector, cout.Description, cout.Model, cout.Location,
                cin.Sysname, cin.Connector, cin.Description, cin.Model, cin.Location, "", "");
            label.Data2 = "FeatherArrowInfo";
            label.Data3 = inOut + "|||" + text;
        }

        private static string End(ConnectorInfo c)
        {
            return string.Join("|", c.Sysname, c.Connector, c.Description, c.Model, c.Location, c.Layer);
        }

        private static Shape Group(Selection selection, List<Shape> shapes)
        {
            selection.DeselectAll();
            foreach (Shape shape in shapes)
            {
                selection.Select(shape, (short)VisSelectArgs.visSelect);
            }
            return selection.Group();
        }
    }
}
