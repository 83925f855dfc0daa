/*
 * Tests writing and reading fixture libraries, merging repeated attributes, splitting attributes
 * per channel and dictionary lookups. Definition.convert supplies a sample fixture that is written
 * to a temporary file, checked element by element and read back. The attribute helper builds a
 * POSITION attribute from given coarse and fine numbers, where 0 means none.
 */
using System.Collections;
using System.Linq;
using System.IO;
using System.Xml;
using Xunit;

namespace SybeFen.Tests
{
    public class FixtureInfoTests
    {
        private static FixtureAttribute attribute(string name, int coarse, int fine)
        {
            FixtureAttribute attr = new FixtureAttribute(name, "POSITION", "POSITION");
            attr.setDMX(coarse, false);
            attr.setDMX(fine, true);
            return attr;
        }

        [Fact]
        public void WritesLibraryAndReadsItBack()
        {
            FixtureInfo info = Definition.convert();
            // GetTempFileName creates an empty file, which writeToXMLFile then fills.
            string file = Path.GetTempFileName();
            info.writeToXMLFile(file, false);

            XmlDocument doc = new XmlDocument();
            doc.Load(file);
            // The format flag picks the root element: false writes MA and true builds ldsS.
            Assert.Equal("MA", doc.DocumentElement.Name);
            Assert.Equal("ldsS", info.toXML(true).DocumentElement.Name);
            XmlNodeList channels = doc.GetElementsByTagName("ChannelType");
            Assert.Equal(new[] { "PAN", "TILT", "GOBO1", "DIM" }, new[] { channels[0], channels[1], channels[2], channels[3] }
                .Select(c => c.Attributes["attribute"].Value));
            XmlElement pan = (XmlElement)channels[0];
            Assert.Equal("1", pan.GetAttribute("index"));
            Assert.Equal("2", pan.GetAttribute("fine"));
            // 32896 is 128 × 257, matching the DefValue of 128 read back below for this 16-bit
            // channel.
            Assert.Equal("32896", pan.GetAttribute("default"));
            // Optional attributes appear only where they apply: PAN has no highlight, and DIM has
            // neither fine nor default.
            Assert.False(pan.HasAttribute("highlight_value"));
            XmlElement dim = (XmlElement)channels[3];
            Assert.Equal("4", dim.GetAttribute("index"));
            // Written with two decimals and read back below as 255.
            Assert.Equal("255.00", dim.GetAttribute("highlight_value"));
            Assert.False(dim.HasAttribute("fine"));
            Assert.False(dim.HasAttribute("default"));
            XmlNodeList sets = ((XmlElement)channels[2]).GetElementsByTagName("ChannelSet");
            Assert.Equal(2, sets.Count);
            Assert.Equal("Gobo 2", sets[1].Attributes["name"].Value);
            Assert.Equal("11", sets[1].Attributes["from_dmx"].Value);

            FixtureInfo back = new FixtureInfo();
            back.readFromXMLFile(file);
            Assert.Equal("Std16", back.Mode);
            Assert.Equal("Acme Lights", back.manufacture);
            Assert.Equal("Spot 1", back.name);
            FixtureAttribute panBack = (FixtureAttribute)back.attributes["PAN"];
            Assert.Equal(1, panBack.Coarse);
            Assert.Equal(2, panBack.Fine);
            Assert.Equal(128, panBack.DefValue);
            Assert.Equal(255, ((FixtureAttribute)back.attributes["DIM"]).HLValue);
            // Column 2 of a value-table row holds the set name.
            Assert.Equal("Gobo 2", ((FixtureAttribute)back.attributes["GOBO1"]).channelSets.Rows[1][2]);
        }

        [Fact]
        public void AddAttributeMergesTheDmxNumbersOfARepeatedName()
        {
            FixtureInfo info = new FixtureInfo();
            FixtureAttribute pan = attribute("PAN", 1, 0);
            info.addAttribute(pan);

            // Same name, ignoring case, but a channel PAN does not hold yet, so no clash is found
            // and the next add merges it.
            Assert.False(info.checkExist(attribute("Pan", 0, 2)));
            info.addAttribute(attribute("Pan", 0, 2));
            // The merge keeps the first object and gives it the added fine channel 2.
            Assert.Same(pan, info.attributes["PAN"]);
            Assert.Equal(1, pan.Coarse);
            Assert.Equal(2, pan.Fine);

            // Now fine 2 belongs to PAN, so a new attribute with that name and that channel
            // clashes, while a new name does not.
            Assert.True(info.checkExist(attribute("pan", 5, 2)));
            Assert.False(info.checkExist(attribute("TILT", 5, 0)));
        }

        [Fact]
        public void LoneFineChannelJoinsItsCoarseAttribute()
        {
            FixtureInfo info = new FixtureInfo();
            // A fine-only attribute under another name. toXML joins it into PanX on channel 1,
            // writing one ChannelType with fine 2, and attributes then holds a single entry.
            info.addAttribute(attribute("Pan", 0, 2));
            info.addAttribute(attribute("PanX", 1, 0));

            XmlNodeList channels = info.toXML(false).GetElementsByTagName("ChannelType");

            Assert.Single(channels);
            Assert.Equal("PanX", channels[0].Attributes["attribute"].Value);
            Assert.Equal("2", channels[0].Attributes["fine"].Value);
            Assert.Equal(1, info.attributes.Count);
        }

        [Fact]
        public void ExtendAttributesGivesOneEntryPerDmxChannel()
        {
            FixtureInfo info = Definition.convert();

            ArrayList list = info.extendAttributes();

            // The sample's four attributes give six entries, so two of them are split into coarse
            // and fine entries.
            Assert.Equal(6, list.Count);
            foreach (FixtureAttribute attr in list)
            {
                Assert.True(attr.Coarse == 0 ^ attr.Fine == 0);
                // Only the coarse entry of GOBO1 keeps a value table; fine entries and other
                // attributes carry none.
                Assert.Equal(attr.ATTRNAME == "GOBO1" && attr.Coarse > 0, attr.channelSets != null);
            }
            FixtureAttribute pan = (FixtureAttribute)info.attributes["PAN"];
            // Splitting leaves the stored PAN with its fine channel.
            Assert.Equal(2, pan.Fine);
        }

        [Fact]
        public void DictionarySearchHandsOutCopies()
        {
            FixtureAttributeDictionary dictionary = FixtureAttributeDictionary.getStaticDictionary();

            // Lookup ignores case and returns the dictionary's uppercase name.
            FixtureAttribute pan = dictionary.search("pan");
            Assert.Equal("PAN", pan.attrName);
            Assert.Equal("POSITION", pan.feature);
            pan.feature = "CHANGED";
            // search hands out a copy, so changing it leaves the dictionary unchanged.
            Assert.Equal("POSITION", dictionary.search("PAN").feature);

            // An unknown name gives a new attribute with the name as given and feature CONTROL.
            FixtureAttribute unknown = dictionary.search("Smoke");
            Assert.Equal("Smoke", unknown.attrName);
            Assert.Equal("CONTROL", unknown.feature);
        }
    }
}
