/*
 * A row editor for one DMX channel: a label shows the channel number, a combo box picks the
 * attribute, a checkbox marks the row as fine, and a button opens a detail dialog. The combo is
 * bound to one static attribute table, built on first use from the shared dictionary, with a
 * placeholder row at the top. Reading Channel rebuilds the held FixtureAttribute from the current
 * selection and the checkbox. Assigning Channel selects the matching row. The loaded flag stops
 * selection changes made by binding or by code from replacing the held attribute.
 */
#region Using Directives

using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Data;

#endregion

namespace SybeFen
{
    public class ChannelControl : UserControl
    {
        private Label lblValue;
        private ComboBox cmbName;
        private CheckBox chkFine;
        private Button btnValue;

        /// <summary>
        /// DMX channel number this row edits. It is shown in the label and written into the
        /// attribute by the Channel getter.
        /// </summary>
        public int channelID = 0;

        /// <summary>
        /// Attribute being edited. It is shared by reference with whatever was assigned through
        /// Channel, and replaced outright when the user picks another name.
        /// </summary>
        private FixtureAttribute channel;

        private IContainer components = null;

        /// <summary>
        /// Built once by getAttributeList and shared by every instance. Each control binds to its
        /// own copy.
        /// </summary>
        private static DataTable dtList;
        /// <summary>
        /// Display text of the placeholder row, whose value is the empty string.
        /// </summary>
        private static string EMPTY = "------";

        /// <summary>
        /// False while the combo is being bound or set from code, so cmbName_SelectedIndexChanged
        /// ignores those changes.
        /// </summary>
        private bool loaded = false;

        public ChannelControl(int index)
        {
            this.InitializeComponent();
            channel = new FixtureAttribute();

            this.channelID = index;
            lblValue.Text = channelID.ToString();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.lblValue = new System.Windows.Forms.Label();
            this.cmbName = new System.Windows.Forms.ComboBox();
            this.chkFine = new System.Windows.Forms.CheckBox();
            this.btnValue = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // lblValue
            // 
            this.lblValue.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblValue.ForeColor = System.Drawing.Color.DarkRed;
            this.lblValue.Location = new System.Drawing.Point(-2, 8);
            this.lblValue.Name = "lblValue";
            this.lblValue.Size = new System.Drawing.Size(34, 16);
            this.lblValue.TabIndex = 0;
            this.lblValue.Text = "0";
            this.lblValue.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // cmbName
            // 
            this.cmbName.DropDownWidth = 180;
            this.cmbName.Font = new System.Drawing.Font("Times New Roman", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.cmbName.FormattingEnabled = true;
            this.cmbName.Location = new System.Drawing.Point(30, 7);
            this.cmbName.Name = "cmbName";
            this.cmbName.Size = new System.Drawing.Size(100, 23);
            this.cmbName.TabIndex = 1;
            this.cmbName.SelectedIndexChanged += new System.EventHandler(this.cmbName_SelectedIndexChanged);
            // 
            // chkFine
            // 
            this.chkFine.AutoSize = true;
            this.chkFine.Location = new System.Drawing.Point(136, 10);
            this.chkFine.Name = "chkFine";
            this.chkFine.Size = new System.Drawing.Size(15, 14);
            this.chkFine.TabIndex = 2;
            this.chkFine.UseVisualStyleBackColor = true;
            this.chkFine.CheckedChanged += new System.EventHandler(this.chkFine_CheckedChanged);
            // 
            // btnValue
            // 
            this.btnValue.Location = new System.Drawing.Point(157, 5);
            this.btnValue.Name = "btnValue";
            this.btnValue.Size = new System.Drawing.Size(39, 23);
            this.btnValue.TabIndex = 3;
            this.btnValue.Text = "高级";
            this.btnValue.UseVisualStyleBackColor = true;
            this.btnValue.Click += new System.EventHandler(this.btnValue_Click);
            // 
            // ChannelControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.btnValue);
            this.Controls.Add(this.chkFine);
            this.Controls.Add(this.cmbName);
            this.Controls.Add(this.lblValue);
            this.Name = "ChannelControl";
            this.Size = new System.Drawing.Size(196, 31);
            this.Load += new System.EventHandler(this.ChannelControl_Load);
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        public FixtureAttribute Channel
        {
            get
            {
                // Typed text is used when nothing is selected, or when the empty-valued row is
                // selected but the text differs from the placeholder. For example, text Gobo2 with
                // no selection gives attrName Gobo2. Selecting the placeholder itself falls
                // through to the else branch and yields an empty name.
                if (cmbName.SelectedValue == null || (cmbName.SelectedValue.Equals("") && !cmbName.Text.Equals(EMPTY)))
                    channel.attrName = cmbName.Text;
                else
                {
                    string val = cmbName.SelectedValue.ToString();
                    // Everything from the first colon on is dropped, so PAN:2 becomes PAN. A colon
                    // at position 0 is kept.
                    if (val.IndexOf(":") > 0)
                        val = val.Substring(0, val.IndexOf(":"));
                    channel.attrName = val;
                }
                if (channel.feature == null || channel.feature.Length == 0)
                {
                    channel.feature = "Control";
                }
                if (channel.preset == null || channel.preset.Length == 0)
                {
                    channel.preset = "Control";
                }

                // After clearDMX, channelID is assigned as the fine number when the box is checked
                // and as the coarse number otherwise.
                channel.clearDMX();
                channel.setDMX(channelID, chkFine.Checked);
                return channel;
            }
            set
            {
                channel = value;
                setAttributeName(value.ATTRNAME);
                // The checkbox follows whether the attribute has a fine channel. Its
                // CheckedChanged handler then enables or disables the button.
                chkFine.Checked = value.Fine > 0;

            }
        }

        private void btnValue_Click(object sender, EventArgs e)
        {
            // The dialog gets the held attribute itself, not the Channel getter's result, so the
            // name and channel number are not refreshed first.
            frmChannelSet frm = new frmChannelSet(channel);

            frm.ShowDialog();
            frm.Dispose();

        }

        private void ChannelControl_Load(object sender, EventArgs e)
        {
            DataTable dt = getAttributeList();
            cmbName.ValueMember = "attrName";
            cmbName.DisplayMember = "showName";
            // Each control gets its own copy, so combos on one form do not share a single binding
            // position and select independently. loaded is set only after binding, so the
            // selection change that binding raises is ignored.
            cmbName.DataSource = dt.Copy();

            loaded = true;
        }

        private static DataTable getAttributeList()
        {
            // Only the first call builds the table. Later calls return the cached table unchanged.
            if (dtList == null)
            {
                dtList = new DataTable();
                DataColumn column = new DataColumn("attrName");
                dtList.Columns.Add(column);

                column = new DataColumn("showName");
                dtList.Columns.Add(column);

                // Row 0 is the placeholder, and setAttributeName relies on that position.
                DataRow row = dtList.NewRow();
                row["attrName"] = "";
                row["showName"] = EMPTY;

                dtList.Rows.Add(row);

                FixtureAttributeDictionary dictionary = FixtureAttributeDictionary.getStaticDictionary();
                foreach (string name in dictionary.attributeList())
                {
                    FixtureAttribute attrb = dictionary.search(name);
                    row = dtList.NewRow();
                    row["attrName"] = attrb.ATTRNAME;
                    // Display text is originalName, four spaces, then chineseName. The bound value
                    // stays ATTRNAME.
                    row["showName"] = attrb.originalName + "    " + attrb.chineseName;
                    dtList.Rows.Add(row);
                }
            }
            return dtList;
        }

        private void cmbName_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (!loaded) return;
            //属性名发生更改，检查设定特殊默认值。
            string newName = cmbName.SelectedValue.ToString();
            // Value tables survive a name change: they are taken from the old attribute and put on
            // the new one.
            DataTable chset = channel.channelSets;
            // The held attribute becomes whatever the dictionary returns. Then POSITION features
            // get default 127 and DIMMER features get highlight 100, with both compared
            // case-insensitively.
            channel = FixtureAttributeDictionary.getStaticDictionary().search(newName);
            if (channel.feature.ToUpper().Equals("POSITION"))
                channel.DefValue = 127;
            if (channel.feature.ToUpper().Equals("DIMMER"))
                channel.HLValue = 100;
            channel.channelSets = chset;
        }

        private void setAttributeName(string attrValue)
        {
            // Cleared so that the programmatic selections below do not replace the held attribute.
            loaded = false;
            DataTable dt = getAttributeList();
            cmbName.SelectedIndex = -1;
            // The match is case-insensitive and stops at the first hit. An empty name matches the
            // placeholder row 0.
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                DataRow row = dt.Rows[i];
                if (row["attrName"].ToString().ToUpper().Equals(attrValue.ToUpper()))
                {
                    cmbName.SelectedIndex = i;
                    break;
                }
            }
            // Row 0 is the empty placeholder. When no row matches, nothing stays selected and the
            // raw text is shown instead.
            if (cmbName.SelectedIndex <= 0)
                cmbName.Text = attrValue;
            loaded = true;
        }

        private void chkFine_CheckedChanged(object sender, EventArgs e)
        {
            // The settings button is usable only while the row is not marked fine.
            btnValue.Enabled = !chkFine.Checked;
        }

    }
}
