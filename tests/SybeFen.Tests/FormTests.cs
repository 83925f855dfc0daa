/*
 * Drives the real windows through their public load and save methods. Each test builds and shows a
 * form so its controls exist, finds controls by name, and checks either the channel rows on screen
 * or the XML that saving writes. Loading a definition file and loading a library file must give
 * identical rows, so both tests share one assertion helper.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using Xunit;

namespace SybeFen.Tests
{
    /// <summary>
    /// The windows, shown as the program shows them (under xvfb-run where there is no display).
    /// </summary>
    public class FormTests
    {
        private static frmMain shownMain()
        {
            frmMain frm = new frmMain();
            frm.Show();
            return frm;
        }

        /// <summary>
        /// Searches nested controls too and takes the first match; a missing name throws on the
        /// index instead of returning null.
        /// </summary>
        private static T find<T>(Control parent, string name) where T : Control
        {
            return (T)parent.Controls.Find(name, true)[0];
        }

        /// <summary>
        /// Every child of pnlChannels must be a ChannelControl, or Cast throws while the array is
        /// built.
        /// </summary>
        private static ChannelControl[] rows(frmMain frm)
        {
            return find<FlowLayoutPanel>(frm, "pnlChannels").Controls.Cast<ChannelControl>().ToArray();
        }

        private static void assertLoaded(frmMain frm)
        {
            Assert.Equal("Acme Lights", find<TextBox>(frm, "txtManufacture").Text);
            Assert.Equal("Spot 1", find<TextBox>(frm, "txtName").Text);
            Assert.Equal("Std16", find<TextBox>(frm, "txtMode").Text);
            ChannelControl[] channels = rows(frm);
            // There is one row per CH line in file order, and fine channels appear as extra rows
            // that carry their coarse attribute's name.
            Assert.Equal(new[] { "PAN", "PAN", "TILT", "TILT", "GOBO1", "DIM" }, channels.Select(r => r.Channel.attrName));
            Assert.Equal(new[] { false, true, false, true, false, false }, channels.Select(r => r.Channel.Fine > 0));
        }

        [Fact]
        public void DefinitionFileFillsTheRows()
        {
            using (frmMain frm = shownMain())
            {
                frm.loadDefinition(Definition.write(Definition.Text));
                assertLoaded(frm);
            }
        }

        [Fact]
        public void LibraryFileFillsTheRows()
        {
            string file = Path.GetTempFileName();
            // The library file is built from a conversion result, so the only load path under test
            // here is loadXML.
            Definition.convert().writeToXMLFile(file, false);
            using (frmMain frm = shownMain())
            {
                frm.loadXML(file);
                assertLoaded(frm);
            }
        }

        [Fact]
        public void SaveWritesTheRowsAndSkipsBlankOnes()
        {
            string file = Path.GetTempFileName();
            using (frmMain frm = shownMain())
            {
                frm.loadDefinition(Definition.write(Definition.Text));
                // Raising the count to 7 adds a row with no attribute, which the save below must
                // leave out.
                find<NumericUpDown>(frm, "numChannels").Value = 7;
                find<TextBox>(frm, "txtName").Text = "Spot 2";
                frm.saveXML(file);
            }

            XmlDocument doc = new XmlDocument();
            doc.Load(file);
            XmlNodeList channels = doc.GetElementsByTagName("ChannelType");
            // Six rows collapse into four ChannelType elements: a fine row becomes the fine
            // attribute of its coarse channel, and that attribute is empty where there is none.
            Assert.Equal(new[] { "PAN:1:2", "TILT:3:4", "GOBO1:5:", "DIM:6:" }, channels.Cast<XmlElement>()
                .Select(c => c.GetAttribute("attribute") + ":" + c.GetAttribute("coarse") + ":" + c.GetAttribute("fine")));
            Assert.Equal("Spot 2", ((XmlElement)doc.GetElementsByTagName("FixtureType")[0]).GetAttribute("name"));
            // The gobo's two range rows are saved as ChannelSet children of its channel.
            Assert.Equal(2, ((XmlElement)channels[2]).GetElementsByTagName("ChannelSet").Count);
        }

        [Fact]
        public void SaveRefusesTwoCoarseRowsWithOneName()
        {
            using (frmMain frm = shownMain())
            {
                find<NumericUpDown>(frm, "numChannels").Value = 2;
                // Both rows get the same coarse PAN entry from the shared dictionary, which is a
                // duplicate that saveXML must reject.
                foreach (ChannelControl row in rows(frm))
                    row.Channel = FixtureAttributeDictionary.getStaticDictionary().search("PAN");

                Exception ex = Assert.Throws<Exception>(() => frm.saveXML(Path.GetTempFileName()));
                Assert.Contains("PAN", ex.Message);
                Assert.Contains("2", ex.Message);
            }
        }

        [Fact]
        public void RangesEditedInTheDialogAreSaved()
        {
            FixtureAttribute gobo = (FixtureAttribute)Definition.convert().attributes["GOBO1"];
            using (frmChannelSet frm = new frmChannelSet(gobo))
            {
                frm.Show();
                DataGridView grid = find<DataGridView>(frm, "grdChannelSets");
                // Edits go through the grid the user sees, and pressing OK writes them back into
                // the gobo attribute passed in, which the XML check below reads.
                grid.Rows.RemoveAt(0);
                grid.Rows.Add("21", "30", "Gobo 3");
                find<Button>(frm, "btnOK").PerformClick();
            }

            FixtureInfo info = new FixtureInfo();
            info.addAttribute(gobo);
            XmlNodeList sets = info.toXML(false).GetElementsByTagName("ChannelSet");
            Assert.Equal(new[] { "Gobo 2", "Gobo 3" }, sets.Cast<XmlElement>().Select(s => s.GetAttribute("name")));
        }
    }
}
