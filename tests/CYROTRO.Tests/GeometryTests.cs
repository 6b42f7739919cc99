/*
 * Draws device blocks with Blocks.Draw and picks their connector stubs the way the connection form
 * does, turning each stub into a ConnectorInfo and a page point. It then checks that every cable
 * mark kind, drawn at both ends of one cable, yields exactly one cable record and two labels that
 * name their far end. Pick, Mark and Anchored copy the coordinate steps of the UI and CAD export,
 * so this code must change when those do.
 */
using System.Linq;
using CYROTRO.Additional;
using CYROTRO.Geometry;
using Microsoft.Office.Interop.Visio;
using Xunit;
using static CYROTRO.Additional.AvicadItemsViewModel;
using static CYROTRO.Additional.GalririoCablesViewModel;
using GalririoPoint = CYROTRO.Geometry.StaticGeometry.GalririoPoint;
using Rectangle = CYROTRO.Geometry.Rectangle;

namespace CYROTRO.Tests
{
    public class GeometryTests
    {
        /// <summary>
        /// Port lists use "Layer:count_Connector(Description", with entries split by backslash. The
        /// camera gets one SDI input, plus an SDI and an XLR output; the switcher's OUTs "No"
        /// leaves it with no outputs.
        /// </summary>
        private static Shape Camera(Application app) => Blocks.Draw(app,
            new Device { Sysname = "CAM1", Model = "BRC", INs = @"Video:1_SDI(Return", OUTs = @"Video:1_SDI(Program\Audio:1_XLR(Mic" }, 1, 1);

        private static Shape Switcher(Application app) => Blocks.Draw(app,
            new Device { Sysname = "SW1", Model = "X40", INs = @"Video:1_SDI(In 1", OUTs = "No" }, 4, 1);

        /// <summary>
        /// Stubs are the block's one-dimensional children. A stub whose BeginX lies beyond half the
        /// block width is on the right. Sorting by BeginY from high to low numbers the rows from
        /// the top, starting at 0.
        /// </summary>
        private static Shape Stub(Shape block, bool right, int row) => block.Shapes.Cast<Shape>()
            .Where(s => s.OneD != 0 && (s.CellsU["BeginX"].ResultIU > block.CellsU["Width"].ResultIU / 2) == right)
            .OrderByDescending(s => s.CellsU["BeginY"].ResultIU).ElementAt(row);

        /// <summary>
        /// Picks a stub as SelectConnectorsFA's Submit buttons do; p is its outer end on the page,
        /// as DrawConnectionBTN_Click computes it.
        /// </summary>
        private static ConnectorInfo Pick(Application app, Shape block, Shape stub, out bool isNormal, out GalririoPoint p)
        {
            // Stub and block boxes are read in the same way. The stub's box is relative to the
            // block, so adding the block's left-bottom corner gives page coordinates.
            stub.BoundingBox(1, out double x1, out double y1, out double x2, out double _);
            block.BoundingBox(1, out double bx, out double by, out double _, out double _);
            isNormal = StaticGeometry.IsNormalPosition(block, new GalririoPoint(x1 + bx, y1 + by), app);
            // A normal-position stub is passed its right edge x2, and any other its left edge x1,
            // with the layer name becoming the connector's layer.
            ConnectorInfo info = StaticGeometry.GetConnectorInfo(GalririoItemsMethods.GetDeviceInfo(block), block,
                new GalririoPoint(isNormal ? x2 : x1, y1), app, stub.Layer[1].Name);
            info.Page = block.ContainingPage;
            // The outer end is End for a normal stub and Begin otherwise; adding the block origin
            // turns it into a page point.
            string end = isNormal ? "End" : "Begin";
            p = new GalririoPoint(bx + stub.CellsU[end + "X"].ResultIU, by + stub.CellsU[end + "Y"].ResultIU);
            return info;
        }

        [Fact]
        public void AStubGivesItsDevicesConnectorAndSide()
        {
            var app = new Application();
            var camera = Camera(app);

            // Left row 0 is the only input, "Return"; right row 1 is "Mic", because "Program"
            // takes right row 0.
            var ret = Pick(app, camera, Stub(camera, false, 0), out bool retRight, out _);
            var mic = Pick(app, camera, Stub(camera, true, 1), out bool micRight, out _);

            // A left-side stub is expected not to be in normal position, and a right-side one to
            // be in it.
            Assert.False(retRight);
            Assert.Equal(new[] { "CAM1", "SDI", "Return", "BRC", "Video" }, new[] { ret.Sysname, ret.Connector, ret.Description, ret.Model, ret.Layer });
            Assert.True(micRight);
            Assert.Equal(new[] { "CAM1", "XLR", "Mic", "Audio" }, new[] { mic.Sysname, mic.Connector, mic.Description, mic.Layer });
        }

        /// <summary>
        /// Every mark kind must give the same record, so the four constructors are run through one
        /// set of assertions.
        /// </summary>
        [Theory]
        [InlineData("Feather")]
        [InlineData("Arrow")]
        [InlineData("Rectangle")]
        [InlineData("Hexagon")]
        public void AMarkedCableEndsInTwoMarksAndTwoLabels(string kind)
        {
            var app = new Application();
            var camera = Camera(app);
            var switcher = Switcher(app);
            // The IN list holds the switcher's input, the OUT list the camera's output.
            var cin = Pick(app, switcher, Stub(switcher, false, 0), out bool isIn, out GalririoPoint bli);
            var cout = Pick(app, camera, Stub(camera, true, 0), out bool isOut, out GalririoPoint bl);

            // The switcher's input is a left stub, so isIn is false (as for the camera's left stub
            // above) and its mark gets "IN". The camera's output is a right stub, so isOut is
            // true, giving "OUT" with side !isOut.
            Mark(kind, app.ActiveDocument, bli, isIn, cin, cout, isIn ? "OUT" : "IN", "C01");
            Mark(kind, app.ActiveDocument, bl, !isOut, cin, cout, isOut ? "OUT" : "IN", "C01");

            var page = app.ActivePage;
            // The two marks together must give exactly one cable, with the camera as OUT and the
            // switcher as IN, even though the IN end was marked first.
            var cables = GalririoCablesMethods.GetGalririoCables(page);
            Assert.Single(cables);
            Assert.All(cables, c => Assert.Equal(new[] { "C01", "CAM1", "SDI", "Program", "BRC", "SW1", "SDI", "In 1", "X40" },
                new[] { c.CableNumber, c.SysnameOut, c.ConnectorOut, c.DescriptionOut, c.ModelOut, c.SysnameIn, c.ConnectorIn, c.DescriptionIn, c.ModelIn }));
            var marks = page.Shapes.Cast<Shape>().Where(s => s.Data1 == kind).ToList();
            Assert.Equal(2, marks.Count);
            // Data2 and Data3 hold the OUT and IN ends as
            // "sysname|connector|description|model|location|layer", here with an empty location.
            // The mark's text is the cable number.
            Assert.All(marks, m => Assert.Equal(new[] { "C01", "CAM1|SDI|Program|BRC||Video", "SW1|SDI|In 1|X40||Video" }, new[] { m.Text, m.Data2, m.Data3 }));
            // Each label names the far end; the CAD export finds the near end at its anchor.
            Assert.Equal(new[] { "SW1 In 1 -> CAM1 Program (CAM1)", "CAM1 Program -> SW1 In 1 (SW1)" },
                GalririoCablesMethods.GetShapes(page).Select(l => Anchored(app, l) + " -> " + l.Data3.Split('|').Last() + " (" + l.Shapes[1].Data1 + ")"));
        }

        /// <summary>
        /// Each constructor draws its mark into the document, and the object it returns is not
        /// kept. Any kind that is not named falls to Hexagon.
        /// </summary>
        private static void Mark(string kind, Document doc, GalririoPoint p, bool side, ConnectorInfo cin, ConnectorInfo cout, string inOut, string number)
        {
            switch (kind)
            {
                case "Feather": new Feather(doc, p, side, cin, cout, inOut, number); break;
                case "Arrow": new Arrow(doc, p, side, cin, cout, inOut, number); break;
                case "Rectangle": new Rectangle(doc, p, side, cin, cout, inOut, number); break;
                default: new Hexagon(doc, p, side, cin, cout, inOut, number); break;
            }
        }

        /// <summary>
        /// "Sysname Description" of the connector at the label's anchor, found as the CAD export
        /// of SchemesManager does: the leftmost child's left-bottom corner for "OUT", else the
        /// rightmost child's right-top corner.
        /// </summary>
        private static string Anchored(Application app, Shape label)
        {
            // The child boxes are relative to the label, so the label's left-bottom corner is
            // added to turn them into page points.
            label.BoundingBox(1, out double left, out double bottom, out double _, out double _);
            var corners = label.Shapes.Cast<Shape>().Select(c =>
            {
                c.BoundingBox(1, out double l, out double b, out double r, out double t);
                // An "OUT|||" label takes each child's left-bottom corner, and any other label the
                // right-top corner.
                return label.Data3.StartsWith("OUT|||") ? new GalririoPoint(left + l, bottom + b) : new GalririoPoint(left + r, bottom + t);
            });
            // An OUT label is anchored at its leftmost corner, any other at its rightmost.
            var anchor = label.Data3.StartsWith("OUT|||") ? corners.OrderBy(c => c.X).First() : corners.OrderByDescending(c => c.X).First();
            // First throws if no Device shape contains the anchor, which fails the test.
            var device = app.ActivePage.Shapes.Cast<Shape>().First(s => s.Data1 == "Device" && StaticGeometry.IsPointInsideExtends3d(anchor, s));
            // GetConnectorInfo expects a point in the device's own coordinates, as in Pick, so the
            // page point is converted first.
            device.XYFromPage(anchor.X, anchor.Y, out double x, out double y);
            var info = StaticGeometry.GetConnectorInfo(GalririoItemsMethods.GetDeviceInfo(device), device, new GalririoPoint(x, y), app);
            return info.Sysname + " " + info.Description;
        }
    }
}
