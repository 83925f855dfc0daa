/*
 * Edits the named value ranges of one attribute in a grid that holds its own copy of the rows
 * instead of binding to the table. The constructor copies the columns and rows of
 * channel.channelSets into the grid. When the form closes, the table is cleared and refilled from
 * the grid, so edits reach the attribute however the form is closed.
 */
#region Using Directives

using System;
using System.Collections;
using System.ComponentModel;
using System.Data;
using System.Windows.Forms;

#endregion

namespace SybeFen
{
    /// <summary>
    /// 通道值表：编辑一个通道的命名DMX取值范围。
    /// </summary>
    public class frmChannelSet : Form
    {
        private DataGridView grdChannelSets;
        private Button btnOK;

        /// <summary>
        /// The attribute being edited; its channelSets table is changed in place and is not
        /// replaced.
        /// </summary>
        private FixtureAttribute channel;

        private IContainer components = null;

        public frmChannelSet(FixtureAttribute channel)
        {
            this.InitializeComponent();
            this.channel = channel;
            // A channel with no table gets an empty one, so rows added here stay with it.
            if (channel.channelSets == null)
                channel.channelSets = FixtureInfo.buildChannelSets(new ArrayList());
            // The grid holds its own rows: Mono's DataGridView fails on a new row bound to a table.
            foreach (DataColumn column in channel.channelSets.Columns)
                grdChannelSets.Columns.Add(column.ColumnName, column.Caption);
            // ItemArray gives the values in column order, matching the grid columns just added.
            foreach (DataRow row in channel.channelSets.Rows)
                grdChannelSets.Rows.Add(row.ItemArray);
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
            this.grdChannelSets = new System.Windows.Forms.DataGridView();
            this.btnOK = new System.Windows.Forms.Button();
            ((System.ComponentModel.ISupportInitialize)(this.grdChannelSets)).BeginInit();
            this.SuspendLayout();
            // 
            // grdChannelSets
            // 
            this.grdChannelSets.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.grdChannelSets.AutoSizeColumnsMode = System.Windows.Forms.DataGridViewAutoSizeColumnsMode.Fill;
            this.grdChannelSets.Location = new System.Drawing.Point(12, 12);
            this.grdChannelSets.Name = "grdChannelSets";
            this.grdChannelSets.Size = new System.Drawing.Size(400, 300);
            this.grdChannelSets.TabIndex = 0;
            // 
            // btnOK
            // 
            this.btnOK.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnOK.Location = new System.Drawing.Point(337, 320);
            this.btnOK.Name = "btnOK";
            this.btnOK.Size = new System.Drawing.Size(75, 23);
            this.btnOK.TabIndex = 1;
            this.btnOK.Text = "确定";
            this.btnOK.UseVisualStyleBackColor = true;
            this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
            // 
            // frmChannelSet
            // 
            this.AcceptButton = this.btnOK;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(424, 355);
            this.Controls.Add(this.btnOK);
            this.Controls.Add(this.grdChannelSets);
            this.Name = "frmChannelSet";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "通道值表";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.frmChannelSet_FormClosing);
            ((System.ComponentModel.ISupportInitialize)(this.grdChannelSets)).EndInit();
            this.ResumeLayout(false);

        }

        private void btnOK_Click(object sender, EventArgs e)
        {
            // Closing raises FormClosing, which writes the grid back to the table.
            this.Close();
        }

        private void frmChannelSet_FormClosing(object sender, FormClosingEventArgs e)
        {
            // The table takes the grid's rows back, accepted, since toXML reads every row.
            grdChannelSets.EndEdit();
            channel.channelSets.Rows.Clear();
            foreach (DataGridViewRow row in grdChannelSets.Rows)
            {
                // Skips the blank entry row the grid keeps for adding new lines.
                if (row.IsNewRow) continue;
                // Reads only the first three cells, so the table is taken to have three columns in
                // this order.
                channel.channelSets.Rows.Add(row.Cells[0].Value, row.Cells[1].Value, row.Cells[2].Value);
            }
            channel.channelSets.AcceptChanges();
        }
    }
}
