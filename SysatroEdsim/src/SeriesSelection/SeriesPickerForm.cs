/*
 * Shows a modal dialog that lists a chart's series with checkboxes, plus two text boxes for axis
 * titles. ShowSeriesPicker creates the form, LoadData fills the list from the chart, and on OK the
 * checked series and both text-box values are returned. The designer adds three placeholder items,
 * which LoadData clears before adding the real series.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Localization;
using SpreadsheetGear.Charts;

namespace SeriesSelection
{
  internal class SeriesPickerForm : Form
  {
    private IContainer components;
    private Button okButton;
    private Button cancelButton;
    public ListView seriesList;
    public TextBox titleBox;
    public TextBox nameBox;
    private Label titleLabel;
    private Label nameLabel;

    /// <summary>
    /// Returns null on cancel and also on OK with nothing checked; the out titles stay empty
    /// strings unless OK is pressed.
    /// </summary>
    public static List <ISeries> ShowSeriesPicker(IChart chart, out string xTitle, out string yTitle)
    {
      xTitle=yTitle="";
      SeriesPickerForm Dlg=new SeriesPickerForm();
      Dlg.LoadData(chart);
      if (Dlg.ShowDialog()==DialogResult.OK)
      {
        xTitle=Dlg.titleBox.Text;
        yTitle=Dlg.nameBox.Text;
        return Dlg.GetChecked();
      }
      else
        return null;
    }
    
    public SeriesPickerForm()
    {
      this.components=null;
      this.InitializeComponent();
      this.StartPosition=FormStartPosition.CenterParent;
    }

    private void LoadData(IChart chart)
    {
      // Removes the placeholder items added in InitializeComponent, so only chart series remain.
      this.seriesList.Clear();
      for (int i=0; i<chart.SeriesCollection.Count; i++)
      {
        ISeries series=chart.SeriesCollection[i];
        // A series is listed only if it has zero explosion, marker style value 0 and at least one
        // point; others are skipped.
        if (series.Explosion==0d && series.MarkerStyle==(MarkerStyle)0 && series.Points.Count>0)
        {
          ListViewItem item=this.seriesList.Items.Add(series.Name);
          // The Tag keeps the series itself, so GetChecked returns it without looking it up by
          // name.
          item.Tag=series;
          // Series whose names start with the looked-up prefix are checked in advance.
          if (series.Name.StartsWith(StringLookup.iCLF7NRJcZ(31564)))
            item.Checked=true;
        }
      }
    }

    private List <ISeries> GetChecked()
    {
      List <ISeries> list=new List <ISeries>();
      foreach (ListViewItem item in this.seriesList.Items)
      {
        if (item.Checked)
          list.Add((ISeries)item.Tag);
      }
      // An empty selection gives null rather than an empty list.
      if (list.Count>0)
        return list;
      else
        return null;
    }

    protected override void Dispose(bool disposing)
    {
      if (disposing && this.components!=null)
        this.components.Dispose();
      base.Dispose(disposing);
    }

    private void InitializeComponent()
    {
      ListViewItem item1=new ListViewItem(StringLookup.iCLF7NRJcZ(31578));
      ListViewItem item2=new ListViewItem(StringLookup.iCLF7NRJcZ(31598));
      ListViewItem item3=new ListViewItem(StringLookup.iCLF7NRJcZ(31618));
      this.seriesList=new ListView();
      this.okButton=new Button();
      this.cancelButton=new Button();
      this.titleBox=new TextBox();
      this.nameBox=new TextBox();
      this.titleLabel=new Label();
      this.nameLabel=new Label();
      this.SuspendLayout();
      this.seriesList.CheckBoxes=true;
      item1.StateImageIndex=0;
      item2.StateImageIndex=0;
      item3.StateImageIndex=0;
      this.seriesList.Items.AddRange(new ListViewItem[] { item1, item2, item3 });
      this.seriesList.Location=new Point(12, 64);
      this.seriesList.MultiSelect=false;
      this.seriesList.Name=StringLookup.iCLF7NRJcZ(31638);
      this.seriesList.Size=new Size(138, 221);
      this.seriesList.TabIndex=0;
      this.seriesList.UseCompatibleStateImageBehavior=false;
      this.seriesList.View=View.List;
      this.okButton.DialogResult=DialogResult.OK;
      this.okButton.Location=new Point(12, 291);
      this.okButton.Name=StringLookup.iCLF7NRJcZ(4370);
      this.okButton.Size=new Size(64, 23);
      this.okButton.TabIndex=1;
      this.okButton.Text=StringLookup.iCLF7NRJcZ(4384);
      this.okButton.UseVisualStyleBackColor=true;
      this.cancelButton.DialogResult=DialogResult.Cancel;
      this.cancelButton.Location=new Point(86, 291);
      this.cancelButton.Name=StringLookup.iCLF7NRJcZ(31662);
      this.cancelButton.Size=new Size(64, 23);
      this.cancelButton.TabIndex=2;
      this.cancelButton.Text=StringLookup.iCLF7NRJcZ(1006);
      this.cancelButton.UseVisualStyleBackColor=true;
      this.titleBox.Location=new Point(57, 12);
      this.titleBox.Name=StringLookup.iCLF7NRJcZ(31684);
      this.titleBox.Size=new Size(93, 20);
      this.titleBox.TabIndex=3;
      this.nameBox.Location=new Point(57, 38);
      this.nameBox.Name=StringLookup.iCLF7NRJcZ(31706);
      this.nameBox.Size=new Size(93, 20);
      this.nameBox.TabIndex=4;
      this.nameBox.Text=StringLookup.iCLF7NRJcZ(31730);
      this.titleLabel.AutoSize=true;
      this.titleLabel.Location=new Point(13, 15);
      this.titleLabel.Name=StringLookup.iCLF7NRJcZ(3054);
      this.titleLabel.Size=new Size(33, 13);
      this.titleLabel.TabIndex=5;
      this.titleLabel.Text=StringLookup.iCLF7NRJcZ(31738);
      this.nameLabel.AutoSize=true;
      this.nameLabel.Location=new Point(13, 41);
      this.nameLabel.Name=StringLookup.iCLF7NRJcZ(3118);
      this.nameLabel.Size=new Size(38, 13);
      this.nameLabel.TabIndex=6;
      this.nameLabel.Text=StringLookup.iCLF7NRJcZ(31754);
      this.AutoScaleDimensions=new SizeF(6f, 13f);
      this.AutoScaleMode=AutoScaleMode.Font;
      this.ClientSize=new Size(162, 322);
      this.ControlBox=false;
      this.Controls.Add(this.nameLabel);
      this.Controls.Add(this.titleLabel);
      this.Controls.Add(this.nameBox);
      this.Controls.Add(this.titleBox);
      this.Controls.Add(this.cancelButton);
      this.Controls.Add(this.okButton);
      this.Controls.Add(this.seriesList);
      this.FormBorderStyle=FormBorderStyle.FixedToolWindow;
      this.Name=StringLookup.iCLF7NRJcZ(31772);
      this.Text=StringLookup.iCLF7NRJcZ(31796);
      this.ResumeLayout(false);
      this.PerformLayout();
    }
  }
}
