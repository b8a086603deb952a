namespace DatMan
{
  partial class Main
  {
    /// <summary>
    /// Required designer variable.
    /// </summary>
    private System.ComponentModel.IContainer components = null;

    /// <summary>
    /// Clean up any resources being used.
    /// </summary>
    /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
    protected override void Dispose(bool disposing)
    {
      if (disposing && (components != null))
      {
        components.Dispose();
      }

      base.Dispose(disposing);
    }

    #region Windows Form Designer generated code

    /// <summary>
    /// Required method for Designer support - do not modify
    /// the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent()
    {
      this.components = new System.ComponentModel.Container();
      System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Main));
      this.uiDataSource = new System.Windows.Forms.TextBox();
      this.label1 = new System.Windows.Forms.Label();
      this.label2 = new System.Windows.Forms.Label();
      this.uiDrugFilter = new System.Windows.Forms.TextBox();
      this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
      this.label3 = new System.Windows.Forms.Label();
      this.label4 = new System.Windows.Forms.Label();
      this.label5 = new System.Windows.Forms.Label();
      this.uiStatus = new System.Windows.Forms.TextBox();
      this.uiFilterModels = new System.Windows.Forms.Button();
      this.uiExtract = new System.Windows.Forms.Button();
      this.uiProgress = new System.Windows.Forms.ProgressBar();
      this.uiFile = new System.Windows.Forms.Button();
      this.uiFilterCases = new System.Windows.Forms.Button();
      this.uiAnonymize = new System.Windows.Forms.CheckBox();
      this.SuspendLayout();
      // uiDataSource
      this.uiDataSource.Location = new System.Drawing.Point(139, 25);
      this.uiDataSource.Name = "uiDataSource";
      this.uiDataSource.ReadOnly = true;
      this.uiDataSource.Size = new System.Drawing.Size(518, 23);
      this.uiDataSource.TabIndex = 0;
      this.toolTip1.SetToolTip(this.uiDataSource, "SQLite DB3 file or ODBC connection string");
      this.uiDataSource.TextChanged += new System.EventHandler(this.uiDataSource_TextChanged);
      // label1
      this.label1.AutoSize = true;
      this.label1.Location = new System.Drawing.Point(33, 28);
      this.label1.Name = "label1";
      this.label1.Size = new System.Drawing.Size(70, 15);
      this.label1.TabIndex = 1;
      this.label1.Text = "Data Source";
      this.toolTip1.SetToolTip(this.label1, "QLite DB3 file or ODBC connection string");
      // label2
      this.label2.AutoSize = true;
      this.label2.Location = new System.Drawing.Point(33, 71);
      this.label2.Name = "label2";
      this.label2.Size = new System.Drawing.Size(62, 15);
      this.label2.TabIndex = 2;
      this.label2.Text = "Drug Filter";
      this.toolTip1.SetToolTip(this.label2, "Partial Drugname (genta%, %enta%, %e_ta%)");
      // uiDrugFilter
      this.uiDrugFilter.Location = new System.Drawing.Point(139, 68);
      this.uiDrugFilter.Name = "uiDrugFilter";
      this.uiDrugFilter.Size = new System.Drawing.Size(230, 23);
      this.uiDrugFilter.TabIndex = 3;
      this.toolTip1.SetToolTip(this.uiDrugFilter, "Partial Drugname (genta%, %enta%, %e_ta%)");
      // label3
      this.label3.AutoSize = true;
      this.label3.Location = new System.Drawing.Point(33, 120);
      this.label3.Name = "label3";
      this.label3.Size = new System.Drawing.Size(39, 15);
      this.label3.TabIndex = 5;
      this.label3.Text = "Step 1";
      this.toolTip1.SetToolTip(this.label3, "Partial Drugname (genta*)");
      // label4
      this.label4.AutoSize = true;
      this.label4.Location = new System.Drawing.Point(33, 160);
      this.label4.Name = "label4";
      this.label4.Size = new System.Drawing.Size(39, 15);
      this.label4.TabIndex = 8;
      this.label4.Text = "Step 2";
      this.toolTip1.SetToolTip(this.label4, "Partial Drugname (genta*)");
      // label5
      this.label5.AutoSize = true;
      this.label5.Location = new System.Drawing.Point(33, 200);
      this.label5.Name = "label5";
      this.label5.Size = new System.Drawing.Size(39, 15);
      this.label5.TabIndex = 12;
      this.label5.Text = "Status";
      this.toolTip1.SetToolTip(this.label5, "Partial Drugname (genta*)");
      // uiStatus
      this.uiStatus.Location = new System.Drawing.Point(139, 200);
      this.uiStatus.Name = "uiStatus";
      this.uiStatus.Size = new System.Drawing.Size(549, 23);
      this.uiStatus.TabIndex = 13;
      this.toolTip1.SetToolTip(this.uiStatus, "Partial Drugname (genta*)");
      // uiFilterModels
      this.uiFilterModels.Location = new System.Drawing.Point(263, 112);
      this.uiFilterModels.Name = "uiFilterModels";
      this.uiFilterModels.Size = new System.Drawing.Size(106, 25);
      this.uiFilterModels.TabIndex = 4;
      this.uiFilterModels.Text = "Filter Models";
      this.uiFilterModels.UseVisualStyleBackColor = true;
      this.uiFilterModels.Click += new System.EventHandler(this.uiFilterModels_Click);
      // uiExtract
      this.uiExtract.Location = new System.Drawing.Point(139, 156);
      this.uiExtract.Name = "uiExtract";
      this.uiExtract.Size = new System.Drawing.Size(230, 25);
      this.uiExtract.TabIndex = 6;
      this.uiExtract.Text = "Extract";
      this.uiExtract.UseVisualStyleBackColor = true;
      this.uiExtract.Click += new System.EventHandler(this.uiExtract_Click);
      // uiProgress
      this.uiProgress.Location = new System.Drawing.Point(139, 244);
      this.uiProgress.Name = "uiProgress";
      this.uiProgress.Size = new System.Drawing.Size(549, 23);
      this.uiProgress.Step = 1;
      this.uiProgress.Style = System.Windows.Forms.ProgressBarStyle.Continuous;
      this.uiProgress.TabIndex = 10;
      // uiFile
      this.uiFile.Location = new System.Drawing.Point(663, 25);
      this.uiFile.Name = "uiFile";
      this.uiFile.Size = new System.Drawing.Size(25, 25);
      this.uiFile.TabIndex = 11;
      this.uiFile.Text = "..";
      this.uiFile.UseVisualStyleBackColor = true;
      this.uiFile.Click += new System.EventHandler(this.uiFile_Click);
      // uiFilterCases
      this.uiFilterCases.Location = new System.Drawing.Point(139, 112);
      this.uiFilterCases.Name = "uiFilterCases";
      this.uiFilterCases.Size = new System.Drawing.Size(106, 25);
      this.uiFilterCases.TabIndex = 16;
      this.uiFilterCases.Text = "Filter Cases";
      this.uiFilterCases.UseVisualStyleBackColor = true;
      this.uiFilterCases.Click += new System.EventHandler(this.uiFilterCases_Click);
      // uiAnonymize
      this.uiAnonymize.AutoSize = true;
      this.uiAnonymize.CheckAlign = System.Drawing.ContentAlignment.BottomLeft;
      this.uiAnonymize.Location = new System.Drawing.Point(571, 71);
      this.uiAnonymize.Name = "uiAnonymize";
      this.uiAnonymize.Size = new System.Drawing.Size(86, 19);
      this.uiAnonymize.TabIndex = 17;
      this.uiAnonymize.Text = "Anonymize";
      this.uiAnonymize.UseVisualStyleBackColor = true;
      // Main
      this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 15F);
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.ClientSize = new System.Drawing.Size(721, 294);
      this.Controls.Add(this.uiAnonymize);
      this.Controls.Add(this.uiFilterCases);
      this.Controls.Add(this.uiStatus);
      this.Controls.Add(this.label5);
      this.Controls.Add(this.uiFile);
      this.Controls.Add(this.uiProgress);
      this.Controls.Add(this.label4);
      this.Controls.Add(this.uiExtract);
      this.Controls.Add(this.label3);
      this.Controls.Add(this.uiFilterModels);
      this.Controls.Add(this.uiDrugFilter);
      this.Controls.Add(this.label2);
      this.Controls.Add(this.label1);
      this.Controls.Add(this.uiDataSource);
      this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
      this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
      this.MaximizeBox = false;
      this.Name = "Main";
      this.Text = "MwPharm++ Data Manager";
      this.Load += new System.EventHandler(this.Main_Load);
      this.ResumeLayout(false);
      this.PerformLayout();

    }



    #endregion

    private System.Windows.Forms.TextBox uiDataSource;
    private System.Windows.Forms.ToolTip toolTip1;
    private System.Windows.Forms.Label label1;
    private System.Windows.Forms.Label label2;
    private System.Windows.Forms.TextBox uiDrugFilter;
    private System.Windows.Forms.Button uiFilterModels;
    private System.Windows.Forms.Label label3;
    private System.Windows.Forms.Button uiExtract;
    private System.Windows.Forms.Label label4;
    private System.Windows.Forms.ProgressBar uiProgress;
    private System.Windows.Forms.Button uiFile;
    private System.Windows.Forms.Label label5;
    private System.Windows.Forms.TextBox uiStatus;
    private System.Windows.Forms.Button uiFilterCases;
    private System.Windows.Forms.CheckBox uiAnonymize;
  }
}
