/*
 * A settings window with a single dark-themed checkbox that shows and changes the auto-update
 * choice kept by CXMUserInfo. The box opens with the value from XMIsAutoUpdate, and each toggle is
 * stored immediately.
 */
namespace NorneRo
{
    using System;
    using System.ComponentModel;
    using System.Drawing;
    using System.Drawing.Drawing2D;
    using System.Windows.Forms;

    public class FrmSet : Form
    {
        private CheckBox cbAutoUpdate;
        private IContainer components;

        public FrmSet()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Fires on every tick or untick, and each change is written at once through
        /// CXMUserInfo.WriteUpdateInfo with no save step. Setting Checked in InitializeComponent
        /// happens before this handler is attached, so showing the saved choice writes nothing.
        /// </summary>
        private void cbAutoUpdate_CheckStateChanged(object sender, EventArgs e)
        {
            // The Checked value already holds the new state when this event fires.
            if (this.cbAutoUpdate.Checked)
            {
                CXMUserInfo.WriteUpdateInfo(true);
            }
            else
            {
                CXMUserInfo.WriteUpdateInfo(false);
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Layout stays suspended while resources, colours and the checkbox are applied, and
        /// ResumeLayout(false) skips a forced layout pass.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FrmSet));
            this.cbAutoUpdate = new System.Windows.Forms.CheckBox();
            this.SuspendLayout();
            // 
            // cbAutoUpdate
            // 
            resources.ApplyResources(this.cbAutoUpdate, "cbAutoUpdate");
            this.cbAutoUpdate.ForeColor = System.Drawing.Color.White;
            this.cbAutoUpdate.Name = "cbAutoUpdate";
            this.cbAutoUpdate.Checked = CXMUserInfo.XMIsAutoUpdate();
            this.cbAutoUpdate.CheckStateChanged += new System.EventHandler(this.cbAutoUpdate_CheckStateChanged);
            // 
            // FrmSet
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            resources.ApplyResources(this, "$this");
            this.BackColor = System.Drawing.Color.FromArgb(33, 40, 41);
            this.Controls.Add(this.cbAutoUpdate);
            this.ForeColor = System.Drawing.Color.White;
            this.Name = "FrmSet";
            this.ResumeLayout(false);
        }
    }
}
