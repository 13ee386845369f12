/*
 * Login form that fills its fields from stored user info. On confirm it saves changed credentials,
 * checks them with the service, keeps the returned key in the static m_strKeyCode, and opens the
 * offline files form with the list fetched from the server. After any confirm with a non-empty
 * user name the form closes, whether the login succeeded or not.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using NorneRo.Properties;

namespace NorneRo
{
    public class FrmLogin : System.Windows.Forms.Form
    {
        /// <summary>
        /// Static, so it outlives this form; it is set only after a successful login and keeps its
        /// earlier value otherwise.
        /// </summary>
        public static string m_strKeyCode = string.Empty;

        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.Label lblUsername;
        private System.Windows.Forms.Label lblPwd;
        private System.Windows.Forms.TextBox tbxUsername;
        private System.Windows.Forms.TextBox txbPwd;
        private System.Windows.Forms.CheckBox cbRememberPwd;

        private System.Windows.Forms.Label lblTips;
        private System.Windows.Forms.PictureBox pictureBox1;
        private System.Windows.Forms.Label lblTitle;

        private Button.ImageButton btnConfirm;
        private Button.ImageButton btnCancel;

        private string m_strUsername;
        private string m_strPassword;

        [DllImport("coredll.dll")]
        public static extern void SipShowIM(uint dwFlag);

        public static uint SIPF_OFF = 0x0;
        public static uint SIPF_ON = 0x1;
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FrmLogin));
            this.lblUsername = new System.Windows.Forms.Label();
            this.lblPwd = new System.Windows.Forms.Label();
            this.tbxUsername = new System.Windows.Forms.TextBox();
            this.txbPwd = new System.Windows.Forms.TextBox();
            this.cbRememberPwd = new System.Windows.Forms.CheckBox();
            this.lblTips = new System.Windows.Forms.Label();
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.lblTitle = new System.Windows.Forms.Label();
            this.btnCancel = new Button.ImageButton();
            this.btnConfirm = new Button.ImageButton();
            this.SuspendLayout();
            // 
            // lblUsername
            // 
            resources.ApplyResources(this.lblUsername, "lblUsername");
            this.lblUsername.ForeColor = System.Drawing.Color.White;
            this.lblUsername.Name = "lblUsername";
            // 
            // lblPwd
            // 
            resources.ApplyResources(this.lblPwd, "lblPwd");
            this.lblPwd.ForeColor = System.Drawing.Color.White;
            this.lblPwd.Name = "lblPwd";
            // 
            // tbxUsername
            // 
            resources.ApplyResources(this.tbxUsername, "tbxUsername");
            this.tbxUsername.BackColor = System.Drawing.Color.DarkSeaGreen;
            this.tbxUsername.Name = "tbxUsername";
            this.tbxUsername.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.tbxUsername_KeyPress);
            // 
            // txbPwd
            // 
            resources.ApplyResources(this.txbPwd, "txbPwd");
            this.txbPwd.BackColor = System.Drawing.Color.DarkSeaGreen;
            this.txbPwd.Name = "txbPwd";
            this.txbPwd.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.txbPwd_KeyPress);
            // 
            // cbRememberPwd
            // 
            resources.ApplyResources(this.cbRememberPwd, "cbRememberPwd");
            this.cbRememberPwd.Checked = true;
            this.cbRememberPwd.CheckState = System.Windows.Forms.CheckState.Checked;
            this.cbRememberPwd.ForeColor = System.Drawing.Color.White;
            this.cbRememberPwd.Name = "cbRememberPwd";
            this.cbRememberPwd.CheckStateChanged += new System.EventHandler(this.cbRememberPwd_CheckStateChanged);
            // 
            // lblTips
            // 
            resources.ApplyResources(this.lblTips, "lblTips");
            this.lblTips.ForeColor = System.Drawing.Color.White;
            this.lblTips.Name = "lblTips";
            // 
            // pictureBox1
            // 
            resources.ApplyResources(this.pictureBox1, "pictureBox1");
            this.pictureBox1.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(33)))), ((int)(((byte)(40)))), ((int)(((byte)(41)))));
            this.pictureBox1.Name = "pictureBox1";
            // 
            // lblTitle
            // 
            resources.ApplyResources(this.lblTitle, "lblTitle");
            this.lblTitle.ForeColor = System.Drawing.Color.White;
            this.lblTitle.Name = "lblTitle";
            // 
            // btnCancel
            // 
            resources.ApplyResources(this.btnCancel, "btnCancel");
            this.btnCancel.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(33)))), ((int)(((byte)(40)))), ((int)(((byte)(41)))));
            this.btnCancel.ForeColor = System.Drawing.Color.White;
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.ShowText = true;
            this.btnCancel.Click += new global::System.EventHandler(this.btnCancel_Click);
            // 
            // btnConfirm
            // 
            resources.ApplyResources(this.btnConfirm, "btnConfirm");
            this.btnConfirm.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(33)))), ((int)(((byte)(40)))), ((int)(((byte)(41)))));
            this.btnConfirm.ForeColor = System.Drawing.Color.White;
            this.btnConfirm.Name = "btnConfirm";
            this.btnConfirm.ShowText = true;
            this.btnConfirm.Click += new global::System.EventHandler(this.btnConfirm_Click);
            // 
            // FrmLogin
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            resources.ApplyResources(this, "$this");
            this.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(33)))), ((int)(((byte)(40)))), ((int)(((byte)(41)))));
            this.Controls.Add(this.lblTitle);
            this.Controls.Add(this.pictureBox1);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.btnConfirm);
            this.Controls.Add(this.lblTips);
            this.Controls.Add(this.cbRememberPwd);
            this.Controls.Add(this.txbPwd);
            this.Controls.Add(this.tbxUsername);
            this.Controls.Add(this.lblPwd);
            this.Controls.Add(this.lblUsername);
            this.ForeColor = System.Drawing.Color.White;
            this.Name = "FrmLogin";
            this.ResumeLayout(false);

        }

        public FrmLogin()
        {
            InitializeComponent();
            this.btnConfirm.ButtonImage = NorneRo.bmpBtnNormal;
            this.btnConfirm.ButtonPressedImage = NorneRo.bmpBtnPress;
            this.btnCancel.ButtonImage = NorneRo.bmpBtnNormal;
            this.btnCancel.ButtonPressedImage = NorneRo.bmpBtnPress;
            // The loaded values are kept in m_strUsername and m_strPassword so that confirm can
            // tell whether the user changed them.
            CXMUserInfo.ReadUserInfo(out m_strUsername, out m_strPassword);
            tbxUsername.Text = m_strUsername;
            txbPwd.Text = m_strPassword;
            // Focus plus SelectAll means typing replaces the pre-filled user name.
            tbxUsername.Focus();
            tbxUsername.SelectAll();
        }

        private void btnConfirm_Click(object sender, EventArgs e)
        {
            // An empty user name does nothing and leaves the form open.
            if(tbxUsername.Text.Length==0)
            {
                return;
            }
            
            // Stored info is rewritten only when the name or password differs from what was
            // loaded; with the box unchecked an empty password is stored.
            if(!m_strUsername.Equals(tbxUsername.Text) || !m_strPassword.Equals(txbPwd.Text))
            {
                m_strUsername = tbxUsername.Text;
                if (cbRememberPwd.Checked)
                {
                    m_strPassword = txbPwd.Text;
                }
                else
                {
                    m_strPassword = "";
                }
                CXMUserInfo.WriteUserInfo(m_strUsername, m_strPassword);
            }

            string strCode = string.Empty;
            // The typed password is sent, not the stored one, so the remember-password choice has
            // no effect on this check.
            if (CXMUserAuthentic.IsValidXMUser(m_strUsername, txbPwd.Text, out strCode))
            { 
                m_strKeyCode = strCode;
                
                string strRet = CXMUserAuthentic.XMGetOfflineFilesXmlFromServer(m_strUsername, strCode);
                
                FrmOfflineFiles frmOfflineFiles = new FrmOfflineFiles();
                frmOfflineFiles.CreateHeaders();
                frmOfflineFiles.Show();
                frmOfflineFiles.PaintListView(strRet);
            }
            else
            {
                MessageBox.Show(Resources.XMUserPwdInvalid);
            }
            this.Close();
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        private void tbxUsername_KeyPress(object sender, KeyPressEventArgs e)
        {
            // Shows the input panel on each key press in the user name box so the on-screen
            // keyboard is up while typing.
            SipShowIM(FrmLogin.SIPF_ON);
        }

        private void txbPwd_KeyPress(object sender, KeyPressEventArgs e)
        {
            SipShowIM(FrmLogin.SIPF_ON);
        }

        private void cbRememberPwd_CheckStateChanged(object sender, EventArgs e)
        {
        }
    }
}
