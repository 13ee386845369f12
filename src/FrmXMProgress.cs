/*
 * Borderless progress form with a text label and a Cancel button that only sets a flag, which
 * other code reads or resets through BCancel. While the form exists, a thread-pool timer resets
 * the system idle timer every 30 seconds so the device does not go idle. Disposing the form stops
 * the timer.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.Runtime.InteropServices;
using NorneRo.Properties;

namespace NorneRo
{
    public class FrmXMProgress : Form
    {
        private System.Windows.Forms.PictureBox pbNorneRo;
        private System.Windows.Forms.Label lblProgress;
        private System.Windows.Forms.Button btnCancel;
        private System.Threading.Timer m_timer;

        private System.ComponentModel.IContainer components = null;

        [DllImport("coredll.dll", SetLastError = true)]
        static extern void SystemIdleTimerReset();
        private int m_iInterval = 30000;

        bool m_bCancel;
        public FrmXMProgress()
        {
            m_bCancel = false;
            InitializeComponent();
            m_timer = new System.Threading.Timer(new System.Threading.TimerCallback(timerHandler), null, m_iInterval, m_iInterval);
        }

        /// <summary>
        /// Runs on a thread-pool thread, not the UI thread; it touches no control and makes only
        /// the native call.
        /// </summary>
        private void timerHandler(object obj)
        {
            SystemIdleTimerReset();
        }

        public void XMSetlblProgressText(string strText)
        {
            lblProgress.Text = strText;
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            m_bCancel = true;
        }

        public bool BCancel
        {
            get { return m_bCancel; }
            set { m_bCancel = value; }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            if (disposing)
            {
                m_timer.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FrmXMProgress));
            this.pbNorneRo = new System.Windows.Forms.PictureBox();
            this.lblProgress = new System.Windows.Forms.Label();
            this.btnCancel = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // pbNorneRo
            // 
            resources.ApplyResources(this.pbNorneRo, "pbNorneRo");
            this.pbNorneRo.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(33)))), ((int)(((byte)(40)))), ((int)(((byte)(41)))));
            this.pbNorneRo.Name = "pbNorneRo";
            // 
            // lblProgress
            // 
            resources.ApplyResources(this.lblProgress, "lblProgress");
            this.lblProgress.ForeColor = System.Drawing.Color.White;
            this.lblProgress.Name = "lblProgress";
            // 
            // btnCancel
            // 
            resources.ApplyResources(this.btnCancel, "btnCancel");
            this.btnCancel.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(33)))), ((int)(((byte)(40)))), ((int)(((byte)(41)))));
            this.btnCancel.ForeColor = System.Drawing.Color.White;
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
            // 
            // FrmXMProgress
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            resources.ApplyResources(this, "$this");
            this.AutoValidate = System.Windows.Forms.AutoValidate.EnableAllowFocusChange;
            this.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(33)))), ((int)(((byte)(40)))), ((int)(((byte)(41)))));
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.lblProgress);
            this.Controls.Add(this.pbNorneRo);
            this.ForeColor = System.Drawing.Color.White;
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.MinimizeBox = false;
            this.Name = "FrmXMProgress";
            this.ResumeLayout(false);

        }
    }
}
