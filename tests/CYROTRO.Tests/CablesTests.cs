/*
 * Checks how cable records are read: a record is thirteen fields split on "||", in the order cable
 * number, then sysname, connector, description, model and location for the OUT end and again for
 * the IN end, then cable type and length. The second test builds a page by hand to show which
 * shapes count as cables and that GetGalririoCables reads them in GetShapes order.
 */
using System;
using System.Linq;
using CYROTRO.Additional;
using Microsoft.Office.Interop.Visio;
using Xunit;
using static CYROTRO.Additional.GalririoCablesViewModel;

namespace CYROTRO.Tests
{
    public class CablesTests
    {
        /// <summary>
        /// Each location holds commas and spaces, yet each one is expected back as a single field,
        /// so only the double bar splits fields.
        /// </summary>
        private const string Record = "V01||CAM1||SDI||Out||BRC||R1, Unit 05, Front||SW1||SDI||In 1||X40||R1, Unit 10, Front||Coax||12";

        [Fact]
        public void ACableRecordIsReadFieldByField()
        {
            var cable = new GalririoCable(Record);

            Assert.Equal(new[] { "V01", "CAM1", "SDI", "Out", "BRC", "R1, Unit 05, Front", "SW1", "SDI", "In 1", "X40", "R1, Unit 10, Front", "Coax", "12" },
                new[] { cable.CableNumber, cable.SysnameOut, cable.ConnectorOut, cable.DescriptionOut, cable.ModelOut, cable.LocationOut,
                    cable.SysnameIn, cable.ConnectorIn, cable.DescriptionIn, cable.ModelIn, cable.LocationIn, cable.CableType, cable.CableLength });
            // A record with only three fields, and an empty one, must throw FormatException rather
            // than give a partly filled cable.
            Assert.Throws<FormatException>(() => new GalririoCable("V01||CAM1||SDI"));
            Assert.Throws<FormatException>(() => new GalririoCable(""));
        }

        [Fact]
        public void ThePagesCablesAreItsConnectorsAndLabelGroupsHoldingARecord()
        {
            var app = new Application();
            var page = app.ActivePage;
            var connector = page.DrawLine(0, 0, 1, 0);
            connector.NameU = "Dynamic connector";
            connector.Data1 = Record;
            // This line is renamed "Dynamic connector.2" and given no record. Neither it nor the
            // plain line drawn below with a record is expected among the cables.
            var deleted = page.DrawLine(0, 1, 1, 1);
            deleted.NameU = "Dynamic connector.2";
            var label = page.DrawRectangle(2, 0, 3, 1);
            // Data2 "FeatherArrowInfo" marks this rectangle as a cable label whose record sits in
            // Data1.
            label.Data2 = "FeatherArrowInfo";
            label.Data1 = Record.Replace("V01", "V02");
            page.DrawLine(0, 2, 1, 2).Data1 = Record.Replace("V01", "V03");

            Assert.Equal(new[] { connector, label }, GalririoCablesMethods.GetShapes(page));
            // Cable numbers come out in the same order as the shapes returned by GetShapes.
            Assert.Equal(new[] { "V01", "V02" }, GalririoCablesMethods.GetGalririoCables(page).Select(x => x.CableNumber));
        }
    }
}
