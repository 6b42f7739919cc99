/*
 * Checks that GetConnectors splits a backslash-ended list of Layer:Quantity_Info(Description
 * entries into connectors and keeps only the listed layers when the filter is not empty. Also
 * checks that BlockHeight sizes a block from its input and output lists.
 */
using System.Collections.Generic;
using System.Linq;
using CYROTRO.Additional;
using Xunit;

namespace CYROTRO.Tests
{
    public class BlockCalculationsTests
    {
        /// <summary>
        /// Three entries, each closed by a backslash; the SPACE entry has no real connector and
        /// stands for one empty row.
        /// </summary>
        private const string Ins = @"VideoD:2_SDI(In\AudioA:1_SPACE(SPACE\PWR:1_IEC(Mains\";

        [Fact]
        public void ConnectorListsAreParsedAndFilteredByLayer()
        {
            var all = BlockCalculations.GetConnectors(Ins, new List<string>());
            var video = BlockCalculations.GetConnectors(Ins, new List<string> { "VideoD" });

            Assert.Equal(new[] { "VideoD", "AudioA", "PWR" }, all.Select(x => x.Layer));
            Assert.Equal(new[] { "2", "1", "1" }, all.Select(x => x.Quantity));
            Assert.Equal(new[] { "SDI", "SPACE", "IEC" }, all.Select(x => x.ConnectorInfo));
            Assert.Equal(new[] { "In", "SPACE", "Mains" }, all.Select(x => x.Description));
            Assert.Equal(new[] { "VideoD" }, video.Select(x => x.Layer));
            // Text with no entry in that form is expected to give an empty list, not an error.
            Assert.Empty(BlockCalculations.GetConnectors("No", new List<string>()));
        }

        [Fact]
        public void AHardOptionMergedWithADoubledSeparatorKeepsItsLayer()
        {
            // The concatenation puts two backslashes before LAN; no empty entry may appear and LAN
            // must keep its layer and description.
            var merged = BlockCalculations.GetConnectors(@"VideoA:2_SDI(Camera in\AudioA:1_XLR(Mic\" + @"\" + @"LAN:1_RJ45(Option port\", new List<string>());

            Assert.Equal(new[] { "VideoA", "AudioA", "LAN" }, merged.Select(x => x.Layer));
            Assert.Equal("Option port", merged[2].Description);
        }

        [Fact]
        public void TheBlockFitsTheLongerSideWithASpaceAsARow()
        {
            var ins = BlockCalculations.GetConnectors(Ins, new List<string>());
            var outs = BlockCalculations.GetConnectors(@"LAN:2_RJ45(Net\", new List<string>());

            // Inputs give 2+1+1 = 4 rows, counting SPACE as one, and outputs only 2. The longer
            // side's four rows give 8 + 4 × 4 = 24, and with no connectors only the base of 8
            // remains.
            Assert.Equal(8 + 4 * 4, BlockCalculations.BlockHeight(ins, outs));
            Assert.Equal(8, BlockCalculations.BlockHeight(new List<Connector>(), new List<Connector>()));
        }
    }
}
