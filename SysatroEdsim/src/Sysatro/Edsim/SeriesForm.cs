/*
 * Modal dialog that lists a chart's plottable series as check boxes, with prefix and postfix text
 * fields. SelectSeries fills the list from the chart, shows the dialog and returns the ticked
 * series together with the two texts.
 */
using System;
using System.Collections.Generic;
using SpreadsheetGear.Charts;
namespace Sysatro.Edsim
{
    using System.Windows.Forms;
    using SpreadsheetGear;

    public class SeriesForm : Form
    {

        /// <summary>
        /// Returns null, with empty prefix and postfix, when the user cancels. On OK it returns the
        /// texts as entered, but the list is still null if nothing was ticked.
        /// </summary>
        public static List<ISeries> SelectSeries(IChart chart,out string prefix,out string postfix)
        {
            prefix = postfix = "";
            SeriesForm list = new SeriesForm();
            list.SetSeries(chart);
            if (list.ShowDialog() == DialogResult.OK)
            {
                prefix = list.txtPrefix.Text;
                postfix = list.txtPostfix.Text;
                return list.GetSeries();
            }
            else
            {
                return null;
            }
        }
        #region Designer code 

        private System.ComponentModel.IContainer components = null;

        private Button butOk;
        private Button butCancel;
        public ListView listSeries;
        public TextBox txtPrefix;
        public TextBox txtPostfix;
        private Label label1;
        private Label label2;
        public SeriesForm()
        {
            InitializeComponent();
            StartPosition = FormStartPosition.CenterParent;
        }

        private void SetSeries(IChart chart)
        {
            // Clearing removes the placeholder items added by InitializeComponent.
            listSeries.Clear();
            for (int i = 0; i < chart.SeriesCollection.Count; i++)
            {
                ISeries series = chart.SeriesCollection[i];
                // Only series with an explosion of 0, marker style 0 and at least one point are
                // offered.
                if (series.Explosion == 0 && (MarkerStyle)0 == series.MarkerStyle && series.Points.Count > 0)
                {
                    ListViewItem item = listSeries.Items.Add(series.Name);
                    item.Tag = series;
                    // Series whose names begin with "C01.C" start out ticked.
                    if (series.Name.StartsWith("C01.C"))
                        item.Checked = true;
                }
            }

        }

        private List<ISeries> GetSeries()
        {
            List<ISeries> list = new List<ISeries>();
            foreach (ListViewItem item in listSeries.Items)
            {
                if (item.Checked)
                {
                    // Tag carries the series object set in SetSeries.
                    list.Add(item.Tag as ISeries);
                }
            }
            if (list.Count > 0)
                return list;
            else
                return null;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// OK and Cancel close the dialog through their DialogResult values. The postfix box starts
        /// as "_1", and the three placeholder items are replaced by SetSeries.
        /// </summary>
        void InitializeComponent()
        {
            this.listSeries = new System.Windows.Forms.ListView();
            this.butOk = new System.Windows.Forms.Button();
            this.butCancel = new System.Windows.Forms.Button();
            this.txtPrefix = new System.Windows.Forms.TextBox();
            this.txtPostfix = new System.Windows.Forms.TextBox();
            this.label1 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // listSeries
            // 
            this.listSeries.CheckBoxes = true;
            System.Windows.Forms.ListViewItem listViewItem1 = new System.Windows.Forms.ListViewItem("Series 1");
            listViewItem1.StateImageIndex = 0;
        
            System.Windows.Forms.ListViewItem listViewItem2 = new System.Windows.Forms.ListViewItem("Series 2");
            listViewItem2.StateImageIndex = 0;
  
            System.Windows.Forms.ListViewItem listViewItem3 = new System.Windows.Forms.ListViewItem("Series 3");
            listViewItem3.StateImageIndex = 0;
            this.listSeries.Items.AddRange(new System.Windows.Forms.ListViewItem[] {
            listViewItem1, listViewItem2, listViewItem3});
            this.listSeries.Location = new System.Drawing.Point(12, 64);
            this.listSeries.MultiSelect = false;
            this.listSeries.Name = "listSeries";
            this.listSeries.Size = new System.Drawing.Size(138, 221);
            this.listSeries.TabIndex = 0;
            this.listSeries.UseCompatibleStateImageBehavior = false;
            this.listSeries.View = System.Windows.Forms.View.List;
            // 
            // butOk
            // 
            this.butOk.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.butOk.Location = new System.Drawing.Point(12, 291);
            this.butOk.Name = "butOk";
            this.butOk.Size = new System.Drawing.Size(64, 23);
            this.butOk.TabIndex = 1;
            this.butOk.Text = "Ok";
            this.butOk.UseVisualStyleBackColor = true;
            // 
            // butCancel
            // 
            this.butCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.butCancel.Location = new System.Drawing.Point(86, 291);
            this.butCancel.Name = "butCancel";
            this.butCancel.Size = new System.Drawing.Size(64, 23);
            this.butCancel.TabIndex = 2;
            this.butCancel.Text = "Cancel";
            this.butCancel.UseVisualStyleBackColor = true;
            // 
            // txtPrefix
            // 
            this.txtPrefix.Location = new System.Drawing.Point(57, 12);
            this.txtPrefix.Name = "txtPrefix";
            this.txtPrefix.Size = new System.Drawing.Size(93, 20);
            this.txtPrefix.TabIndex = 3;
            // 
            // txtPostfix
            // 
            this.txtPostfix.Location = new System.Drawing.Point(57, 38);
            this.txtPostfix.Name = "txtPostfix";
            this.txtPostfix.Size = new System.Drawing.Size(93, 20);
            this.txtPostfix.TabIndex = 4;
            this.txtPostfix.Text = "_1";
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(13, 15);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(33, 13);
            this.label1.TabIndex = 5;
            this.label1.Text = "Prefix";
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(13, 41);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(38, 13);
            this.label2.TabIndex = 6;
            this.label2.Text = "Postfix";
            // 
            // SeriesForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(162, 322);
            this.ControlBox = false;
            this.Controls.Add(this.label2);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.txtPostfix);
            this.Controls.Add(this.txtPrefix);
            this.Controls.Add(this.butCancel);
            this.Controls.Add(this.butOk);
            this.Controls.Add(this.listSeries);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
            this.Name = "SeriesForm";
            this.Text = "Series Selector";
            this.ResumeLayout(false);
            this.PerformLayout();

        }




        #endregion
    }
}
