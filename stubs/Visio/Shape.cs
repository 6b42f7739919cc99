// Stand-in for Visio's interop assembly: keeps a drawing in memory; no rendering, no formula engine, no file format.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;

namespace Microsoft.Office.Interop.Visio
{
    public class Shapes : IEnumerable
    {
        internal readonly List<Shape> List = new List<Shape>();

        public int Count => List.Count;

        // A number is a 1-based index, a string a NameU.
        public Shape this[object NameUIDOrIndex] =>
            NameUIDOrIndex is string name ? List.First(s => s.NameU == name) : List[Convert.ToInt32(NameUIDOrIndex) - 1];

        public IEnumerator GetEnumerator() => List.ToArray().GetEnumerator();
    }

    public class Shape
    {
        readonly Dictionary<string, Cell> cells = new Dictionary<string, Cell>(StringComparer.OrdinalIgnoreCase);
        readonly Dictionary<short, short> rowCounts = new Dictionary<short, short>();
        internal readonly List<Layer> LayerList = new List<Layer>();

        internal Shape(Page page, bool group)
        {
            ContainingPage = page;
            Type = (short)(group ? 2 : 3);
            NameU = "Sheet." + ++page.App.LastShapeId;
            Cells = CellsU = new CellsByName(this);
            CellsSRC = new CellsBySRC(this);
            Layer = new LayerByIndex(this);
            Characters = new Characters(this);
            Paths = new Paths(this);
        }

        public string NameU { get; set; }
        public string Text { get; set; } = "";
        public string Data1 { get; set; } = "";
        public string Data2 { get; set; } = "";
        public string Data3 { get; set; } = "";
        public string FillStyle { get; set; } = "";
        public short Type { get; }
        public short OneD { get; internal set; }
        public Master Master { get; }
        public Shapes Shapes { get; } = new Shapes();
        public Shape ContainingShape { get; internal set; }
        public Page ContainingPage { get; }
        public Characters Characters { get; }
        public Paths Paths { get; }

        public CellsByName Cells { get; }
        public CellsByName CellsU { get; }
        public CellsBySRC CellsSRC { get; }
        public LayerByIndex Layer { get; }

        public Cell get_Cells(string localeSpecificCellName) => get_CellsU(localeSpecificCellName);

        public Cell get_CellsU(string localeIndependentCellName)
        {
            // Any name makes a cell on first use here, with an empty formula; Visio raises an
            // error for a cell the shape does not have.
            if (!cells.TryGetValue(localeIndependentCellName, out var cell))
                cells.Add(localeIndependentCellName, cell = new Cell(this, localeIndependentCellName));
            return cell;
        }

        public Cell get_CellsSRC(short Section, short Row, short Column) => get_CellsU(SrcName(Section, Row, Column));

        // Layer[1] is the shape's first layer.
        public Layer get_Layer(short Index)
        {
            if (Index < 1 || Index > LayerList.Count) throw new ArgumentException("The shape has no layer " + Index + ".");
            return LayerList[Index - 1];
        }

        public short GeometryCount => (short)rowCounts.Keys.Count(k => k >= 10);

        public short get_RowCount(short Section) => rowCounts.TryGetValue(Section, out var n) ? n : (short)0;

        /// <summary>
        /// Every existing row reports two cells here; Visio gives the row's real cell count.
        /// </summary>
        public short get_RowsCellCount(short Section, short Row) => (short)(Row < get_RowCount(Section) ? 2 : 0);

        // Appends a row; returns its index.
        public short AddRow(short Section, short Row, short RowTag)
        {
            // Row and RowTag are ignored and the row always goes at the end; Visio inserts it at
            // Row and appends only for visRowLast.
            short n = get_RowCount(Section);
            rowCounts[Section] = (short)(n + 1);
            return n;
        }

        public void Delete()
        {
            Siblings.Remove(this);
            Deselect();
        }

        public void BringToFront()
        {
            Siblings.Remove(this);
            Siblings.Add(this);
        }

        public void SendToBack()
        {
            Siblings.Remove(this);
            Siblings.Insert(0, this);
        }

        // (left, bottom, right, top) in the parent's coordinates.
        public void BoundingBox(short Flags, out double lpr8Left, out double lpr8Bottom, out double lpr8Right, out double lpr8Top)
        {
            // Flags is ignored and rotation is not applied here; Visio returns the box the flags
            // ask for and takes the shape's angle into account.
            if (OneD != 0)
            {
                double bx = CellValue("BeginX"), by = CellValue("BeginY"), ex = CellValue("EndX"), ey = CellValue("EndY");
                lpr8Left = Math.Min(bx, ex);
                lpr8Right = Math.Max(bx, ex);
                lpr8Bottom = Math.Min(by, ey);
                lpr8Top = Math.Max(by, ey);
                return;
            }
            lpr8Left = CellValue("PinX") - CellValue("LocPinX");
            lpr8Bottom = CellValue("PinY") - CellValue("LocPinY");
            lpr8Right = lpr8Left + CellValue("Width");
            lpr8Top = lpr8Bottom + CellValue("Height");
        }

        // Local coordinates have their origin at the bottom-left of the shape's box.
        public void XYToPage(double xLocal, double yLocal, out double xPage, out double yPage)
        {
            // The transform here is only a shift, with none of the rotation or flip that Visio
            // also applies.
            BoundingBox(1, out double l, out double b, out _, out _);
            xPage = l + xLocal;
            yPage = b + yLocal;
            if (ContainingShape != null) ContainingShape.XYToPage(xPage, yPage, out xPage, out yPage);
        }

        public void XYFromPage(double xPage, double yPage, out double xLocal, out double yLocal)
        {
            if (ContainingShape != null) ContainingShape.XYFromPage(xPage, yPage, out xPage, out yPage);
            BoundingBox(1, out double l, out double b, out _, out _);
            xLocal = xPage - l;
            yLocal = yPage - b;
        }

        List<Shape> Siblings => (ContainingShape?.Shapes ?? ContainingPage.Shapes).List;

        void Deselect()
        {
            ContainingPage.App.ActiveWindow.Selection.Items.Remove(this);
            foreach (var child in Shapes.List) child.Deselect();
        }

        internal double CellValue(string name) => get_CellsU(name).ResultIU;

        internal void SetCell(string name, double value) => get_CellsU(name).ResultIU = value;

        internal void PageBox(out double l, out double b, out double r, out double t)
        {
            BoundingBox(1, out l, out b, out r, out t);
            if (ContainingShape == null) return;
            ContainingShape.XYToPage(l, b, out l, out b);
            ContainingShape.XYToPage(r, t, out r, out t);
        }

        internal void SetBox(double left, double bottom, double width, double height)
        {
            SetCell("Width", width);
            SetCell("Height", height);
            SetCell("LocPinX", width / 2);
            SetCell("LocPinY", height / 2);
            SetCell("PinX", left + width / 2);
            SetCell("PinY", bottom + height / 2);
        }

        // Recomputes a line's pin, size and geometry from its Begin/End cells.
        internal void UpdateLine()
        {
            double bx = CellValue("BeginX"), by = CellValue("BeginY"), ex = CellValue("EndX"), ey = CellValue("EndY");
            double l = Math.Min(bx, ex), b = Math.Min(by, ey), w = Math.Sqrt((ex - bx) * (ex - bx) + (ey - by) * (ey - by));
            SetCell("PinX", (bx + ex) / 2);
            SetCell("PinY", (by + ey) / 2);
            SetCell("Width", w);
            SetCell("Height", 0);
            SetCell("LocPinX", w / 2);
            SetCell("LocPinY", 0);
            SetGeometry(new[] { bx - l, by - b, ex - l, ey - b });
        }

        // Geometry1: header row 0, then one MoveTo/LineTo row per local x,y pair ("1.5 in").
        internal void SetGeometry(double[] xy)
        {
            rowCounts[10] = (short)(1 + xy.Length / 2);
            for (int i = 0; i < xy.Length; i++)
                get_CellsSRC(10, (short)(i / 2 + 1), (short)(i % 2)).FormulaU = xy[i].ToString("R", CultureInfo.InvariantCulture) + " in";
        }

        internal void Shift(double dx, double dy)
        {
            if (OneD == 0)
            {
                SetCell("PinX", CellValue("PinX") + dx);
                SetCell("PinY", CellValue("PinY") + dy);
                return;
            }
            SetCell("BeginX", CellValue("BeginX") + dx);
            SetCell("BeginY", CellValue("BeginY") + dy);
            SetCell("EndX", CellValue("EndX") + dx);
            SetCell("EndY", CellValue("EndY") + dy);
            UpdateLine();
        }

        static string SrcName(short s, short r, short c)
        {
            if (s == 1 && r == 2 && c == 1) return "LineColor";
            if (s == 1 && r == 3 && c == 0) return "FillForegnd";
            if (s == 3 && r == 0 && c == 1) return "Char.Color";
            if (s == 3 && r == 0 && c == 2) return "Char.Style";
            if (s == 3 && r == 0 && c == 7) return "Char.Size";
            if (s == 4 && r == 0 && c == 6) return "Para.HorzAlign";
            if (s == 7 && c < 2) return (c == 0 ? "Connections.X" : "Connections.Y") + (r + 1);
            if (s >= 10 && r == 0 && c < 2) return "Geometry" + (s - 9) + (c == 0 ? ".NoFill" : ".NoLine");
            if (s >= 10 && c < 2) return "Geometry" + (s - 9) + (c == 0 ? ".X" : ".Y") + r;
            return "Section" + s + ".Row" + r + ".Cell" + c;
        }

        public class CellsByName
        {
            readonly Shape shape;
            internal CellsByName(Shape shape) { this.shape = shape; }
            public Cell this[string name] => shape.get_CellsU(name);
        }

        public class CellsBySRC
        {
            readonly Shape shape;
            internal CellsBySRC(Shape shape) { this.shape = shape; }
            public Cell this[short Section, short Row, short Column] => shape.get_CellsSRC(Section, Row, Column);
        }

        public class LayerByIndex
        {
            readonly Shape shape;
            internal LayerByIndex(Shape shape) { this.shape = shape; }
            public Layer this[short Index] => shape.get_Layer(Index);
        }
    }

    public class Cell
    {
        static readonly Regex Number = new Regex(@"^\s*([-+]?(?:\d+\.?\d*|\.\d+)(?:[eE][-+]?\d+)?)\s*(mm|in|pt)?\s*$", RegexOptions.IgnoreCase);
        readonly Shape shape;

        internal Cell(Shape shape, string name)
        {
            this.shape = shape;
            Name = name;
        }

        public string Name { get; }
        public string FormulaU { get; set; } = "";
        public string Formula { get => FormulaU; set => FormulaU = value; }

        // The number of a plain formula, in inches; 0 for anything else.
        public double ResultIU
        {
            get
            {
                // Only a plain number with an optional mm, in or pt unit is read, and anything
                // else gives 0; Visio evaluates the formula.
                var m = Number.Match(FormulaU);
                if (!m.Success) return 0;
                double v = double.Parse(m.Groups[1].Value, NumberStyles.Float, CultureInfo.InvariantCulture);
                switch (m.Groups[2].Value.ToLowerInvariant())
                {
                    case "mm": return v / 25.4;
                    case "pt": return v / 72;
                    default: return v;
                }
            }
            set => FormulaU = value.ToString("R", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Same as ResultIU here; in Visio it also writes into a guarded cell.
        /// </summary>
        public double ResultIUForce { set => ResultIU = value; }

        // Moves this connector end (BeginX/Y or EndX/Y) onto the target shape's Begin or End point.
        public void GlueTo(Cell CellObject)
        {
            // The end is moved once and not kept glued, so it stays put when the target later
            // moves, whereas Visio keeps glued ends attached. A target cell not starting with
            // Begin counts as End.
            var target = CellObject.shape;
            string from = CellObject.Name.StartsWith("Begin", StringComparison.OrdinalIgnoreCase) ? "Begin" : "End";
            string to = Name.StartsWith("Begin", StringComparison.OrdinalIgnoreCase) ? "Begin" : "End";
            double x = target.CellValue(from + "X"), y = target.CellValue(from + "Y");
            if (target.ContainingShape != null) target.ContainingShape.XYToPage(x, y, out x, out y);
            if (shape.ContainingShape != null) shape.ContainingShape.XYFromPage(x, y, out x, out y);
            shape.SetCell(to + "X", x);
            shape.SetCell(to + "Y", y);
            shape.UpdateLine();
        }
    }

    public class Characters
    {
        readonly Shape shape;
        internal Characters(Shape shape)
        {
            this.shape = shape;
            CharProps = new CharPropsByIndex(this);
        }

        public CharPropsByIndex CharProps { get; }

        // Index 7 (visCharacterSize) writes "n pt" to Char.Size.
        public void set_CharProps(short CellIndex, short value) =>
            shape.get_CellsSRC(3, 0, CellIndex).FormulaU = value + (CellIndex == 7 ? " pt" : "");

        public class CharPropsByIndex
        {
            readonly Characters characters;
            internal CharPropsByIndex(Characters characters) { this.characters = characters; }
            public short this[short CellIndex] { set => characters.set_CharProps(CellIndex, value); }
        }
    }

    public class Paths : IEnumerable
    {
        readonly Shape shape;
        internal Paths(Shape shape) { this.shape = shape; }

        public IEnumerator GetEnumerator()
        {
            for (int i = 0; i < shape.GeometryCount; i++) yield return new Path(shape, (short)(10 + i));
        }
    }

    public class Path
    {
        readonly Shape shape;
        readonly short section;
        internal Path(Shape shape, short section)
        {
            this.shape = shape;
            this.section = section;
        }

        // Flat x,y pairs of the geometry vertices, in page inches.
        public void Points(double Tolerance, out Array xyArray)
        {
            // Tolerance is ignored and only the vertices are returned; Visio also returns points
            // along curved segments within Tolerance.
            int rows = shape.get_RowCount(section);
            var xy = new double[2 * (rows - 1)];
            for (short r = 1; r < rows; r++)
                shape.XYToPage(shape.get_CellsSRC(section, r, 0).ResultIU, shape.get_CellsSRC(section, r, 1).ResultIU, out xy[2 * r - 2], out xy[2 * r - 1]);
            xyArray = xy;
        }
    }
}
