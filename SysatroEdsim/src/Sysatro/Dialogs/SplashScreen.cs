/*
 * Shows a borderless splash window that fades in and out, with an information line and a status
 * line that other threads can update. Current hands out one shared instance, and ShowSplashScreen
 * runs that instance's message loop on its own background thread, except under Mono, where it is
 * shown on the calling thread. The text, fade and key settings are kept in static fields, and
 * their setters move label updates onto the window's thread through Invoke. CloseSplashScreen
 * waits until the window has been up for two seconds, then fades it out with the timer and
 * disposes it, or disposes it at once when fading is off.
 */
namespace Sysatro.Dialogs
{
    using SecureLoader;
    using System;
    using System.Diagnostics;
    using System.Drawing;
    using System.Threading;
    using System.Windows.Forms;

    public class SplashScreen : Form
    {
        /// <summary>
        /// At 50 ms per tick, fading in takes about 20 ticks (about one second), and fading out
        /// takes about 13 ticks (about 0.65 seconds) before the form is disposed.
        /// </summary>
        private const double FadeOutStep = 0.08;
        private const double FadeInStep = 0.05;
        private const int FadeInterval = 50;
        private const int MinimumDisplayTime = 2000;
        /// <summary>
        /// Static, so every instance shares these values; fadingIn tells the timer which way to
        /// change the opacity.
        /// </summary>
        private static bool fadingIn;
        private static bool fade;
        private static Image backgroundImage;
        private static string infoText;
        private static string statusText;
        private static SplashScreen current;
        private static Thread splashThread;
        private static Color transparentKey;
        public Label ProgramInfoLabel;
        public Label StatusLabel;
        private System.Windows.Forms.Timer fadeTimer;
        private System.ComponentModel.IContainer components;
        public Label label1;
        public Label label2;
        private Stopwatch stopwatch;

        /// <summary>
        /// Stores the text, then writes it to the label on the thread that owns the label, using
        /// Invoke when the caller is on another thread.
        /// </summary>
        public string SetInfo
        {
            set
            {
                infoText = value;
                if (this.ProgramInfoLabel.InvokeRequired)
                {
                    UpdateCallback method = new UpdateCallback(UpdateInfoLabel);
                    Invoke(method);
                }
                else
                {
                    UpdateInfoLabel();
                }
            }
            get
            {
                return infoText;
            }
        }

        public string SetStatus
        {
            set
            {
                statusText = value;
                if (this.StatusLabel.InvokeRequired)
                {
                    UpdateCallback method = new UpdateCallback(UpdateStatusLabel);
                    Invoke(method);
                }
                else
                {
                    UpdateStatusLabel();
                }
            }
            get
            {
                return statusText;
            }
        }

        /// <summary>
        /// A non-null image replaces the form background and resizes the client area to the image
        /// size; null is stored but leaves the form unchanged.
        /// </summary>
        public Image SetBackgroundImage
        {
            set
            {
                backgroundImage = value;
                if (value != null)
                {
                    this.BackgroundImage = backgroundImage;
                    base.ClientSize = this.BackgroundImage.Size;
                }
            }
            get
            {
                return backgroundImage;
            }
        }

        /// <summary>
        /// Color.Empty is stored but not applied, so the form keeps its current TransparencyKey.
        /// </summary>
        public Color SetTransparentKey
        {
            set
            {
                transparentKey = value;
                if (value != Color.Empty)
                {
                    base.TransparencyKey = SetTransparentKey;
                }
            }
            get
            {
                return transparentKey;
            }
        }

        /// <summary>
        /// True sets opacity to 0 so that Load can fade the window in; false makes it fully opaque.
        /// Set this before ShowSplashScreen.
        /// </summary>
        public bool SetFade
        {
            set
            {
                fade = value;
                base.Opacity = value ? 0.0 : 1.0;
            }
            get
            {
                return fade;
            }
        }

        private delegate void CloseCallback();

        private delegate void UpdateCallback();

        /// <summary>
        /// Creates the shared instance on first use and returns the same one after that.
        /// </summary>
        public static SplashScreen Current
        {
            get
            {
                if (current == null)
                {
                    current = new SplashScreen();
                }
                return current;
            }
        }

        /// <summary>
        /// Point.Empty keeps the current location; width and height both 0 turn on AutoSize;
        /// otherwise only positive sizes are applied. For example, (Point.Empty, 200, 0) changes
        /// just the width to 200.
        /// </summary>
        public void SetStatusLabel(Point StatusLabelLocation, int StatusLabelWidth, int StatusLabelHeight)
        {
            if (StatusLabelLocation != Point.Empty)
            {
                this.StatusLabel.Location = StatusLabelLocation;
            }
            if ((StatusLabelWidth == 0) && (StatusLabelHeight == 0))
            {
                this.StatusLabel.AutoSize = true;
            }
            else
            {
                if (StatusLabelWidth > 0)
                {
                    this.StatusLabel.Width = StatusLabelWidth;
                }
                if (StatusLabelHeight > 0)
                {
                    this.StatusLabel.Height = StatusLabelHeight;
                }
            }
        }

        /// <summary>
        /// Uses the same rules as SetStatusLabel, for the information label.
        /// </summary>
        public void SetInfoLabel(Point InfoLabelLocation, int InfoLabelWidth, int InfoLabelHeight)
        {
            if (InfoLabelLocation != Point.Empty)
            {
                this.ProgramInfoLabel.Location = InfoLabelLocation;
            }
            if ((InfoLabelWidth == 0) && (InfoLabelHeight == 0))
            {
                this.ProgramInfoLabel.AutoSize = true;
            }
            else
            {
                if (InfoLabelWidth > 0)
                {
                    this.ProgramInfoLabel.Width = InfoLabelWidth;
                }
                if (InfoLabelHeight > 0)
                {
                    this.ProgramInfoLabel.Height = InfoLabelHeight;
                }
            }
        }

        public void ShowSplashScreen()
        {
            // Starts timing the minimum display period that CloseSplashScreen enforces.
            stopwatch.Start();
            // Mono's X11 driver can hang when a second thread creates windows: there the splash
            // shows on the starting thread, whose message loop the main window then runs.
            if (Type.GetType("Mono.Runtime") != null) { Show(); Application.DoEvents(); return; }
            // The thread runs the shared Current form, not necessarily this one. As a background
            // thread, it does not keep the process alive.
            splashThread = new Thread(new ThreadStart(RunSplashLoop));
            splashThread.IsBackground = true;
            splashThread.Name = AssemblyLoader.ReadBootstrapText(44544);
            splashThread.Start();
        }

        /// <summary>
        /// Blocks the caller until two seconds have passed since the window was shown; for example,
        /// after 600 ms it sleeps 1400 ms. Then it runs CloseInternal on the splash thread.
        /// </summary>
        public void CloseSplashScreen()
        {
            long elapsedMilliseconds = stopwatch.ElapsedMilliseconds;
            if (elapsedMilliseconds < 2000L)
            {
                Thread.Sleep(MinimumDisplayTime - (int)elapsedMilliseconds);
            }
            if (current != null)
            {
                if (base.InvokeRequired)
                {
                    CloseCallback method = new CloseCallback(this.CloseInternal);
                    base.Invoke(method);
                }
                else
                {
                    CloseInternal();
                }
            }
        }

        public SplashScreen()
        {
            stopwatch = new Stopwatch();
            InitializeComponent();
        }

        private static void RunSplashLoop()
        {
            Application.Run(current);
        }

        private void UpdateStatusLabel()
        {
            StatusLabel.Text = SetStatus;
        }

        private void UpdateInfoLabel()
        {
            ProgramInfoLabel.Text = SetInfo;
        }

        /// <summary>
        /// Raises the opacity until it reaches 1 and then stops the timer. When fading out, it
        /// lowers the opacity until it reaches 0, then disposes the form on the next tick.
        /// </summary>
        private void FadeTimer_Tick(object a, EventArgs e)
        {
            if (fadingIn)
            {
                if (base.Opacity < 1.0)
                {
                    base.Opacity += FadeInStep;
                }
                else
                {
                    fadeTimer.Stop();
                }
            }
            else if (this.Opacity > 0.0)
            {
                base.Opacity -= FadeOutStep;
            }
            else
            {
                Dispose();
            }
        }

        /// <summary>
        /// Fade-in starts only when fading was turned on before the window loaded.
        /// </summary>
        private void SplashScreen_Load(object a, EventArgs e)
        {
            if (SetFade)
            {
                fadingIn = true;
                fadeTimer.Interval = FadeInterval;
                fadeTimer.Start();
            }
        }

        /// <summary>
        /// Runs on the window's thread, so the timer ticks there. With fading, it reverses
        /// direction and restarts the timer; without fading, it disposes the form at once.
        /// </summary>
        private void CloseInternal()
        {
            if (SetFade)
            {
                fadingIn = false;
                fadeTimer.Start();
            }
            else
            {
                Dispose();
            }
        }

        /// <summary>
        /// Builds four white labels on a transparent background and the fade timer, and sets a
        /// default resource background on a 550 by 300 borderless, centered window that does not
        /// appear in the taskbar.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager manager = new System.ComponentModel.ComponentResourceManager(typeof(SplashScreen));
            this.ProgramInfoLabel = new Label();
            this.StatusLabel = new Label();
            this.fadeTimer = new System.Windows.Forms.Timer(this.components);
            this.label1 = new Label();
            this.label2 = new Label();
            base.SuspendLayout();
            this.ProgramInfoLabel.BackColor = Color.Transparent;
            this.ProgramInfoLabel.ForeColor = Color.White;
            this.ProgramInfoLabel.Location = new Point(0x193, 0x11d);
            this.ProgramInfoLabel.Name = AssemblyLoader.ReadBootstrapText(44584);
            this.ProgramInfoLabel.Size = new Size(0x91, 13);
            this.ProgramInfoLabel.TabIndex = 0;
            this.ProgramInfoLabel.Text = AssemblyLoader.ReadBootstrapText(44620);
            this.ProgramInfoLabel.TextAlign = ContentAlignment.MiddleRight;
            this.StatusLabel.BackColor = Color.Transparent;
            this.StatusLabel.ForeColor = Color.White;
            this.StatusLabel.Location = new Point(3, 0x10e);
            this.StatusLabel.Name = AssemblyLoader.ReadBootstrapText(44668);
            this.StatusLabel.Size = new Size(0x194, 13);
            this.StatusLabel.TabIndex = 1;
            this.StatusLabel.Text = AssemblyLoader.ReadBootstrapText(44694);
            this.fadeTimer.Tick += new EventHandler(this.FadeTimer_Tick);
            this.label1.BackColor = Color.Transparent;
            this.label1.ForeColor = Color.White;
            this.label1.Location = new Point(0x1aa, 0x10e);
            this.label1.Name = AssemblyLoader.ReadBootstrapText(44746);
            this.label1.Size = new Size(0x7a, 13);
            this.label1.TabIndex = 2;
            this.label1.Text = AssemblyLoader.ReadBootstrapText(44762);
            this.label1.TextAlign = ContentAlignment.MiddleRight;
            this.label2.BackColor = Color.Transparent;
            this.label2.ForeColor = Color.White;
            this.label2.Location = new Point(3, 0x11d);
            this.label2.Name = AssemblyLoader.ReadBootstrapText(44810);
            this.label2.Size = new Size(0x73, 13);
            this.label2.TabIndex = 3;
            this.label2.Text = AssemblyLoader.ReadBootstrapText(44826);
            this.BackgroundImage = (Image)manager.GetObject(AssemblyLoader.ReadBootstrapText(44872));
            this.BackgroundImageLayout = ImageLayout.Center;
            base.ClientSize = new Size(550, 300);
            base.Controls.Add(this.label2);
            base.Controls.Add(this.label1);
            base.Controls.Add(this.StatusLabel);
            base.Controls.Add(this.ProgramInfoLabel);
            base.DoubleBuffered = true;
            base.FormBorderStyle = FormBorderStyle.None;
            base.Name = AssemblyLoader.ReadBootstrapText(44918);
            base.ShowInTaskbar = false;
            base.StartPosition = FormStartPosition.CenterScreen;
            base.Load += new EventHandler(this.SplashScreen_Load);
            base.ResumeLayout(false);
        }
    }
}
