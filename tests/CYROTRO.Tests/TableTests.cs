/*
 * Checks the tables drawn by Table.DrawTable onto a selected placeholder rectangle: a table of
 * chosen item columns and a chassis table of cards. DrawnTexts reads the finished group back row
 * by row, so the assertions compare plain text lists. ProjectAttributesTests and PanelTests share
 * these helpers.
 */
using System.Collections.Generic;
using System.Linq;
using CYROTRO.Additional;
using CYROTRO.Tables;
using CYROTRO.Tables.GUI;
using Microsoft.Office.Interop.Visio;
using Xunit;

namespace CYROTRO.Tests
{
    public class TableTests
    {
        /// <summary>
        /// The texts of the table group that replaced the dropped placeholder, row by row from the top.
        /// </summary>
        public static List<string> DrawnTexts(Application app)
        {
            // The placeholder must be replaced by exactly one table group.
            var table = Assert.Single(app.ActivePage.Shapes.Cast<Shape>());
            // Empty cells are dropped. The rest are sorted top row first by PinY, then left to
            // right by PinX.
            return table.Shapes.Cast<Shape>().Where(s => s.Text != "")
                .OrderByDescending(s => Round(s.CellsU["PinY"].ResultIU)).ThenBy(s => s.CellsU["PinX"].ResultIU)
                .Select(s => s.Text).ToList();
        }

        /// <summary>
        /// Rounding to six places lets cells of one row, whose PinY may differ by a tiny float
        /// error, sort as one row.
        /// </summary>
        private static double Round(double value)
        {
            return System.Math.Round(value, 6);
        }

        public static void DropPlaceholder(Application app)
        {
            // Selecting the rectangle (2 is Visio's plain select) makes it the placeholder that
            // DrawTable replaces.
            app.ActiveWindow.Selection.Select(app.ActivePage.DrawRectangle(1, 5, 2, 6), 2);
        }

        [Fact]
        public void TheSelectedDevicesTableDrawsTheChosenColumnsUnderAHeaderRow()
        {
            var app = new Application();
            DropPlaceholder(app);
            // Each header has a column index and a name; the two headers give the two columns
            // drawn, in this order.
            var headers = new List<GalririoItemHeader> { new GalririoItemHeader(0, "Sysname", true), new GalririoItemHeader(1, "Model", true) };
            var items = new List<GalririoItem> { new GalririoItem { Sysname = "CAM1", Model = "BRC" }, new GalririoItem { Sysname = "SW1", Model = "X40" } };

            Table.DrawTable(headers, true, items, app);

            Assert.Equal(new[] { "Sysname", "Model", "CAM1", "BRC", "SW1", "X40" }, DrawnTexts(app));
        }

        [Fact]
        public void TheChassisTableListsTheCardsUnderTheChassisName()
        {
            var app = new Application();
            DropPlaceholder(app);
            var items = new List<GalririoItem>
            {
                new GalririoItem { Type = "Device", Sysname = "C2", Manufacturer = "Evertz", Model = "7700", Location = "CH1, Row 2, Slot 1" },
                new GalririoItem { Type = "Patch Panel", Sysname = "P1", Location = "CH1, Row 1, Slot 3" }
            };

            // Items are drawn in list order, not by location: Row 2 comes before Row 1. For each
            // item the table shows location, sysname, then "manufacturer model" for a device or
            // the type for a patch panel, then quantity "1".
            Table.DrawTable("CH1", items, app);

            Assert.Equal(new[] { "CH1", "CH1, Row 2, Slot 1", "C2", "Evertz 7700", "1", "CH1, Row 1, Slot 3", "P1", "Patch Panel", "1" }, DrawnTexts(app));
        }
    }
}
