/*
 * Edits one fixture through header text boxes and one ChannelControl row per DMX channel in
 * pnlChannels, where row i sits at index i-1. Opening a definition file or an XML library builds a
 * FixtureInfo, and showFixture spreads its per-channel attributes over the rows. Saving rebuilds
 * the attributes from the rows and writes XML into the same info object, so fields the window does
 * not show keep their values. Every file action goes through runOnFile, which turns any exception
 * into a message box.
 */
#region Using Directives

using System;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;

#endregion

namespace SybeFen
{
    /// <summary>
    /// 主窗口：灯具信息、每个DMX通道一行编辑器，以及打开和保存文件。
    /// </summary>
    public class frmMain : Form
    {
        private Label lblManufacture;
        private TextBox txtManufacture;
        private Label lblName;
        private TextBox txtName;
        private Label lblMode;
        private TextBox txtMode;
        private Label lblChannels;
        private NumericUpDown numChannels;
        private Button btnOpenDefinition;
        private Button btnOpenXML;
        private Button btnSave;
        private CheckBox chkNewVersion;
        private FlowLayoutPanel pnlChannels;

        /// <summary>
        /// The fixture last opened, or null when none was opened.
        /// </summary>
        private FixtureInfo info = null;

        private IContainer components = null;

        public frmMain()
        {
            this.InitializeComponent();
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
            this.lblManufacture = new System.Windows.Forms.Label();
            this.txtManufacture = new System.Windows.Forms.TextBox();
            this.lblName = new System.Windows.Forms.Label();
            this.txtName = new System.Windows.Forms.TextBox();
            this.lblMode = new System.Windows.Forms.Label();
            this.txtMode = new System.Windows.Forms.TextBox();
            this.lblChannels = new System.Windows.Forms.Label();
            this.numChannels = new System.Windows.Forms.NumericUpDown();
            this.btnOpenDefinition = new System.Windows.Forms.Button();
            this.btnOpenXML = new System.Windows.Forms.Button();
            this.btnSave = new System.Windows.Forms.Button();
            this.chkNewVersion = new System.Windows.Forms.CheckBox();
            this.pnlChannels = new System.Windows.Forms.FlowLayoutPanel();
            ((System.ComponentModel.ISupportInitialize)(this.numChannels)).BeginInit();
            this.SuspendLayout();
            // 
            // lblManufacture
            // 
            this.lblManufacture.AutoSize = true;
            this.lblManufacture.Location = new System.Drawing.Point(12, 15);
            this.lblManufacture.Name = "lblManufacture";
            this.lblManufacture.Text = "厂家";
            // 
            // txtManufacture
            // 
            this.txtManufacture.Location = new System.Drawing.Point(60, 12);
            this.txtManufacture.Name = "txtManufacture";
            this.txtManufacture.Size = new System.Drawing.Size(150, 20);
            this.txtManufacture.TabIndex = 0;
            // 
            // lblName
            // 
            this.lblName.AutoSize = true;
            this.lblName.Location = new System.Drawing.Point(220, 15);
            this.lblName.Name = "lblName";
            this.lblName.Text = "型号";
            // 
            // txtName
            // 
            this.txtName.Location = new System.Drawing.Point(270, 12);
            this.txtName.Name = "txtName";
            this.txtName.Size = new System.Drawing.Size(150, 20);
            this.txtName.TabIndex = 1;
            // 
            // lblMode
            // 
            this.lblMode.AutoSize = true;
            this.lblMode.Location = new System.Drawing.Point(12, 43);
            this.lblMode.Name = "lblMode";
            this.lblMode.Text = "模式";
            // 
            // txtMode
            // 
            this.txtMode.Location = new System.Drawing.Point(60, 40);
            this.txtMode.Name = "txtMode";
            this.txtMode.Size = new System.Drawing.Size(150, 20);
            this.txtMode.TabIndex = 2;
            // 
            // lblChannels
            // 
            this.lblChannels.AutoSize = true;
            this.lblChannels.Location = new System.Drawing.Point(220, 43);
            this.lblChannels.Name = "lblChannels";
            this.lblChannels.Text = "通道数";
            // 
            // numChannels
            // 
            this.numChannels.Location = new System.Drawing.Point(270, 40);
            this.numChannels.Maximum = new decimal(new int[] { 512, 0, 0, 0 });
            this.numChannels.Name = "numChannels";
            this.numChannels.Size = new System.Drawing.Size(60, 20);
            this.numChannels.TabIndex = 3;
            this.numChannels.ValueChanged += new System.EventHandler(this.numChannels_ValueChanged);
            // 
            // btnOpenDefinition
            // 
            this.btnOpenDefinition.Location = new System.Drawing.Point(12, 70);
            this.btnOpenDefinition.Name = "btnOpenDefinition";
            this.btnOpenDefinition.Size = new System.Drawing.Size(100, 23);
            this.btnOpenDefinition.TabIndex = 4;
            this.btnOpenDefinition.Text = "打开定义文件";
            this.btnOpenDefinition.UseVisualStyleBackColor = true;
            this.btnOpenDefinition.Click += new System.EventHandler(this.btnOpenDefinition_Click);
            // 
            // btnOpenXML
            // 
            this.btnOpenXML.Location = new System.Drawing.Point(118, 70);
            this.btnOpenXML.Name = "btnOpenXML";
            this.btnOpenXML.Size = new System.Drawing.Size(100, 23);
            this.btnOpenXML.TabIndex = 5;
            this.btnOpenXML.Text = "打开XML文件";
            this.btnOpenXML.UseVisualStyleBackColor = true;
            this.btnOpenXML.Click += new System.EventHandler(this.btnOpenXML_Click);
            // 
            // btnSave
            // 
            this.btnSave.Location = new System.Drawing.Point(224, 70);
            this.btnSave.Name = "btnSave";
            this.btnSave.Size = new System.Drawing.Size(75, 23);
            this.btnSave.TabIndex = 6;
            this.btnSave.Text = "保存";
            this.btnSave.UseVisualStyleBackColor = true;
            this.btnSave.Click += new System.EventHandler(this.btnSave_Click);
            // 
            // chkNewVersion
            // 
            this.chkNewVersion.AutoSize = true;
            this.chkNewVersion.Location = new System.Drawing.Point(310, 74);
            this.chkNewVersion.Name = "chkNewVersion";
            this.chkNewVersion.TabIndex = 7;
            this.chkNewVersion.Text = "新版格式";
            this.chkNewVersion.UseVisualStyleBackColor = true;
            // 
            // pnlChannels
            // 
            this.pnlChannels.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.pnlChannels.AutoScroll = true;
            this.pnlChannels.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.pnlChannels.FlowDirection = System.Windows.Forms.FlowDirection.TopDown;
            this.pnlChannels.Location = new System.Drawing.Point(12, 103);
            this.pnlChannels.Name = "pnlChannels";
            this.pnlChannels.Size = new System.Drawing.Size(408, 440);
            this.pnlChannels.TabIndex = 8;
            this.pnlChannels.WrapContents = false;
            // 
            // frmMain
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(432, 555);
            this.Controls.Add(this.pnlChannels);
            this.Controls.Add(this.chkNewVersion);
            this.Controls.Add(this.btnSave);
            this.Controls.Add(this.btnOpenXML);
            this.Controls.Add(this.btnOpenDefinition);
            this.Controls.Add(this.numChannels);
            this.Controls.Add(this.lblChannels);
            this.Controls.Add(this.txtMode);
            this.Controls.Add(this.lblMode);
            this.Controls.Add(this.txtName);
            this.Controls.Add(this.lblName);
            this.Controls.Add(this.txtManufacture);
            this.Controls.Add(this.lblManufacture);
            this.Name = "frmMain";
            this.Text = "灯具库编辑";
            ((System.ComponentModel.ISupportInitialize)(this.numChannels)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        /// <summary>
        /// 读取灯具定义文件。
        /// </summary>
        public void loadDefinition(string srcFile)
        {
            showFixture(new Convertor().doConversion(srcFile));
        }

        /// <summary>
        /// 读取控台XML灯库文件。
        /// </summary>
        public void loadXML(string xmlFileName)
        {
            FixtureInfo fixture = new FixtureInfo();
            fixture.readFromXMLFile(xmlFileName);
            showFixture(fixture);
        }

        private void showFixture(FixtureInfo fixture)
        {
            info = fixture;
            txtManufacture.Text = info.manufacture;
            txtName.Text = info.name;
            txtMode.Text = info.Mode;

            // extendAttributes gives one entry per DMX channel with only Coarse or Fine set, as
            // the tests check, so a 16-bit attribute yields two entries.
            ArrayList list = info.extendAttributes();
            int count = 0;
            // count becomes the highest channel used; for example, PAN on 1 and 2 with DIM on 4
            // gives four rows, leaving row 3 blank.
            foreach (FixtureAttribute attr in list)
                count = Math.Max(count, Math.Max(attr.Coarse, attr.Fine));
            // Rows start blank; they are on the window, and so loaded, before Channel is set.
            showRows(0);
            // Setting Value raises ValueChanged, which calls showRows. The explicit call after it
            // still restores the rows when Value is unchanged and raises no event.
            numChannels.Value = count;
            showRows(count);
            foreach (FixtureAttribute attr in list)
            {
                // A fine-only entry goes to the row of its fine channel.
                int channelID = attr.Coarse > 0 ? attr.Coarse : attr.Fine;
                ((ChannelControl)pnlChannels.Controls[channelID - 1]).Channel = attr;
            }
        }

        /// <summary>
        /// 写出控台XML灯库文件，属性来自每一行。
        /// </summary>
        public void saveXML(string xmlFileName)
        {
            // With nothing opened, a new fixture with beam type Spot is used.
            if (info == null)
            {
                info = new FixtureInfo();
                info.beamType = "Spot";
            }
            info.manufacture = txtManufacture.Text;
            info.shortManu = info.manufacture;
            info.name = txtName.Text;
            info.shortName = info.name;
            info.Mode = txtMode.Text;

            // Attributes are rebuilt from the rows on every save, so one removed from the rows
            // does not remain.
            info.removeAllAttributes();
            foreach (ChannelControl row in pnlChannels.Controls)
            {
                FixtureAttribute attr = row.Channel;
                // Rows left at the "------" placeholder have no name.
                if (attr.attrName.Length == 0) continue;
                // Going by the tests, a repeated name that fills the other half of the pair passes
                // and addAttribute merges it. A repeated name on a channel it already holds throws
                // here, stopping the save before any file is written.
                if (info.checkExist(attr))
                    throw new Exception("属性重复：" + attr.attrName + "，通道：" + row.channelID);
                info.addAttribute(attr);
            }
            info.writeToXMLFile(xmlFileName, chkNewVersion.Checked);
        }

        /// <summary>
        /// Adds or removes rows at the end until there are count rows.
        /// </summary>
        private void showRows(int count)
        {
            // Rows are removed only from the end, which keeps row i at index i-1 as showFixture
            // needs.
            while (pnlChannels.Controls.Count > count)
            {
                Control row = pnlChannels.Controls[pnlChannels.Controls.Count - 1];
                pnlChannels.Controls.Remove(row);
                // A removed row no longer belongs to the panel, so it is disposed here.
                row.Dispose();
            }
            // Numbering continues from the current count; growing from 3 to 5 rows adds rows 4 and
            // 5.
            for (int i = pnlChannels.Controls.Count + 1; i <= count; i++)
                pnlChannels.Controls.Add(new ChannelControl(i));
        }

        private void numChannels_ValueChanged(object sender, EventArgs e)
        {
            showRows((int)numChannels.Value);
        }

        private void btnOpenDefinition_Click(object sender, EventArgs e)
        {
            runOnFile(new OpenFileDialog(), "所有文件|*.*", loadDefinition);
        }

        private void btnOpenXML_Click(object sender, EventArgs e)
        {
            runOnFile(new OpenFileDialog(), "XML文件|*.xml", loadXML);
        }

        private void btnSave_Click(object sender, EventArgs e)
        {
            runOnFile(new SaveFileDialog(), "XML文件|*.xml", saveXML);
        }

        /// <summary>
        /// Runs the job on the file picked in the dialog and shows its error in a message box.
        /// </summary>
        private void runOnFile(FileDialog dlg, string filter, Action<string> job)
        {
            // The using block disposes the dialog whether or not a file was picked.
            using (dlg)
            {
                dlg.Filter = filter;
                // Cancelling the dialog leaves everything unchanged.
                if (dlg.ShowDialog() != DialogResult.OK) return;
                try
                {
                    job(dlg.FileName);
                }
                catch (Exception ex)
                {
                    // Errors from loading or saving, such as a repeated attribute, are shown as a
                    // message here and do not end the program.
                    MessageBox.Show(ex.Message);
                }
            }
        }
    }
}
