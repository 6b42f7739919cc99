/*
 * Checks SQLiteMethods against a manufacturer's library file that the test builds in the shared
 * folder from the SharedLibrary.sql schema. It reads a model's row, its hard and soft options,
 * rows with NULL columns, and the size query for a model that is not in the file.
 */
using System.IO;
using System.Linq;
using CYROTRO.SQLite;
using Xunit;

namespace CYROTRO.Tests
{
    public class SQLiteMethodsTests : InTempFolder
    {
        [Fact]
        public void GetDeviceInfoReadsTheModelFromTheManufacturersLibrary()
        {
            // The library file is named after its manufacturer and ends in ".xml", though it holds
            // SQLite tables.
            Library(Shared + "Sony.xml",
                "INSERT INTO Full_Table (Manufacturer, Model, Manuf, Mod, INs, OUTs, Power, Options, Options_Hard, Comment) " +
                "VALUES ('Sony', 'BRC-X400', 'Sony', 'BRC-X400', 'PWR:1_DC(Power\\', 'VideoD:2_SDI(Out\\', 25.5, 'Yes', 'No', 'PTZ camera')");

            // The model is requested in lower case but matches the stored "BRC-X400", and it is
            // returned in its stored case.
            var device = SQLiteMethods.GetDeviceInfo("Sony", "Full_Table", "Sony", "brc-x400");

            Assert.Equal("BRC-X400", device.Model);
            Assert.Equal("PWR:1_DC(Power\\", device.INs);
            Assert.Equal("VideoD:2_SDI(Out\\", device.OUTs);
            Assert.Equal(25.5, device.Power);
            // The Options column is returned as SoftOptions.
            Assert.Equal("Yes", device.SoftOptions);
            Assert.Equal("PTZ camera", device.Comment);
        }

        [Fact]
        public void TheModelsHardAndSoftOptionsAreListed()
        {
            Library(Shared + "Sony.xml",
                "INSERT INTO Options_Hard (Manufacturer, Model, INs, OUTs, Power, OptName) VALUES ('Sony', 'BRC-X400', 'No', 'Fibre:1_LC(Fibre out\\', '5', 'HFO')",
                "INSERT INTO Options_Hard (Manufacturer, Model, OptName) VALUES ('Sony', 'BRC-H800', 'Other')",
                "INSERT INTO Options (Manufacturer, Model, Comment, OptName) VALUES ('Sony', 'BRC-X400', 'Streaming', 'NDI')");

            // Hard options also match the model without regard to case. The BRC-H800 row belongs
            // to another model and is left out.
            var hard = SQLiteMethods.GetHardOptions("Sony", "brc-x400");
            var soft = SQLiteMethods.GetSoftOptions("Sony", "BRC-X400");

            Assert.Equal(new[] { "HFO" }, hard.Select(x => x.OptName));
            // Hard option Power comes back as the text "5".
            Assert.Equal(new[] { "No", "Fibre:1_LC(Fibre out\\", "5" }, new[] { hard[0].INs, hard[0].OUTs, hard[0].Power });
            Assert.Equal(new[] { "NDI" }, soft.Select(x => x.OptName));
            Assert.Equal("Streaming", soft[0].Comment);
        }

        [Fact]
        public void ALibraryRowWithEmptyColumnsIsReadAndAModelNotInTheLibraryHasNoSize()
        {
            // Full_Table is rebuilt without column types, and the row leaves User, Comment and the
            // size columns NULL.
            Library(Shared + "Sony.xml", "DROP TABLE Full_Table",
                "CREATE TABLE Full_Table (Manufacturer, Model, Manuf, Mod, Sysname, INs, OUTs, Power, Options, Type, Options_Hard, User, Comment, Width, Height, Depth)",
                "INSERT INTO Full_Table (Manufacturer, Model, Manuf, Mod, INs, OUTs, Power, Options, Options_Hard) VALUES ('Sony', 'BRC-X400', 'Sony', 'BRC-X400', 'No', 'No', 25.5, 'No', 'No')");
            // GetSizeSQLite looks for the file by a name with a doubled backslash, another file here.
            File.Open(@"C:\Users\Public\\SharedLibrary\Sony.xml", FileMode.OpenOrCreate).Dispose();

            var device = SQLiteMethods.GetDeviceInfo("Sony", "Full_Table", "Sony", "BRC-X400");

            // NULL columns come back as empty strings.
            Assert.Equal(new[] { "BRC-X400", "", "" }, new[] { device.Model, device.User, device.Comment });
            // With no row for the model, the size query gives null.
            Assert.Null(SQLiteMethods.GetSizeSQLite("Sony", "SELECT Width || '?' || Height || '?' || Depth FROM Full_Table WHERE upper(Model) = 'BRC-H800'"));
        }
    }
}
