/*
 * Checks the line-based definition converter from start to end. Definition.convert passes the
 * sample text through Convertor.doConversion, and the tests read the header fields and attribute
 * table of the FixtureInfo it returns. A second test checks that a malformed range row stops the
 * conversion.
 */
using System;
using Xunit;

namespace SybeFen.Tests
{
    public class ConvertorTests
    {
        [Fact]
        public void ConvertsHeaderChannelsAndRanges()
        {
            FixtureInfo info = Definition.convert();

            Assert.Equal("Std16", info.Mode);
            Assert.Equal("Acme Lights", info.manufacture);
            Assert.Equal("Spot 1", info.name);
            Assert.Equal("Spot 1", info.shortName);
            // The six CH lines give four attributes because PanFine and TiltLow are folded into
            // PAN and TILT as their fine channels.
            Assert.Equal(4, info.attributes.Count);

            FixtureAttribute pan = (FixtureAttribute)info.attributes["PAN"];
            Assert.Equal(1, pan.Coarse);
            Assert.Equal(2, pan.Fine);
            Assert.Equal(128, pan.DefValue);
            FixtureAttribute tilt = (FixtureAttribute)info.attributes["TILT"];
            Assert.Equal(3, tilt.Coarse);
            Assert.Equal(4, tilt.Fine);

            FixtureAttribute dim = (FixtureAttribute)info.attributes["DIM"];
            Assert.Equal("DIMMER", dim.feature);
            Assert.Equal(0, dim.DefValue);
            Assert.Equal(255, dim.HLValue);

            // The range row "11 20 Gobo 2 "x"" keeps only "Gobo 2" as its name, and the quoted
            // tail is dropped.
            FixtureAttribute gobo = (FixtureAttribute)info.attributes["GOBO1"];
            Assert.Equal(0, gobo.DefValue);
            Assert.Equal(2, gobo.channelSets.Rows.Count);
            Assert.Equal("11", gobo.channelSets.Rows[1][0]);
            Assert.Equal("20", gobo.channelSets.Rows[1][1]);
            Assert.Equal("Gobo 2", gobo.channelSets.Rows[1][2]);
        }

        [Fact]
        public void ShortRangeRowFailsNamingTheLine()
        {
            // Leaving only two fields on the first range row must raise an Exception whose message
            // ends with that row's text.
            string file = Definition.write(Definition.Text.Replace("   0  10  Open", " 0 1"));

            Exception ex = Assert.Throws<Exception>(() => new Convertor().doConversion(file));
            Assert.EndsWith("错误行： 0 1", ex.Message);
        }
    }
}
