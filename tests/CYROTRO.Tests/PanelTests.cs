/*
 * Draws a patch panel and a termination panel onto a selected placeholder, then checks the groups
 * left on the page. Each group should carry its unit number, and the item info stored on them
 * should read back through GetDeviceInfo.
 */
using System.Collections.Generic;
using System.Linq;
using CYROTRO.Additional;
using Microsoft.Office.Interop.Visio;
using Xunit;

namespace CYROTRO.Tests
{
    public class PanelTests
    {
        /// <summary>
        /// Only the texts "01" and "02" are collected, so this helper can tell apart at most two
        /// units.
        /// </summary>
        private static List<string> UnitNumbers(Shape group)
        {
            return group.Shapes.Cast<Shape>().Select(s => s.Text).Where(t => t == "01" || t == "02").Distinct().ToList();
        }

        [Fact]
        public void APatchPanelGetsOneGroupPerUnitWithItsInfo()
        {
            var app = new Application();
            // The placeholder is selected before drawing. The page afterwards holds only the panel
            // groups, so the placeholder must not remain.
            TableTests.DropPlaceholder(app);

            // Quantity "2" is expected to give two unit groups, numbered "01" and "02".
            new DrawPatchPanel(new PatchPanel { Sysname = "PP1", Quantity = "2", Connector = "RJ45", Width = "19", Depth = "1", Height = "1" }, app, new List<string>(), true);

            var units = app.ActivePage.Shapes.Cast<Shape>().ToList();
            Assert.Equal(2, units.Count);
            Assert.Equal(new[] { "01" }, UnitNumbers(units[0]));
            Assert.Equal(new[] { "02" }, UnitNumbers(units[1]));
            // Both units must be built alike, with the same number of child shapes.
            Assert.Equal(units[0].Shapes.Count, units[1].Shapes.Count);
            var info = AvicadItemsViewModel.GalririoItemsMethods.GetDeviceInfo(units[1]);
            // The item is read from the second unit, so each unit holds it. Its description
            // combines the quantity and connector type.
            Assert.Equal(new[] { "Patch Panel", "PP1", "Size is 2, connectors type RJ45" }, new[] { info.Type, info.Sysname, info.Description });
        }

        [Fact]
        public void ATerminationPanelGetsOneGroupPerConnector()
        {
            var app = new Application();
            TableTests.DropPlaceholder(app);

            // Each entry in Connectors gets its own unit group, in list order.
            new DrawTerminationPanel(new TerminationPanel { Sysname = "TP1", Connectors = new List<string> { "SC", "LC" }, Width = "19", Depth = "1", Height = "1" }, app);

            var units = app.ActivePage.Shapes.Cast<Shape>().ToList();
            Assert.Equal(2, units.Count);
            Assert.Equal(new[] { "01" }, UnitNumbers(units[0]));
            Assert.Equal(new[] { "02" }, UnitNumbers(units[1]));
            // The second unit shows only its own connector type, "LC", and not the first unit's
            // "SC".
            Assert.Contains(units[1].Shapes.Cast<Shape>(), s => s.Text == "LC");
            Assert.DoesNotContain(units[1].Shapes.Cast<Shape>(), s => s.Text == "SC");
            Assert.Equal("Termination Panel", AvicadItemsViewModel.GalririoItemsMethods.GetDeviceInfo(units[0]).Type);
        }
    }
}
