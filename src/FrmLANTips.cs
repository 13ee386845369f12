/*
 * A small dark form showing one tip label in white; its size, position and label layout come from
 * the form's resource file.
 */
namespace NorneRo
{
    using System;
    using System.ComponentModel;
    using System.Drawing;
    using System.Windows.Forms;

    /// <summary>
    /// 局域网互传提示: shows Resources.XMLANTipsText while the scan broadcast goes out.
    /// </summary>
    public class FrmLANTips : Form
    {
        private Label lblTips;
        private IContainer components;

        public FrmLANTips()
        {
            this.InitializeComponent();
            // Set after InitializeComponent, so it replaces any text ApplyResources gave the
            // label.
            this.lblTips.Text = Properties.Resources.XMLANTipsText;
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FrmLANTips));
            this.lblTips = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // lblTips
            // 
            resources.ApplyResources(this.lblTips, "lblTips");
            this.lblTips.ForeColor = System.Drawing.Color.White;
            this.lblTips.Name = "lblTips";
            // 
            // FrmLANTips
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            resources.ApplyResources(this, "$this");
            this.BackColor = System.Drawing.Color.FromArgb(33, 40, 41);
            this.Controls.Add(this.lblTips);
            this.ForeColor = System.Drawing.Color.White;
            this.Name = "FrmLANTips";
            this.ResumeLayout(false);
        }
    }
}
