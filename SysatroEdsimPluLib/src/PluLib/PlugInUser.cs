/*
 * Base for plugins whose interface is a user control. Init runs the base setup, asks the subclass
 * for its control, hooks a nested tab control so that a tab change runs OnUpdate, then fills the
 * plugin's page with the control and calls OnInit. The wrapper overrides forward enter, leave and
 * update to OnEnter, OnExit and OnUpdate; the leave wrapper wraps the raw EventArgs in
 * PlugEventArgs.
 */
namespace Sysatro.Edsim.PluLib
{
    using System;
    using System.Windows.Forms;

    public abstract class PlugInUser : PlugIn
    {
        protected UserControl view;

        protected abstract UserControl CreateControl();
        public override void Init(PlugMan pman, TabControl tabs)
        {
            base.Init(pman, tabs);
            this.view = this.CreateControl();
            // Only direct children of the view are searched, and only the first TabControl found
            // is hooked.
            foreach (Control c in view.Controls)
            {
                if (c is TabControl)
                {
                    TabControl t = c as TabControl;
                    t.Selected += new TabControlEventHandler(OnSelected);
                    break;
                }
            }

            view.Location = new System.Drawing.Point(0, 0);
            view.Dock = DockStyle.Fill;
            view.Visible = true;
            this.page.Controls.Add(this.view);
            this.OnInit(new PlugEventArgs(null));
        }

        void OnSelected(object sender, TabControlEventArgs e)
        {
            this.OnUpdateWrapper(new PlugEventArgs(e));
        }

        protected override  void OnEnterWrapper(PlugEventArgs e)
        {
            this.OnEnter(e);
        }
         
        protected override  void OnLeaveWrapper(object sender, EventArgs e)
        {
            this.OnExit(new PlugEventArgs(e));
        }

        protected override void OnUpdateWrapper(PlugEventArgs e)
        {
            this.OnUpdate(e);
        }
    }

}
