/*
 * Builds and fills an About dialog. InitializeComponent creates and lays out the controls, with
 * their captions taken from AssemblyLoader.ReadBootstrapText offsets. UpdateInfo then overwrites
 * the value labels with assembly attributes and Protection state. The label fields are the shared
 * state: UpdateInfo writes them, copyButton_Click reads the hardware id back from one of them, and
 * installButton_Click calls UpdateInfo again after installing a chosen licence file so the open
 * dialog shows the new licence.
 */
using System;
using System.ComponentModel;
using System.Reflection;
using System.Windows.Forms;
using System.Drawing;
using System.IO;

using Sysatro.Dialogs;
using Sysatro.Edsim;
using SecureLoader;

namespace AboutBox
{
    /// <summary>
    /// Modal About dialog showing product, licensee, hardware id and licence details, with buttons
    /// to copy the hardware id and install a licence file.
    /// </summary>
    class AboutForm : Form
    {
        private IContainer components;
        private PictureBox pictureBox;
        private GroupBox groupBoxLicensee;
        private TableLayoutPanel tableLicensee;
        private Label labelNameCaption;
        private Label labelCompanyCaption;
        private Label labelIdCaption;
        private Label labelHardwareIdCaption;
        private GroupBox groupBoxProduct;
        private TableLayoutPanel tableProduct;
        private Label labelProductName;
        private Label labelVersion;
        private Label labelCopyright;
        private Label labelCompanyName;
        private Label licName;
        private Label licCompany;
        private Label licId;
        /// <summary>
        /// Although it is a Label, this field holds the hardware id. UpdateInfo writes it and
        /// copyButton_Click copies it, so the two must keep using the same control.
        /// </summary>
        private Label textBoxDescription;
        private Button okButton;
        private Button copyButton;
        private GroupBox groupBoxLicense;
        private TableLayoutPanel tableLicense;
        private Label labelInfoCaption;
        private Label labelTypeCaption;
        private Label labelExpiryCaption;
        private Label licType;
        private Label expDate;
        private TextBox textBoxInfo;
        private Button installButton;

        public AboutForm()
        {
            // The labels must exist before UpdateInfo writes to them, so this order is fixed.
            InitializeComponent();
            UpdateInfo();
        }

        /// <summary>
        /// Runs at construction and again after a licence install succeeds, so every field it sets
        /// must be safe to overwrite.
        /// </summary>
        void UpdateInfo()
        {
            // The text at offset 0 is used as a composite format string, and GetTitle fills its
            // {0} placeholder. If that text has no placeholder, the title is shown unchanged.
            this.Text = string.Format(AssemblyLoader.ReadBootstrapText(0), GetTitle());
            labelProductName.Text = GetProduct();
            labelVersion.Text = string.Format(AssemblyLoader.ReadBootstrapText(22), GetVersion());
            labelCopyright.Text = GetCopyright();
            labelCompanyName.Text = GetCompany();
            // Unlike the licensee fields below, this label is filled whatever the licence state
            // is.
            textBoxDescription.Text = Protection.HardwareId;

            // When neither flag is set, the licensee labels keep whatever text they already hold.
            if (Protection.IsLicensed || Protection.IsRestricted)
            {
                // Each label gets the Protection.Info value for a different key, read from offsets
                // 48, 66 and 88.
                licName.Text = Protection.Info(AssemblyLoader.ReadBootstrapText(48));
                licCompany.Text = Protection.Info(AssemblyLoader.ReadBootstrapText(66));
                licId.Text = Protection.Info(AssemblyLoader.ReadBootstrapText(88));
            }

            // These two labels are overwritten on every call, whether or not a licence is present.
            licType.Text = Protection.LicType;
            expDate.Text = Protection.ExpDate;

            // This branch comes last so that custom-edition branding overrides the title and
            // product name set above.
            if (Sysatro.Edsim.Program.MWPHARM)
            {
                this.Text = AssemblyLoader.ReadBootstrapText(108);
                labelProductName.Text = AssemblyLoader.ReadBootstrapText(130);
                // The edition's picture is a file beside the program, shown only when it is there.
                string picture = System.IO.Path.Combine(Application.StartupPath, AssemblyLoader.ReadBootstrapText(152));
                if (System.IO.File.Exists(picture)) pictureBox.Image = new Bitmap(picture);
            }
        }

        /// <summary>
        /// okButton is the form's AcceptButton, so pressing Enter also runs this handler.
        /// </summary>
        void okButton_Click(object sender, EventArgs e)
        {
			Close();
        }

        void copyButton_Click(object sender, EventArgs e)
        {
            // Copies the hardware id that UpdateInfo placed in this label. Clipboard.SetText
            // throws on an empty string.
            Clipboard.SetText(textBoxDescription.Text);
        }

        /// <summary>
        /// Installs a licence chosen by the user and refreshes the dialog in place, so the user
        /// does not have to reopen it.
        /// </summary>
        void installButton_Click(object sender, EventArgs e)
        {
            // The path is passed by ref, so the dialog can replace this empty starting value with
            // the chosen file.
            string path = "";

            // The path is filled in by the dialog and is only used when OpenFile returns true.
            if (FileBox.OpenFile(ref path, AssemblyLoader.ReadBootstrapText(176), AssemblyLoader.ReadBootstrapText(186), AssemblyLoader.ReadBootstrapText(204)))
            {
                try
                {
                    // The licence is copied into the startup folder, overwriting any file of the
                    // same name, and the copy is what gets installed.
                    string file = Application.StartupPath + AssemblyLoader.ReadBootstrapText(288) + Path.GetFileName(path);
                    File.Copy(path, file, true);
                    LicenseCore.LicenseInstaller.InstallLicense(file);
                    // This is reached only if both the copy and the install succeed. Any exception
                    // goes to the message box instead, leaving the displayed info unchanged.
                    UpdateInfo();
                }
                catch (Exception ex)
                {
                    // Failures from the copy and from the install both end here. The user sees
                    // only the exception message, and the dialog stays open.
                    MessageBoxEx.Show(ex.Message, AssemblyLoader.ReadBootstrapText(294), MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                }
            }
        }

        #region Java Style Assembly Attribute Accessors

        /// <summary>
        /// Falls back to the assembly's file name without extension when the title attribute is
        /// missing or empty.
        /// </summary>
        public string GetTitle()
        {
            // With inherit set to false, only attributes declared on this assembly are found, and
            // just the first one is used.
            object[] attributes = Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(AssemblyTitleAttribute), false);
            if (attributes.Length > 0)
            {
                AssemblyTitleAttribute titleAttribute = (AssemblyTitleAttribute)attributes[0];
                if (titleAttribute.Title != "")
                {
                    return titleAttribute.Title;
                }
            }
            return System.IO.Path.GetFileNameWithoutExtension(Assembly.GetExecutingAssembly().CodeBase);
        }

        public string GetVersion()
        {
            return Assembly.GetExecutingAssembly().GetName().Version.ToString();
        }

        /// <summary>
        /// Each of these accessors returns an empty string when the attribute is absent.
        /// </summary>
        public string GetDescription()
        {
            object[] attributes = Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(AssemblyDescriptionAttribute), false);
            if (attributes.Length == 0)
            {
                return "";
            }
            return ((AssemblyDescriptionAttribute)attributes[0]).Description;
        }

        public string GetProduct()
        {
            object[] attributes = Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(AssemblyProductAttribute), false);
            if (attributes.Length == 0)
            {
                return "";
            }
            return ((AssemblyProductAttribute)attributes[0]).Product;
        }
        public string GetCopyright()
        {
            object[] attributes = Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(AssemblyCopyrightAttribute), false);
            if (attributes.Length == 0)
            {
                return "";
            }
            return ((AssemblyCopyrightAttribute)attributes[0]).Copyright;
        }
        public string GetCompany()
        {
            object[] attributes = Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(AssemblyCompanyAttribute), false);
            if (attributes.Length == 0)
            {
                return "";
            }
            return ((AssemblyCompanyAttribute)attributes[0]).Company;
        }
        #endregion

        /// <summary>
        /// The null check matters because InitializeComponent never assigns components. The child
        /// controls are released through base.Dispose, which disposes the form's Controls.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Layout is suspended on the form and every container while properties are set, then
        /// resumed and performed in one pass. Every caption set here is placeholder text that
        /// UpdateInfo may replace, and textBoxInfo is given no text.
        /// </summary>
        private void InitializeComponent()
        {
            this.pictureBox = new PictureBox();
            this.groupBoxLicensee = new GroupBox();
            this.tableLicensee = new TableLayoutPanel();
            this.labelNameCaption = new Label();
            this.labelCompanyCaption = new Label();
            this.labelIdCaption = new Label();
            this.labelHardwareIdCaption = new Label();
            this.licName = new Label();
            this.licCompany = new Label();
            this.licId = new Label();
            this.textBoxDescription = new Label();
            this.groupBoxProduct = new GroupBox();
            this.tableProduct = new TableLayoutPanel();
            this.labelProductName = new Label();
            this.labelVersion = new Label();
            this.labelCopyright = new Label();
            this.labelCompanyName = new Label();
            this.okButton = new Button();
            this.copyButton = new Button();
            this.groupBoxLicense = new GroupBox();
            this.tableLicense = new TableLayoutPanel();
            this.labelInfoCaption = new Label();
            this.labelTypeCaption = new Label();
            this.labelExpiryCaption = new Label();
            this.licType = new Label();
            this.expDate = new Label();
            this.textBoxInfo = new TextBox();
            this.installButton = new Button();
            ((ISupportInitialize)this.pictureBox).BeginInit();
            this.groupBoxLicensee.SuspendLayout();
            this.tableLicensee.SuspendLayout();
            this.groupBoxProduct.SuspendLayout();
            this.tableProduct.SuspendLayout();
            this.groupBoxLicense.SuspendLayout();
            this.tableLicense.SuspendLayout();
            this.SuspendLayout();
            // 
            // pictureBox
            // 
            this.pictureBox.Image = Edsim.Properties.Resources.About;
            this.pictureBox.Location = new Point(12, 12);
            this.pictureBox.Name = AssemblyLoader.ReadBootstrapText(340);
            this.pictureBox.Size = new Size(223, 297);
            this.pictureBox.SizeMode = PictureBoxSizeMode.AutoSize;
            this.pictureBox.TabIndex = 0;
            this.pictureBox.TabStop = false;
            // 
            // groupBoxLicensee
            // 
            this.groupBoxLicensee.Controls.Add(this.tableLicensee);
            this.groupBoxLicensee.Font = new Font(AssemblyLoader.ReadBootstrapText(366), 8.25F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)));
            this.groupBoxLicensee.Location = new Point(246, 161);
            this.groupBoxLicensee.Name = AssemblyLoader.ReadBootstrapText(410);
            this.groupBoxLicensee.Size = new Size(351, 148);
            this.groupBoxLicensee.TabIndex = 2;
            this.groupBoxLicensee.TabStop = false;
            this.groupBoxLicensee.Text = AssemblyLoader.ReadBootstrapText(432);
            // 
            // tableLicensee
            // 
            this.tableLicensee.ColumnCount = 2;
            this.tableLicensee.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 36.57587F));
            this.tableLicensee.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 63.42413F));
            this.tableLicensee.Controls.Add(this.labelNameCaption, 0, 0);
            this.tableLicensee.Controls.Add(this.labelCompanyCaption, 0, 1);
            this.tableLicensee.Controls.Add(this.labelIdCaption, 0, 2);
            this.tableLicensee.Controls.Add(this.labelHardwareIdCaption, 0, 3);
            this.tableLicensee.Controls.Add(this.licName, 1, 0);
            this.tableLicensee.Controls.Add(this.licCompany, 1, 1);
            this.tableLicensee.Controls.Add(this.licId, 1, 2);
            this.tableLicensee.Controls.Add(this.textBoxDescription, 1, 3);
            this.tableLicensee.Location = new Point(15, 29);
            this.tableLicensee.Name = AssemblyLoader.ReadBootstrapText(472);
            this.tableLicensee.RowCount = 4;
            this.tableLicensee.RowStyles.Add(new RowStyle(SizeType.Percent, 25F));
            this.tableLicensee.RowStyles.Add(new RowStyle(SizeType.Percent, 25F));
            this.tableLicensee.RowStyles.Add(new RowStyle(SizeType.Percent, 25F));
            this.tableLicensee.RowStyles.Add(new RowStyle(SizeType.Percent, 25F));
            this.tableLicensee.Size = new Size(327, 111);
            this.tableLicensee.TabIndex = 2;
            // 
            // labelNameCaption
            // 
            this.labelNameCaption.AutoSize = true;
            this.labelNameCaption.Dock = DockStyle.Fill;
            this.labelNameCaption.Font = new Font(AssemblyLoader.ReadBootstrapText(510), 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.labelNameCaption.Location = new Point(3, 0);
            this.labelNameCaption.Name = AssemblyLoader.ReadBootstrapText(554);
            this.labelNameCaption.Size = new Size(113, 27);
            this.labelNameCaption.TabIndex = 0;
            this.labelNameCaption.Text = AssemblyLoader.ReadBootstrapText(570);
            // 
            // labelCompanyCaption
            // 
            this.labelCompanyCaption.AutoSize = true;
            this.labelCompanyCaption.Dock = DockStyle.Fill;
            this.labelCompanyCaption.Font = new Font(AssemblyLoader.ReadBootstrapText(588), 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.labelCompanyCaption.Location = new Point(3, 27);
            this.labelCompanyCaption.Name = AssemblyLoader.ReadBootstrapText(632);
            this.labelCompanyCaption.Size = new Size(113, 27);
            this.labelCompanyCaption.TabIndex = 1;
            this.labelCompanyCaption.Text = AssemblyLoader.ReadBootstrapText(648);
            // 
            // labelIdCaption
            // 
            this.labelIdCaption.AutoSize = true;
            this.labelIdCaption.Dock = DockStyle.Fill;
            this.labelIdCaption.Font = new Font(AssemblyLoader.ReadBootstrapText(672), 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.labelIdCaption.Location = new Point(3, 54);
            this.labelIdCaption.Name = AssemblyLoader.ReadBootstrapText(716);
            this.labelIdCaption.Size = new Size(113, 27);
            this.labelIdCaption.TabIndex = 2;
            this.labelIdCaption.Text = AssemblyLoader.ReadBootstrapText(732);
            // 
            // labelHardwareIdCaption
            // 
            this.labelHardwareIdCaption.AutoSize = true;
            this.labelHardwareIdCaption.Dock = DockStyle.Fill;
            this.labelHardwareIdCaption.Font = new Font(AssemblyLoader.ReadBootstrapText(754), 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.labelHardwareIdCaption.Location = new Point(3, 81);
            this.labelHardwareIdCaption.Name = AssemblyLoader.ReadBootstrapText(798);
            this.labelHardwareIdCaption.Size = new Size(113, 30);
            this.labelHardwareIdCaption.TabIndex = 3;
            this.labelHardwareIdCaption.Text = AssemblyLoader.ReadBootstrapText(814);
            // 
            // licName
            // 
            this.licName.AutoSize = true;
            this.licName.Dock = DockStyle.Fill;
            this.licName.Font = new Font(AssemblyLoader.ReadBootstrapText(840), 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.licName.Location = new Point(122, 0);
            this.licName.Name = AssemblyLoader.ReadBootstrapText(884);
            this.licName.Size = new Size(202, 27);
            this.licName.TabIndex = 4;
            this.licName.Text = AssemblyLoader.ReadBootstrapText(912);
            // 
            // licCompany
            // 
            this.licCompany.AutoSize = true;
            this.licCompany.Dock = DockStyle.Fill;
            this.licCompany.Font = new Font(AssemblyLoader.ReadBootstrapText(940), 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.licCompany.Location = new Point(122, 27);
            this.licCompany.Name = AssemblyLoader.ReadBootstrapText(984);
            this.licCompany.Size = new Size(202, 27);
            this.licCompany.TabIndex = 5;
            this.licCompany.Text = AssemblyLoader.ReadBootstrapText(1016);
            // 
            // licId
            // 
            this.licId.AutoSize = true;
            this.licId.Dock = DockStyle.Fill;
            this.licId.Font = new Font(AssemblyLoader.ReadBootstrapText(1044), 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.licId.Location = new Point(122, 54);
            this.licId.Name = AssemblyLoader.ReadBootstrapText(1088);
            this.licId.Size = new Size(202, 27);
            this.licId.TabIndex = 6;
            this.licId.Text = AssemblyLoader.ReadBootstrapText(1118);
            // 
            // textBoxDescription
            // 
            this.textBoxDescription.AutoSize = true;
            this.textBoxDescription.Dock = DockStyle.Fill;
            this.textBoxDescription.Font = new Font(AssemblyLoader.ReadBootstrapText(1146), 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.textBoxDescription.Location = new Point(122, 81);
            this.textBoxDescription.Name = AssemblyLoader.ReadBootstrapText(1190);
            this.textBoxDescription.Size = new Size(202, 30);
            this.textBoxDescription.TabIndex = 7;
            this.textBoxDescription.Text = AssemblyLoader.ReadBootstrapText(1224);
            // 
            // groupBoxProduct
            // 
            this.groupBoxProduct.Controls.Add(this.tableProduct);
            this.groupBoxProduct.Font = new Font(AssemblyLoader.ReadBootstrapText(1238), 8.25F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)));
            this.groupBoxProduct.Location = new Point(246, 12);
            this.groupBoxProduct.Name = AssemblyLoader.ReadBootstrapText(1282);
            this.groupBoxProduct.Size = new Size(351, 143);
            this.groupBoxProduct.TabIndex = 3;
            this.groupBoxProduct.TabStop = false;
            this.groupBoxProduct.Text = AssemblyLoader.ReadBootstrapText(1304);
            // 
            // tableProduct
            // 
            this.tableProduct.ColumnCount = 1;
            this.tableProduct.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 25.43353F));
            this.tableProduct.Controls.Add(this.labelProductName, 0, 0);
            this.tableProduct.Controls.Add(this.labelVersion, 0, 1);
            this.tableProduct.Controls.Add(this.labelCopyright, 0, 2);
            this.tableProduct.Controls.Add(this.labelCompanyName, 0, 3);
            this.tableProduct.Location = new Point(15, 26);
            this.tableProduct.Name = AssemblyLoader.ReadBootstrapText(1346);
            this.tableProduct.RowCount = 4;
            this.tableProduct.RowStyles.Add(new RowStyle(SizeType.Percent, 25F));
            this.tableProduct.RowStyles.Add(new RowStyle(SizeType.Percent, 25F));
            this.tableProduct.RowStyles.Add(new RowStyle(SizeType.Percent, 25F));
            this.tableProduct.RowStyles.Add(new RowStyle(SizeType.Percent, 25F));
            this.tableProduct.Size = new Size(327, 111);
            this.tableProduct.TabIndex = 3;
            // 
            // labelProductName
            // 
            this.labelProductName.AutoSize = true;
            this.labelProductName.Dock = DockStyle.Fill;
            this.labelProductName.Font = new Font(AssemblyLoader.ReadBootstrapText(1384), 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.labelProductName.Location = new Point(3, 0);
            this.labelProductName.Name = AssemblyLoader.ReadBootstrapText(1428);
            this.labelProductName.Size = new Size(321, 27);
            this.labelProductName.TabIndex = 0;
            this.labelProductName.Text = AssemblyLoader.ReadBootstrapText(1464);
            // 
            // labelVersion
            // 
            this.labelVersion.AutoSize = true;
            this.labelVersion.Dock = DockStyle.Fill;
            this.labelVersion.Font = new Font(AssemblyLoader.ReadBootstrapText(1492), 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.labelVersion.Location = new Point(3, 27);
            this.labelVersion.Name = AssemblyLoader.ReadBootstrapText(1536);
            this.labelVersion.Size = new Size(321, 27);
            this.labelVersion.TabIndex = 1;
            this.labelVersion.Text = AssemblyLoader.ReadBootstrapText(1564);
            // 
            // labelCopyright
            // 
            this.labelCopyright.AutoSize = true;
            this.labelCopyright.Dock = DockStyle.Fill;
            this.labelCopyright.Font = new Font(AssemblyLoader.ReadBootstrapText(1582), 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.labelCopyright.Location = new Point(3, 54);
            this.labelCopyright.Name = AssemblyLoader.ReadBootstrapText(1626);
            this.labelCopyright.Size = new Size(321, 27);
            this.labelCopyright.TabIndex = 2;
            this.labelCopyright.Text = AssemblyLoader.ReadBootstrapText(1658);
            // 
            // labelCompanyName
            // 
            this.labelCompanyName.AutoSize = true;
            this.labelCompanyName.Dock = DockStyle.Fill;
            this.labelCompanyName.Font = new Font(AssemblyLoader.ReadBootstrapText(1680), 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.labelCompanyName.Location = new Point(3, 81);
            this.labelCompanyName.Name = AssemblyLoader.ReadBootstrapText(1724);
            this.labelCompanyName.Size = new Size(321, 30);
            this.labelCompanyName.TabIndex = 3;
            this.labelCompanyName.Text = AssemblyLoader.ReadBootstrapText(1760);
            // 
            // okButton
            // 
            this.okButton.Location = new Point(500, 534);
            this.okButton.Name = AssemblyLoader.ReadBootstrapText(1788);
            this.okButton.Size = new Size(88, 30);
            this.okButton.TabIndex = 4;
            this.okButton.Text = AssemblyLoader.ReadBootstrapText(1802);
            this.okButton.UseVisualStyleBackColor = true;
            this.okButton.Click += new EventHandler(this.okButton_Click);
            // 
            // copyButton
            // 
            this.copyButton.Location = new Point(365, 534);
            this.copyButton.Name = AssemblyLoader.ReadBootstrapText(1810);
            this.copyButton.Size = new Size(119, 30);
            this.copyButton.TabIndex = 5;
            this.copyButton.Text = AssemblyLoader.ReadBootstrapText(1828);
            this.copyButton.UseVisualStyleBackColor = true;
            this.copyButton.Click += new EventHandler(this.copyButton_Click);
            // 
            // groupBoxLicense
            // 
            this.groupBoxLicense.Controls.Add(this.tableLicense);
            this.groupBoxLicense.Font = new Font(AssemblyLoader.ReadBootstrapText(1864), 8.25F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)));
            this.groupBoxLicense.Location = new Point(12, 325);
            this.groupBoxLicense.Name = AssemblyLoader.ReadBootstrapText(1908);
            this.groupBoxLicense.Size = new Size(585, 192);
            this.groupBoxLicense.TabIndex = 6;
            this.groupBoxLicense.TabStop = false;
            this.groupBoxLicense.Text = AssemblyLoader.ReadBootstrapText(1930);
            // 
            // tableLicense
            // 
            this.tableLicense.ColumnCount = 2;
            this.tableLicense.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 36.57587F));
            this.tableLicense.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 63.42413F));
            this.tableLicense.Controls.Add(this.labelInfoCaption, 0, 2);
            this.tableLicense.Controls.Add(this.labelTypeCaption, 0, 0);
            this.tableLicense.Controls.Add(this.labelExpiryCaption, 0, 1);
            this.tableLicense.Controls.Add(this.licType, 1, 0);
            this.tableLicense.Controls.Add(this.expDate, 1, 1);
            this.tableLicense.Controls.Add(this.textBoxInfo, 1, 2);
            this.tableLicense.Location = new Point(15, 29);
            this.tableLicense.Name = AssemblyLoader.ReadBootstrapText(1972);
            this.tableLicense.RowCount = 3;
            this.tableLicense.RowStyles.Add(new RowStyle(SizeType.Percent, 25F));
            this.tableLicense.RowStyles.Add(new RowStyle(SizeType.Percent, 25F));
            this.tableLicense.RowStyles.Add(new RowStyle(SizeType.Percent, 25F));
            this.tableLicense.RowStyles.Add(new RowStyle(SizeType.Absolute, 20F));
            this.tableLicense.RowStyles.Add(new RowStyle(SizeType.Absolute, 20F));
            this.tableLicense.RowStyles.Add(new RowStyle(SizeType.Absolute, 20F));
            this.tableLicense.Size = new Size(561, 151);
            this.tableLicense.TabIndex = 2;
            // 
            // labelInfoCaption
            // 
            this.labelInfoCaption.AutoSize = true;
            this.labelInfoCaption.Dock = DockStyle.Fill;
            this.labelInfoCaption.Font = new Font(AssemblyLoader.ReadBootstrapText(2010), 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.labelInfoCaption.Location = new Point(3, 60);
            this.labelInfoCaption.Name = AssemblyLoader.ReadBootstrapText(2054);
            this.labelInfoCaption.Size = new Size(199, 30);
            this.labelInfoCaption.TabIndex = 6;
            this.labelInfoCaption.Text = AssemblyLoader.ReadBootstrapText(2070);
            // 
            // labelTypeCaption
            // 
            this.labelTypeCaption.AutoSize = true;
            this.labelTypeCaption.Dock = DockStyle.Fill;
            this.labelTypeCaption.Font = new Font(AssemblyLoader.ReadBootstrapText(2106), 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.labelTypeCaption.Location = new Point(3, 0);
            this.labelTypeCaption.Name = AssemblyLoader.ReadBootstrapText(2150);
            this.labelTypeCaption.Size = new Size(199, 30);
            this.labelTypeCaption.TabIndex = 0;
            this.labelTypeCaption.Text = AssemblyLoader.ReadBootstrapText(2166);
            // 
            // labelExpiryCaption
            // 
            this.labelExpiryCaption.AutoSize = true;
            this.labelExpiryCaption.Dock = DockStyle.Fill;
            this.labelExpiryCaption.Font = new Font(AssemblyLoader.ReadBootstrapText(2194), 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.labelExpiryCaption.Location = new Point(3, 30);
            this.labelExpiryCaption.Name = AssemblyLoader.ReadBootstrapText(2238);
            this.labelExpiryCaption.Size = new Size(199, 30);
            this.labelExpiryCaption.TabIndex = 1;
            this.labelExpiryCaption.Text = AssemblyLoader.ReadBootstrapText(2254);
            // 
            // licType
            // 
            this.licType.AutoSize = true;
            this.licType.Dock = DockStyle.Fill;
            this.licType.Font = new Font(AssemblyLoader.ReadBootstrapText(2288), 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.licType.Location = new Point(208, 0);
            this.licType.Name = AssemblyLoader.ReadBootstrapText(2332);
            this.licType.Size = new Size(350, 30);
            this.licType.TabIndex = 4;
            this.licType.Text = AssemblyLoader.ReadBootstrapText(2360);
            // 
            // expDate
            // 
            this.expDate.AutoSize = true;
            this.expDate.Dock = DockStyle.Fill;
            this.expDate.Font = new Font(AssemblyLoader.ReadBootstrapText(2386), 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.expDate.Location = new Point(208, 30);
            this.expDate.Name = AssemblyLoader.ReadBootstrapText(2430);
            this.expDate.Size = new Size(350, 30);
            this.expDate.TabIndex = 5;
            this.expDate.Text = AssemblyLoader.ReadBootstrapText(2458);
            // 
            // textBoxInfo
            // 
            this.textBoxInfo.Dock = DockStyle.Fill;
            this.textBoxInfo.Location = new Point(208, 63);
            this.textBoxInfo.Multiline = true;
            this.textBoxInfo.Name = AssemblyLoader.ReadBootstrapText(2480);
            this.tableLicense.SetRowSpan(this.textBoxInfo, 4);
            this.textBoxInfo.ScrollBars = ScrollBars.Vertical;
            this.textBoxInfo.Size = new Size(350, 85);
            this.textBoxInfo.TabIndex = 7;
            // 
            // installButton
            // 
            this.installButton.Location = new Point(235, 534);
            this.installButton.Name = AssemblyLoader.ReadBootstrapText(2506);
            this.installButton.Size = new Size(119, 30);
            this.installButton.TabIndex = 7;
            this.installButton.Text = AssemblyLoader.ReadBootstrapText(2530);
            this.installButton.UseVisualStyleBackColor = true;
            this.installButton.Click += new EventHandler(this.installButton_Click);
            // 
            // AboutForm
            // 
            this.AcceptButton = this.okButton;
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(610, 580);
            this.Controls.Add(this.installButton);
            this.Controls.Add(this.groupBoxLicense);
            this.Controls.Add(this.copyButton);
            this.Controls.Add(this.okButton);
            this.Controls.Add(this.groupBoxProduct);
            this.Controls.Add(this.groupBoxLicensee);
            this.Controls.Add(this.pictureBox);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = AssemblyLoader.ReadBootstrapText(2564);
            this.Padding = new Padding(9);
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = AssemblyLoader.ReadBootstrapText(2584);
            ((ISupportInitialize)this.pictureBox).EndInit();
            this.groupBoxLicensee.ResumeLayout(false);
            this.tableLicensee.ResumeLayout(false);
            this.tableLicensee.PerformLayout();
            this.groupBoxProduct.ResumeLayout(false);
            this.tableProduct.ResumeLayout(false);
            this.tableProduct.PerformLayout();
            this.groupBoxLicense.ResumeLayout(false);
            this.tableLicense.ResumeLayout(false);
            this.tableLicense.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
