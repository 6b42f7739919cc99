/*
 * Covers three features. Renaming a sysname in the drawing's GalririoParameters.sqlite3 database.
 * Drawing an attribute table from the values stored there. Reading an old device block so it can
 * be replaced: its position, height, and the connectors glued to its stubs. It runs in a temporary
 * folder, so database paths name files there.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Linq;
using CYROTRO.Additional;
using CYROTRO.Attributes.Static;
using CYROTRO.GUI;
using CYROTRO.Tables;
using Microsoft.Office.Interop.Visio;
using Xunit;

namespace CYROTRO.Tests
{
    public class ProjectAttributesTests : InTempFolder
    {
        /// <summary>
        /// Like the shared library path, this Windows path names a file inside the test's temporary
        /// folder.
        /// </summary>
        private const string Drawings = @"C:\Drawings";
        /// <summary>
        /// Inches per millimetre. Visio's internal units are inches, so millimetre settings are
        /// multiplied by this.
        /// </summary>
        private const double Mm = 1 / 25.4;

        /// <summary>
        /// Makes the drawing's GalririoParameters.sqlite3, then runs the statements on it.
        /// </summary>
        private static void Attributes(params string[] statements)
        {
            // The database and its tables must exist before the statements run.
            ProjectAttributesMethods.CreateProjectAttributesDataBase(Drawings);
            using (var connection = new SQLiteConnection("Data Source=" + Drawings + @"\GalririoParameters.sqlite3"))
            {
                connection.Open();
                foreach (string sql in statements)
                {
                    using (var command = new SQLiteCommand(sql, connection))
                    {
                        command.ExecuteNonQuery();
                    }
                }
            }
        }

        [Fact]
        public void RenamingASysnameRenamesItsRowsOnly()
        {
            ProjectAttributesMethods.CreateProjectAttributesDataBase("");
            // Room and Rack are inserted first, so in a new table they get ids 1 and 2, which the
            // Devices rows refer to by parameter.
            Attributes("INSERT INTO Parameters(parameter) VALUES ('Room'), ('Rack')",
                "INSERT INTO Devices(sysname, manufacturer, model, value, parameter) VALUES ('CAM1', 'Sony', 'BRC', '101', 1), ('CAM1', 'Sony', 'BRC', 'R1', 2), ('CAM10', 'Sony', 'BRC', '102', 1)");

            ProjectAttributesMethods.ChangeProjectAttributeSysname("CAM1", "CAM2", Drawings);

            var sysnames = SQLite.SQLiteMethods.ReturnList("Data Source=" + Drawings + @"\GalririoParameters.sqlite3", "SELECT sysname FROM Devices ORDER BY id", "sysname");
            // CAM10 keeps its name, so only exact sysname matches are renamed, not prefixes.
            Assert.Equal(new[] { "CAM2", "CAM2", "CAM10" }, sysnames);
        }

        [Fact]
        public void TheAttributeTableHasAHeaderRowAndARowOfStoredValuesPerSysname()
        {
            Attributes("INSERT INTO Parameters(parameter) VALUES ('Room'), ('Rack')",
                "INSERT INTO Devices(sysname, manufacturer, model, value, parameter) VALUES ('CAM1', 'Sony', 'BRC', '101', 1), ('SW1', 'Cisco', 'X40', 'R2', 2)");
            var app = new Application();
            app.ActiveWindow.Selection.Select(app.ActivePage.DrawRectangle(1, 5, 2, 6), 2);

            // The empty first sysname heads the sysname column. CAM1 has no Rack value and SW1 no
            // Room value; those cells stay blank and the text filter drops them.
            Table.DrawTable(new List<string> { "Room", "Rack" }, new List<string> { "", "CAM1", "SW1" }, Drawings, app);

            var table = Assert.Single(app.ActivePage.Shapes.Cast<Shape>());
            // Cells are ordered top to bottom by PinY, rounded so each row's cells group together,
            // then left to right.
            var texts = table.Shapes.Cast<Shape>().Where(s => s.Text != "")
                .OrderByDescending(s => Math.Round(s.CellsU["PinY"].ResultIU, 6)).ThenBy(s => s.CellsU["PinX"].ResultIU)
                .Select(s => s.Text);
            Assert.Equal(new[] { "Room", "Rack", "CAM1", "101", "SW1", "R2" }, texts);
        }

        [Fact]
        public void TheOldBlockGivesTheBodyPositionAndTheConnectorsOnItsStubsAsDrawDeviceReplaceReadsThem()
        {
            var app = new Application();
            var page = app.ActivePage;
            var dv = new Device { Sysname = "CAM1", Manufacturer = "Sony", Model = "BRC", INs = "PWR:1_DC(Power\\", OUTs = "VideoD:2_SDI(Out\\", Comment = "" };
            var group = Blocks.Draw(app, dv, 2, 3);
            double width = Properties.Settings.Default.BlockWidth * Mm;
            // Block height is computed in millimetres from the IN and OUT connector lists, then
            // turned into inches.
            double height = BlockCalculations.BlockHeight(BlockCalculations.GetConnectors(dv.INs, new List<string>()), BlockCalculations.GetConnectors(dv.OUTs, new List<string>())) * Mm;
            // The end point lies 6 mm right of the block's right edge, and 8 mm plus SpaceHeight
            // below its top. That is the outer end of the first output stub.
            double endX = 2 + width + 6 * Mm, endY = 3 + height - (8 + Properties.Settings.Default.SpaceHeight) * Mm;
            page.DrawLine(8, 1, endX, endY).NameU = "Dynamic connector";
            // A second line ends away from the block and is expected to be left out of the glued
            // list.
            page.DrawLine(8, 1, 9, 2).NameU = "Dynamic connector.2";

            // minX and minY are the block's left-bottom corner on the page, and bh is its height.
            var glued = AadbReplaceDevicesMethods.GetOldBlock(group, page, out double minX, out double minY, out double bh);

            Assert.Equal(2, minX, 6);
            Assert.Equal(3, minY, 6);
            Assert.Equal(height, bh, 6);
            var connector = Assert.Single(glued);
            // The connector's ID is the shape's name.
            Assert.Equal("Dynamic connector", connector.ID);
            group.BoundingBox(1, out double groupLeft, out double groupBottom, out _, out double groupTop);
            // XForm is the group's left edge.
            Assert.Equal(groupLeft, connector.XForm, 6);
            var stub = Assert.Single(group.Shapes.Cast<Shape>(), s =>
            {
                s.BoundingBox(1, out double left, out double bottom, out _, out _);
                // X1 is the stub's left edge, and Y1 its distance down from the group's top. The
                // matching stub's bottom is therefore the group height minus Y1.
                return Math.Round(left, 5) == Math.Round(connector.X1, 5) && Math.Round(bottom, 5) == Math.Round(groupTop - groupBottom - connector.Y1, 5);
            });
            stub.BoundingBox(1, out _, out _, out double right, out _);
            // Adding XForm to the stub's right edge gives back the drawn end x, while the end y is
            // the group top minus Y2.
            Assert.Equal(endX, right + connector.XForm, 6);
            Assert.Equal(endY, groupTop - connector.Y2, 6);
        }
    }
}
