using CYROTRO.SQLite;
using Xunit;

namespace CYROTRO.Tests
{
    public class SQLiteMethodsTests : InTempFolder
    {
        [Fact]
        public void GetDeviceInfoReadsTheModelFromTheManufacturersLibrary()
        {
            Library(Shared + "Sony.xml",
                "INSERT INTO Full_Table (Manufacturer, Model, Manuf, Mod, INs, OUTs, Power, Options, Options_Hard, Comment) " +
                "VALUES ('Sony', 'BRC-X400', 'Sony', 'BRC-X400', 'PWR:1_DC(Power\\', 'VideoD:2_SDI(Out\\', 25.5, 'Yes', 'No', 'PTZ camera')");

            var device = SQLiteMethods.GetDeviceInfo("Sony", "Full_Table", "Sony", "brc-x400");

            Assert.Equal("BRC-X400", device.Model);
            Assert.Equal("PWR:1_DC(Power\\", device.INs);
            Assert.Equal("VideoD:2_SDI(Out\\", device.OUTs);
            Assert.Equal(25.5, device.Power);
            Assert.Equal("Yes", device.SoftOptions);
            Assert.Equal("PTZ camera", device.Comment);
        }
    }
}
