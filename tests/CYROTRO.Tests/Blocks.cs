/*
 * Builds a device block on the Visio stub, converting millimetre sizes to inches. The body's
 * height comes from BlockHeight, with a sysname box above it. Each connector row gets a stub line,
 * a description box and an info box, with inputs on the left and outputs on the right. All shapes
 * are then selected and grouped, and the group is passed to SetDeviceInfo.
 */
using System.Collections.Generic;
using CYROTRO.Additional;
using Microsoft.Office.Interop.Visio;

namespace CYROTRO.Tests
{
    /// <summary>
    /// Draws a device block as DrawDevice does (that class fetches Visio itself, which the tests
    /// cannot): body, stubs with their labels, sysname above, grouped with the device's info.
    /// </summary>
    public static class Blocks
    {
        /// <summary>
        /// Inches per millimetre, because page coordinates are in inches.
        /// </summary>
        private const double Mm = 1 / 25.4;

        public static Shape Draw(Application app, Device dv, double left, double bottom)
        {
            var page = app.ActivePage;
            var ins = BlockCalculations.GetConnectors(dv.INs, new List<string>());
            var outs = BlockCalculations.GetConnectors(dv.OUTs, new List<string>());
            double height = BlockCalculations.BlockHeight(ins, outs) * Mm;
            double width = Properties.Settings.Default.BlockWidth * Mm;
            double top = bottom + height;
            var shapes = new List<Shape> { page.DrawRectangle(left, bottom, left + width, top) };
            var sysname = page.DrawRectangle(left, top + 1 * Mm, left + width, top + 4 * Mm);
            sysname.Text = dv.Sysname;
            shapes.Add(sysname);
            Side(page, ins, left, -1, top, shapes);
            Side(page, outs, left + width, 1, top, shapes);
            var selection = app.ActiveWindow.Selection;
            selection.DeselectAll();
            // 2 is visSelect; DeselectAll beforehand keeps other shapes out of the group.
            foreach (var shape in shapes) selection.Select(shape, 2);
            var group = selection.Group();
            AvicadItemsViewModel.GalririoItemsMethods.SetDeviceInfo(group, dv, "Device", "Not Rack");
            group.Data2 = "|||";
            return group;
        }

        private static void Side(Page page, List<Connector> connectors, double edge, int outward, double top, List<Shape> shapes)
        {
            int row = 0;
            foreach (var connector in connectors)
            {
                if (connector.ConnectorInfo == "SPACE")
                {
                    row++;
                    continue;
                }
                // Each unit of Quantity takes its own row, while SPACE only advances the row. With
                // a SpaceHeight of 4, for example, row 2 lies 8 + 2 × 4 = 16 mm below the top;
                // int.Parse throws on a non-numeric Quantity.
                for (int j = 0; j < int.Parse(connector.Quantity); j++, row++)
                {
                    double y = top - (8 + row * Properties.Settings.Default.SpaceHeight) * Mm;
                    // The 6 mm stub points left of the edge for inputs (outward -1) and right for
                    // outputs.
                    var stub = page.DrawLine(edge + (outward < 0 ? -6 * Mm : 0), y, edge + (outward < 0 ? 0 : 6 * Mm), y);
                    page.Layers.Add(connector.Layer).Add(stub, 1);
                    // The description box lies 1 to 15 mm inside the body, centred on the stub.
                    // The info box lies 2 to 16 mm outside the body, just above the stub.
                    var description = page.DrawRectangle(edge - outward * Mm, y - 1.5 * Mm, edge - outward * 15 * Mm, y + 1.5 * Mm);
                    description.Text = connector.Description;
                    var info = page.DrawRectangle(edge + outward * 2 * Mm, y + 1 * Mm, edge + outward * 16 * Mm, y + 3 * Mm);
                    info.Text = connector.ConnectorInfo;
                    shapes.AddRange(new[] { stub, description, info });
                }
            }
        }
    }
}
