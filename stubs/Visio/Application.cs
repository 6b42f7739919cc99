// Stand-in for Visio's interop assembly: keeps a drawing in memory; no rendering, no formula engine, no file format.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.Office.Interop.Visio
{
    public class Application
    {
        internal int LastShapeId;

        public Application()
        {
            ActiveWindow = new Window();
            ActiveDocument = new Document();
            ActivePage = new Page(this);
            ActiveDocument.Pages.List.Add(ActivePage);
        }

        public Document ActiveDocument { get; }
        public Page ActivePage { get; }
        public Window ActiveWindow { get; }
        public Documents Documents { get; } = new Documents();
    }

    public class Window
    {
        public Selection Selection { get; } = new Selection();
        /// <summary>
        /// Does nothing in this stub; in Visio it makes this window the active one.
        /// </summary>
        public void Activate() { }
        public void DeselectAll() => Selection.DeselectAll();
        public void Select(Shape SheetObject, short SelectAction) => Selection.Select(SheetObject, SelectAction);
    }

    public class Selection : IEnumerable
    {
        internal readonly List<Shape> Items = new List<Shape>();

        public int IterationMode { get; set; }

        public Shape PrimaryItem => Items.Count > 0 ? Items[0] : null;

        public void DeselectAll() => Items.Clear();

        public void Select(Shape SheetObject, short SelectAction)
        {
            // Here 256 drops only the given shape and visDeselect (1) is ignored; in Visio
            // visDeselectAll (256) clears the whole selection before the action.
            if ((SelectAction & 256) != 0) Items.Remove(SheetObject);
            if ((SelectAction & 2) != 0 && !Items.Contains(SheetObject)) Items.Add(SheetObject);
        }

        // Union of the selected shapes' boxes, in page coordinates (zeros when nothing is selected).
        public void BoundingBox(short Flags, out double lpr8Left, out double lpr8Bottom, out double lpr8Right, out double lpr8Top)
        {
            // Flags is ignored here; in Visio it chooses which kind of box is returned.
            lpr8Left = lpr8Bottom = lpr8Right = lpr8Top = 0;
            for (int i = 0; i < Items.Count; i++)
            {
                Items[i].PageBox(out double l, out double b, out double r, out double t);
                lpr8Left = i == 0 ? l : Math.Min(lpr8Left, l);
                lpr8Bottom = i == 0 ? b : Math.Min(lpr8Bottom, b);
                lpr8Right = i == 0 ? r : Math.Max(lpr8Right, r);
                lpr8Top = i == 0 ? t : Math.Max(lpr8Top, t);
            }
        }

        // Moves the selected top-level shapes into a new group whose box is the union of theirs.
        public Shape Group()
        {
            var page = Items[0].ContainingPage;
            BoundingBox(1, out double l, out double b, out double r, out double t);
            var group = new Shape(page, true);
            group.SetBox(l, b, r - l, t - b);
            page.Shapes.List.Add(group);
            foreach (var s in Items)
            {
                page.Shapes.List.Remove(s);
                group.Shapes.List.Add(s);
                s.ContainingShape = group;
                s.Shift(-l, -b);
            }
            Items.Clear();
            Items.Add(group);
            return group;
        }

        // Without visSelModeSkipSuper (256), the top-level groups of sub-selected shapes come first.
        public IEnumerator GetEnumerator()
        {
            var result = new List<Shape>();
            if ((IterationMode & 256) == 0)
                foreach (var s in Items.Where(x => x.ContainingShape != null))
                {
                    var top = s;
                    while (top.ContainingShape != null) top = top.ContainingShape;
                    if (!result.Contains(top)) result.Add(top);
                }
            result.AddRange(Items.Where(x => !result.Contains(x)));
            return result.GetEnumerator();
        }
    }

    public class Documents
    {
        internal Documents() { }

        // Opens a stencil; "BASIC_M.VSS" holds a "Rectangle" master.
        public Document OpenEx(string FileName, short Flags)
        {
            var doc = new Document();
            if (string.Equals(FileName, "BASIC_M.VSS", StringComparison.OrdinalIgnoreCase))
                doc.Masters.List.Add(new Master("Rectangle"));
            return doc;
        }
    }

    public class Document
    {
        internal Document() { }

        public Masters Masters { get; } = new Masters();
        public Pages Pages { get; } = new Pages();
        public string Path { get; set; } = "";
    }

    public class Masters
    {
        internal readonly List<Master> List = new List<Master>();
        /// <summary>
        /// Only a name works here, since a number makes the string cast throw InvalidCastException;
        /// Visio also accepts an index.
        /// </summary>
        public Master this[object NameUIDOrIndex] => List.First(m => m.NameU == (string)NameUIDOrIndex);
    }

    public class Master
    {
        internal Master(string nameU) { NameU = nameU; }
        public string NameU { get; }
    }

    public class Pages : IEnumerable
    {
        internal readonly List<Page> List = new List<Page>();
        public IEnumerator GetEnumerator() => List.GetEnumerator();
    }

    public class Page
    {
        internal readonly Application App;
        internal Page(Application app) { App = app; }

        public Application Application => App;
        public Shapes Shapes { get; } = new Shapes();
        public Layers Layers { get; } = new Layers();

        public Shape DrawRectangle(double x1, double y1, double x2, double y2)
        {
            double w = Math.Abs(x2 - x1), h = Math.Abs(y2 - y1);
            var s = Add(new Shape(this, false));
            s.SetBox(Math.Min(x1, x2), Math.Min(y1, y2), w, h);
            s.SetGeometry(new[] { 0, 0, w, 0, w, h, 0, h, 0, 0 });
            return s;
        }

        public Shape DrawLine(double xBegin, double yBegin, double xEnd, double yEnd)
        {
            var s = Add(new Shape(this, false) { OneD = -1 });
            s.SetCell("BeginX", xBegin);
            s.SetCell("BeginY", yBegin);
            s.SetCell("EndX", xEnd);
            s.SetCell("EndY", yEnd);
            s.UpdateLine();
            return s;
        }

        // xyArray: flat x,y pairs in page inches.
        public Shape DrawPolyline(ref Array xyArray, short Flags)
        {
            var xy = new double[xyArray.Length];
            for (int i = 0; i < xy.Length; i++) xy[i] = Convert.ToDouble(xyArray.GetValue(i));
            var xs = xy.Where((v, i) => i % 2 == 0).ToArray();
            var ys = xy.Where((v, i) => i % 2 == 1).ToArray();
            double l = xs.Min(), b = ys.Min();
            var s = Add(new Shape(this, false));
            s.SetBox(l, b, xs.Max() - l, ys.Max() - b);
            s.SetGeometry(xy.Select((v, i) => v - (i % 2 == 0 ? l : b)).ToArray());
            return s;
        }

        Shape Add(Shape s)
        {
            Shapes.List.Add(s);
            return s;
        }
    }

    public class Layers
    {
        readonly List<Layer> list = new List<Layer>();

        public Layer Add(string LayerName)
        {
            var layer = list.FirstOrDefault(l => string.Equals(l.Name, LayerName, StringComparison.OrdinalIgnoreCase));
            if (layer == null) list.Add(layer = new Layer(LayerName));
            return layer;
        }

        public Layer this[object NameOrIndex] => list.First(l => string.Equals(l.Name, (string)NameOrIndex, StringComparison.OrdinalIgnoreCase));
    }

    public class Layer
    {
        internal Layer(string name) { Name = name; }
        public string Name { get; }
        public void Add(Shape SheetObject, short fPresMems)
        {
            if (!SheetObject.LayerList.Contains(this)) SheetObject.LayerList.Add(this);
        }
    }
}
