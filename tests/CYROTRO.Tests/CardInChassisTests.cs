/*
 * Checks that DrawCardInChassis.UpdateCables rewrites the location of a card's cable ends on both
 * kinds of shape: the "|"-separated end fields of a "Cable" mark and the "||" record of a
 * connector.
 */
using Microsoft.Office.Interop.Visio;
using Xunit;

namespace CYROTRO.Tests
{
    public class CardInChassisTests
    {
        [Fact]
        public void UpdateCablesMovesTheCardsCableEndsToItsNewLocation()
        {
            var app = new Application();
            var mark = app.ActivePage.DrawRectangle(0, 0, 1, 1);
            mark.Data1 = "Cable";
            mark.Data2 = "CAM1|SDI|Out|BRC|R1, Unit 05, Front|VideoD";
            mark.Data3 = "C1|SDI|In 1|7700|CH1, Row 1, Slot 1|VideoD";
            var connector = app.ActivePage.DrawLine(0, 2, 1, 2);
            connector.NameU = "Dynamic connector";
            connector.Data1 = "V01||CAM1||SDI||Out||BRC||R1, Unit 05, Front||C1||SDI||In 1||7700||CH1, Row 1, Slot 1||Coax||12";

            // The second move starts from the location written by the first, so rewritten text
            // must be found again by later updates.
            DrawCardInChassis.UpdateCables(app, "C1", "CH1, Row 1, Slot 1", "CH1, Row 2, Slot 3", "Not Rack");
            DrawCardInChassis.UpdateCables(app, "C1", "CH1, Row 2, Slot 3", "CH1, Row 2, Slot 4", "Not Rack");

            // Data2 is the camera's OUT end, not the card's, so it keeps its text.
            Assert.Equal("CAM1|SDI|Out|BRC|R1, Unit 05, Front|VideoD", mark.Data2);
            Assert.Equal("C1|SDI|In 1|7700|CH1, Row 2, Slot 4|VideoD", mark.Data3);
            // Only the IN location field of the connector's record changes; its sysname, model and
            // the cable fields stay the same.
            Assert.Equal("V01||CAM1||SDI||Out||BRC||R1, Unit 05, Front||C1||SDI||In 1||7700||CH1, Row 2, Slot 4||Coax||12", connector.Data1);
        }
    }
}
