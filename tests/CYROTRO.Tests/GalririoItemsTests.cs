/*
 * Checks that item data written to shapes with SetDeviceInfo and SetDeviceInfoPanel reads back
 * through GetGalririoItems, GetDeviceInfo and GetFrameInfo. A device's option lists in Data2
 * expand into extra items. Devices, racks and panels are listed apart from chassis and cards, and
 * a shape holding no item is refused.
 */
using System;
using System.Linq;
using CYROTRO.Additional;
using Microsoft.Office.Interop.Visio;
using Xunit;
using static CYROTRO.Additional.AvicadItemsViewModel;

namespace CYROTRO.Tests
{
    public class GalririoItemsTests
    {
        [Fact]
        public void ItemsStoredOnShapesComeBackWholeWithTheDevicesOptions()
        {
            var app = new Application();
            var page = app.ActivePage;
            var device = page.DrawRectangle(0, 0, 1, 1);
            GalririoItemsMethods.SetDeviceInfo(device, new Device { Sysname = "CAM1", Manufacturer = "Sony", Model = "BRC", Comment = "PTZ", Power = 12.5 }, "Device", "Not Rack");
            // "|||" splits the hard options, on the left, from the soft ones; "???" splits hard
            // options from each other. Here that gives hard Fibre and Genlock, and soft NDI.
            device.Data2 = "Fibre???Genlock|||NDI";
            var rack = page.DrawRectangle(2, 0, 3, 1);
            GalririoItemsMethods.SetDeviceInfo(rack, new Rack { Rackname = "R1", Width = "600", Height = "42", Depth = "800" }, "Rack");
            var chassis = page.DrawRectangle(4, 0, 5, 1);
            GalririoItemsMethods.SetDeviceInfo(chassis, new Device { Sysname = "CH1", Manufacturer = "Evertz", Model = "7800", Comment = "2x8|V" }, "Chassis");
            var panel = page.DrawRectangle(6, 0, 7, 1);
            GalririoItemsMethods.SetDeviceInfoPanel(panel, new GalririoItem { Sysname = "PP1", Note = "rear", Location = "R1, Unit 01, Front" }, "Patch Panel", "Rack");
            // A rectangle whose only link to the camera is its text holds no item and must not
            // show up in the list.
            page.DrawRectangle(8, 0, 9, 1).Text = "CAM1";

            var items = GalririoItemsMethods.GetGalririoItems(page);

            // The option items follow their device directly, before the rack, chassis and panel,
            // which keep drawing order.
            Assert.Equal(new[] { "Device", "Hard Option", "Hard Option", "Soft Option", "Rack", "Chassis", "Patch Panel" }, items.Select(x => x.Type));
            // Options carry no sysname of their own, but they take the device's manufacturer, as
            // the assertion two lines down checks.
            Assert.Equal(new[] { "CAM1", "", "", "", "R1", "CH1", "PP1" }, items.Select(x => x.Sysname));
            Assert.Equal(new[] { "Fibre", "Genlock", "NDI" }, items.Skip(1).Take(3).Select(x => x.Model));
            Assert.All(items.Skip(1).Take(3), x => Assert.Equal("Sony", x.Manufacturer));
            var cam = GalririoItemsMethods.GetDeviceInfo(device);
            // The Comment comes back as Description. Quantity defaults to "1", and Power reads
            // back as the string "12.5".
            Assert.Equal(new[] { "Sony", "BRC", "PTZ", "1", "12.5", "Not Rack" }, new[] { cam.Manufacturer, cam.Model, cam.Description, cam.Quantity, cam.Power, cam.Rack });
            // A rack's description is built from its width, its height given as a count of units,
            // and its depth.
            Assert.Equal("Rack, width 600, 42 units, depth 800", GalririoItemsMethods.GetDeviceInfo(rack).Description);
            Assert.Equal("2x8|V", GalririoItemsMethods.GetFrameInfo(chassis).Description);
            var pp = GalririoItemsMethods.GetDeviceInfo(panel);
            Assert.Equal(new[] { "rear", "R1, Unit 01, Front", "Rack" }, new[] { pp.Note, pp.Location, pp.Rack });
            // Rack and patch panel count as devices, while the chassis is only returned by
            // GetFrames.
            Assert.Equal(new[] { device, rack, panel }, GalririoItemsMethods.GetDevices(page));
            Assert.Equal(new[] { chassis }, GalririoItemsMethods.GetFrames(page));
        }

        [Fact]
        public void AShapeWithoutAnItemIsRefusedAndItsData2IsKept()
        {
            var app = new Application();
            var label = app.ActivePage.DrawRectangle(0, 0, 1, 1);
            label.Data1 = "Cable";
            label.Data3 = "CAM1|HDMI|Out|BRC|R1|VideoD";

            // A cable mark carries no item: GetDeviceInfo throws ArgumentException, but
            // GetFrameInfo returns null.
            Assert.Throws<ArgumentException>(() => GalririoItemsMethods.GetDeviceInfo(label));
            Assert.Null(GalririoItemsMethods.GetFrameInfo(label));

            label.Data2 = "|||NDI";
            // Writing an item must not clear option text already stored in Data2.
            GalririoItemsMethods.SetDeviceInfo(label, new GalririoItem { Sysname = "CAM1" }, "Device", "Not Rack");
            Assert.Equal("|||NDI", label.Data2);
            Assert.Contains("Device", label.Data1);
        }

        [Fact]
        public void CardsAndChassisAreListedApartFromTheDevices()
        {
            var app = new Application();
            var card = app.ActivePage.DrawRectangle(0, 0, 1, 1);
            GalririoItemsMethods.SetDeviceInfo(card, new GalririoItem { Sysname = "C1", Location = "CH1, Row 1, Slot 2" }, "CardInChassis", "Not Rack");
            var chassis = app.ActivePage.DrawRectangle(2, 0, 3, 1);
            GalririoItemsMethods.SetDeviceInfo(chassis, new Device { Sysname = "CH1", Comment = "1x4|H" }, "Chassis");

            // A "CardInChassis" item and a chassis are each found only by their own finder, and
            // neither one by GetDevices.
            Assert.Equal(new[] { card }, GalririoItemsMethods.GetCardsInChassis(app));
            Assert.Equal(new[] { chassis }, GalririoItemsMethods.GetChassis(app));
            Assert.Empty(GalririoItemsMethods.GetDevices(app.ActivePage));
        }
    }
}
