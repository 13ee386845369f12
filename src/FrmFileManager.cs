/*
 * Shows a menu of nine image buttons. Eight of them open a category folder under the application's
 * current path, and the ninth closes the form. The constructor runs the designer setup first. It
 * then loads a normal and a pressed bitmap for each button from the UI folder and stacks the
 * buttons into three rows that fit between the title label and the bottom edge. The web button
 * lists its folder in a FrmListView window; the other seven start fexplore.exe with the folder
 * path, creating the folder first when it is missing. The form keeps all eighteen bitmaps in
 * fields and releases them in its Dispose override.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Diagnostics;
using System.IO;

namespace NorneRo
{
    /// <summary>
    /// The buttons get their size, horizontal position and text from the form's resources in
    /// InitializeComponent. Their vertical position is set afterwards in the constructor, so any
    /// vertical value in the resources is overwritten.
    /// </summary>
    public class FrmFileManager : System.Windows.Forms.Form
    {
        #region 自动生成的成员变量
        /// <summary>
        /// Designer container; it is disposed only on the disposing path of Dispose, after the null
        /// check there.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.Label lblTitle;
        private Button.ImageButton btnWeb;
        private Button.ImageButton btnBook;
        private Button.ImageButton btnImage;
        private Button.ImageButton btnVideo;
        private Button.ImageButton btnAudio;
        private Button.ImageButton btnSoft;
        private Button.ImageButton btnUrl;
        private Button.ImageButton btnOther;
        private Button.ImageButton btnReturn;
        #endregion
        /// <summary>
        /// Normal-state images, loaded from the files ending in _o. They are held in fields so that
        /// Dispose can release them when the form goes away.
        /// </summary>
        private Bitmap bmpBtnWebN;
        private Bitmap bmpBtnBookN;
        private Bitmap bmpBtnImageN;
        private Bitmap bmpBtnVideoN;
        private Bitmap bmpBtnAudioN;
        private Bitmap bmpBtnSoftN;
        private Bitmap bmpBtnUrlN;
        private Bitmap bmpBtnOtherN;
        private Bitmap bmpBtnReturnN;
        /// <summary>
        /// Pressed-state images, loaded from the matching files ending in _s and handed to each
        /// button as ButtonPressedImage.
        /// </summary>
        private Bitmap bmpBtnWebP;
        private Bitmap bmpBtnBookP;
        private Bitmap bmpBtnImageP;
        private Bitmap bmpBtnVideoP;
        private Bitmap bmpBtnAudioP;
        private Bitmap bmpBtnSoftP;
        private Bitmap bmpBtnUrlP;
        private Bitmap bmpBtnOtherP;
        private Bitmap bmpBtnReturnP;

        #region 构造函数
        public FrmFileManager()
        {
            // This call must come first. It creates the buttons and the title label and applies
            // the resource sizes that the layout code below reads, so moving it later would leave
            // every button field null.
            InitializeComponent();

            // Every path in this class is the current path with a relative name appended and no
            // separator added, so GetCurrentPath is expected to end in one. A missing or
            // unreadable image makes the Bitmap constructor throw, and the form is not created.
            string strCurrPath = CXMUserInfo.GetCurrentPath();
            bmpBtnWebN = new Bitmap(strCurrPath + @"UI/btn_web_o.png");
            bmpBtnWebP = new Bitmap(strCurrPath + @"UI/btn_web_s.png");
            btnWeb.ButtonImage = bmpBtnWebN;
            btnWeb.ButtonPressedImage = bmpBtnWebP;
            bmpBtnBookN = new Bitmap(strCurrPath + @"UI/btn_txt_o.png");
            bmpBtnBookP = new Bitmap(strCurrPath + @"UI/btn_txt_s.png");
            btnBook.ButtonImage = bmpBtnBookN;
            btnBook.ButtonPressedImage = bmpBtnBookP;
            bmpBtnImageN = new Bitmap(strCurrPath + @"UI/btn_image_o.png");
            bmpBtnImageP = new Bitmap(strCurrPath + @"UI/btn_image_s.png");
            btnImage.ButtonImage = bmpBtnImageN;
            btnImage.ButtonPressedImage = bmpBtnImageP;
            bmpBtnVideoN = new Bitmap(strCurrPath + @"UI/btn_video_o.png");
            bmpBtnVideoP = new Bitmap(strCurrPath + @"UI/btn_video_s.png");
            btnVideo.ButtonImage = bmpBtnVideoN;
            btnVideo.ButtonPressedImage = bmpBtnVideoP;
            bmpBtnAudioN = new Bitmap(strCurrPath + @"UI/btn_mp3_o.png");
            bmpBtnAudioP = new Bitmap(strCurrPath + @"UI/btn_mp3_s.png");
            btnAudio.ButtonImage = bmpBtnAudioN;
            btnAudio.ButtonPressedImage = bmpBtnAudioP;
            bmpBtnSoftN = new Bitmap(strCurrPath + @"UI/btn_apps_o.png");
            bmpBtnSoftP = new Bitmap(strCurrPath + @"UI/btn_apps_s.png");
            btnSoft.ButtonImage = bmpBtnSoftN;
            btnSoft.ButtonPressedImage = bmpBtnSoftP;
            bmpBtnUrlN = new Bitmap(strCurrPath + @"UI/btn_url_o.png");
            bmpBtnUrlP = new Bitmap(strCurrPath + @"UI/btn_url_s.png");
            btnUrl.ButtonImage = bmpBtnUrlN;
            btnUrl.ButtonPressedImage = bmpBtnUrlP;
            bmpBtnOtherN = new Bitmap(strCurrPath + @"UI/btn_other_o.png");
            bmpBtnOtherP = new Bitmap(strCurrPath + @"UI/btn_other_s.png");
            btnOther.ButtonImage = bmpBtnOtherN;
            btnOther.ButtonPressedImage = bmpBtnOtherP;
            bmpBtnReturnN = new Bitmap(strCurrPath + @"UI/btn_return_o.png");
            bmpBtnReturnP = new Bitmap(strCurrPath + @"UI/btn_return_s.png");
            btnReturn.ButtonImage = bmpBtnReturnN;
            btnReturn.ButtonPressedImage = bmpBtnReturnP;

            // Worked example: a form 320 high, a title ending at 40 and buttons 60 high give
            // nHeight 260 and nGap (260 - 180) / 2 = 40. The bottom row is then placed at 320 - 60
            // - 10 = 250, the middle row at 250 - 60 - 40 = 150 and the top row at 150 - 60 - 40 =
            // 50, just under the title.
            int nHeight = this.Height - lblTitle.Bottom - 20;
            // Three button heights are taken out of the free height and the rest is split into two
            // gaps between the rows. The gap turns negative, and the rows overlap, when the form
            // is shorter than the title plus three buttons plus 20 pixels.
            int nGap = (nHeight - btnWeb.Height * 3) / 2;
            // The bottom row sits 10 pixels above the form's bottom edge. Each row is computed
            // from one height, so the rows line up only while all the buttons share the height of
            // btnWeb.
            btnReturn.Top = this.Height - btnReturn.Height - 10;
            btnOther.Top = this.Height - btnOther.Height - 10;
            btnUrl.Top = this.Height - btnUrl.Height - 10;
            // The middle row is measured from btnReturn's top and the top row from btnSoft's top.
            // The bottom row must therefore be placed first, as it is here.
            btnSoft.Top = btnReturn.Top - btnSoft.Height - nGap;
            btnAudio.Top = btnReturn.Top - btnAudio.Height - nGap;
            btnVideo.Top = btnReturn.Top - btnVideo.Height - nGap;
            btnImage.Top = btnSoft.Top - btnImage.Height - nGap;
            btnBook.Top = btnSoft.Top - btnBook.Height - nGap;
            btnWeb.Top = btnSoft.Top - btnWeb.Height - nGap;
        }       
        #endregion

        #region 按钮事件处理函数

        /// <summary>
        /// Web content is listed inside the application rather than handed to fexplore.exe.
        /// CreateHeaders runs before PaintListView, which fills the list from the folder path.
        /// </summary>
        private void btnWeb_Click(object sender, System.EventArgs e)
        {
            FrmListView frmListview = new FrmListView(FOLDERTYPE.XMEDIAWEB);
            frmListview.CreateHeaders();
            string strFileFullPath = CXMUserInfo.GetCurrentPath();
            strFileFullPath += CXMUserInfo.GetFolderByType(FOLDERTYPE.XMEDIAWEB);//Web文件夹
            //verify if the document exist
            if (!Directory.Exists(strFileFullPath))
            {
                // CreateDirectory also creates any missing parent folders, so PaintListView is
                // always given a folder that exists.
                Directory.CreateDirectory(strFileFullPath);
            }
            frmListview.PaintListView(strFileFullPath);
            frmListview.Show();
        }

        private void btnBook_Click(object sender, System.EventArgs e)
        {
            string strFileFullPath = CXMUserInfo.GetCurrentPath();
            strFileFullPath += CXMUserInfo.GetFolderByType(FOLDERTYPE.XMEDIABOOK);
            //verify if the document exist
            if (!Directory.Exists(strFileFullPath))
            {
                Directory.CreateDirectory(strFileFullPath);
            }
            // Starts the external program with the folder path as its only argument and returns
            // without waiting for it. If the program cannot be started, Process.Start throws out
            // of this handler.
            Process.Start("fexplore.exe", strFileFullPath);
            
        }

        /// <summary>
        /// Follows the same steps as btnBook_Click: build the path, create the folder if it is
        /// missing, then launch fexplore.exe, here for the image folder.
        /// </summary>
        private void btnImage_Click(object sender, System.EventArgs e)
        {
            string strFileFullPath = CXMUserInfo.GetCurrentPath();
            strFileFullPath += CXMUserInfo.GetFolderByType(FOLDERTYPE.XMEDIAIMAGE);
            //verify if the document exist
            if (!Directory.Exists(strFileFullPath))
            {
                Directory.CreateDirectory(strFileFullPath);
            }
            Process.Start("fexplore.exe", strFileFullPath);
        }

        private void btnVideo_Click(object sender, System.EventArgs e)
        {
            string strFileFullPath = CXMUserInfo.GetCurrentPath();
            strFileFullPath += CXMUserInfo.GetFolderByType(FOLDERTYPE.XMEDIAVIDEO);
            //verify if the document exist
            if (!Directory.Exists(strFileFullPath))
            {
                Directory.CreateDirectory(strFileFullPath);
            }
            Process.Start("fexplore.exe", strFileFullPath);
        }

        private void btnAudio_Click(object sender, System.EventArgs e)
        {
            string strFileFullPath = CXMUserInfo.GetCurrentPath();
            strFileFullPath += CXMUserInfo.GetFolderByType(FOLDERTYPE.XMEDIAAUDIO);
            //verify if the document exist
            if (!Directory.Exists(strFileFullPath))
            {
                Directory.CreateDirectory(strFileFullPath);
            }
            Process.Start("fexplore.exe", strFileFullPath);
        }

        /// <summary>
        /// Follows the same steps as btnBook_Click, for the software folder.
        /// </summary>
        private void btnSoft_Click(object sender, System.EventArgs e)
        {
            string strFileFullPath = CXMUserInfo.GetCurrentPath();
            strFileFullPath += CXMUserInfo.GetFolderByType(FOLDERTYPE.XMEDIASOFT);
            //verify if the document exist
            if (!Directory.Exists(strFileFullPath))
            {
                Directory.CreateDirectory(strFileFullPath);
            }
            Process.Start("fexplore.exe", strFileFullPath);
        }

        private void btnUrl_Click(object sender, System.EventArgs e)
        {
            string strFileFullPath = CXMUserInfo.GetCurrentPath();
            strFileFullPath += CXMUserInfo.GetFolderByType(FOLDERTYPE.XMEDIAURL);
            //verify if the document exist
            if (!Directory.Exists(strFileFullPath))
            {
                Directory.CreateDirectory(strFileFullPath);
            }
            Process.Start("fexplore.exe", strFileFullPath);
        }

        private void btnOther_Click(object sender, System.EventArgs e)
        {
            string strFileFullPath = CXMUserInfo.GetCurrentPath();
            strFileFullPath += CXMUserInfo.GetFolderByType(FOLDERTYPE.XMEDIAOTHER);
            //verify if the document exist
            if (!Directory.Exists(strFileFullPath))
            {
                Directory.CreateDirectory(strFileFullPath);
            }
            Process.Start("fexplore.exe", strFileFullPath);
        }

        /// <summary>
        /// Close ends the form. The explicit Dispose then runs the override below, which releases
        /// the button bitmaps.
        /// </summary>
        private void btnReturn_Click(object sender, System.EventArgs e)
        {
            Close();
            Dispose();
        }
        #endregion 按钮事件处理函数

        #region 窗口关闭需要释放的资源，如图片资源
        /// <summary>
        /// Designer components are released only when disposing is true, but the eighteen bitmaps
        /// are released on both paths. Each bitmap is null-checked because the constructor can
        /// throw before all of them are loaded.
        /// </summary>
        protected override void Dispose( bool disposing )
        {
            if( disposing )
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }

            if (null != bmpBtnWebN)
            {
                bmpBtnWebN.Dispose();
            }
            if (null != bmpBtnBookN)
            {
                bmpBtnBookN.Dispose();
            }
            if (null != bmpBtnImageN)
            {
                bmpBtnImageN.Dispose();
            }
            if (null != bmpBtnVideoN)
            {
                bmpBtnVideoN.Dispose();
            }
            if (null != bmpBtnAudioN)
            {
                bmpBtnAudioN.Dispose();
            }
            if (null != bmpBtnSoftN)
            {
                bmpBtnSoftN.Dispose();
            }
            if (null != bmpBtnUrlN)
            {
                bmpBtnUrlN.Dispose();
            }
            if (null != bmpBtnOtherN)
            {
                bmpBtnOtherN.Dispose();
            }
            if (null != bmpBtnReturnN)
            {
                bmpBtnReturnN.Dispose();
            }
            if (null != bmpBtnWebP)
            {
                bmpBtnWebP.Dispose();
            }
            if (null != bmpBtnBookP)
            {
                bmpBtnBookP.Dispose();
            }
            if (null != bmpBtnImageP)
            {
                bmpBtnImageP.Dispose();
            }
            if (null != bmpBtnVideoP)
            {
                bmpBtnVideoP.Dispose();
            }
            if (null != bmpBtnAudioP)
            {
                bmpBtnAudioP.Dispose();
            }
            if (null != bmpBtnSoftP)
            {
                bmpBtnSoftP.Dispose();
            }
            if (null != bmpBtnUrlP)
            {
                bmpBtnUrlP.Dispose();
            }
            if (null != bmpBtnOtherP)
            {
                bmpBtnOtherP.Dispose();
            }
            if (null != bmpBtnReturnP)
            {
                bmpBtnReturnP.Dispose();
            }
            // base.Dispose runs last, after the images have been released, and disposes the child
            // buttons and the label.
            base.Dispose( disposing );
        }
        #endregion

        #region Windows Form Designer generated code
        /// <summary>
        /// Designer-generated code. Sizes, positions and texts come from the form's resources, and
        /// every button gets the same dark background with its text hidden. Each button's Click is
        /// wired to its handler here, so adding a button requires a new line of that kind.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FrmFileManager));
            this.lblTitle = new System.Windows.Forms.Label();
            this.btnReturn = new Button.ImageButton();
            this.btnSoft = new Button.ImageButton();
            this.btnImage = new Button.ImageButton();
            this.btnOther = new Button.ImageButton();
            this.btnUrl = new Button.ImageButton();
            this.btnAudio = new Button.ImageButton();
            this.btnVideo = new Button.ImageButton();
            this.btnBook = new Button.ImageButton();
            this.btnWeb = new Button.ImageButton();
            this.SuspendLayout();
            // 
            // lblTitle
            // 
            resources.ApplyResources(this.lblTitle, "lblTitle");
            this.lblTitle.ForeColor = System.Drawing.Color.White;
            this.lblTitle.Name = "lblTitle";
            // 
            // btnReturn
            // 
            resources.ApplyResources(this.btnReturn, "btnReturn");
            this.btnReturn.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(33)))), ((int)(((byte)(40)))), ((int)(((byte)(41)))));
            this.btnReturn.ForeColor = System.Drawing.Color.White;
            this.btnReturn.Name = "btnReturn";
            this.btnReturn.ShowText = false;
            this.btnReturn.Click += new System.EventHandler(this.btnReturn_Click);
            // 
            // btnSoft
            // 
            resources.ApplyResources(this.btnSoft, "btnSoft");
            this.btnSoft.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(33)))), ((int)(((byte)(40)))), ((int)(((byte)(41)))));
            this.btnSoft.ForeColor = System.Drawing.Color.White;
            this.btnSoft.Name = "btnSoft";
            this.btnSoft.ShowText = false;
            this.btnSoft.Click += new System.EventHandler(this.btnSoft_Click);
            // 
            // btnImage
            // 
            resources.ApplyResources(this.btnImage, "btnImage");
            this.btnImage.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(33)))), ((int)(((byte)(40)))), ((int)(((byte)(41)))));
            this.btnImage.ForeColor = System.Drawing.Color.White;
            this.btnImage.Name = "btnImage";
            this.btnImage.ShowText = false;
            this.btnImage.Click += new System.EventHandler(this.btnImage_Click);
            // 
            // btnOther
            // 
            resources.ApplyResources(this.btnOther, "btnOther");
            this.btnOther.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(33)))), ((int)(((byte)(40)))), ((int)(((byte)(41)))));
            this.btnOther.ForeColor = System.Drawing.Color.White;
            this.btnOther.Name = "btnOther";
            this.btnOther.ShowText = false;
            this.btnOther.Click += new System.EventHandler(this.btnOther_Click);
            // 
            // btnUrl
            // 
            resources.ApplyResources(this.btnUrl, "btnUrl");
            this.btnUrl.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(33)))), ((int)(((byte)(40)))), ((int)(((byte)(41)))));
            this.btnUrl.ForeColor = System.Drawing.Color.White;
            this.btnUrl.Name = "btnUrl";
            this.btnUrl.ShowText = false;
            this.btnUrl.Click += new System.EventHandler(this.btnUrl_Click);
            // 
            // btnAudio
            // 
            resources.ApplyResources(this.btnAudio, "btnAudio");
            this.btnAudio.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(33)))), ((int)(((byte)(40)))), ((int)(((byte)(41)))));
            this.btnAudio.ForeColor = System.Drawing.Color.White;
            this.btnAudio.Name = "btnAudio";
            this.btnAudio.ShowText = false;
            this.btnAudio.Click += new System.EventHandler(this.btnAudio_Click);
            // 
            // btnVideo
            // 
            resources.ApplyResources(this.btnVideo, "btnVideo");
            this.btnVideo.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(33)))), ((int)(((byte)(40)))), ((int)(((byte)(41)))));
            this.btnVideo.ForeColor = System.Drawing.Color.White;
            this.btnVideo.Name = "btnVideo";
            this.btnVideo.ShowText = false;
            this.btnVideo.Click += new System.EventHandler(this.btnVideo_Click);
            // 
            // btnBook
            // 
            resources.ApplyResources(this.btnBook, "btnBook");
            this.btnBook.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(33)))), ((int)(((byte)(40)))), ((int)(((byte)(41)))));
            this.btnBook.ForeColor = System.Drawing.Color.White;
            this.btnBook.Name = "btnBook";
            this.btnBook.ShowText = false;
            this.btnBook.Click += new System.EventHandler(this.btnBook_Click);
            // 
            // btnWeb
            // 
            resources.ApplyResources(this.btnWeb, "btnWeb");
            this.btnWeb.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(33)))), ((int)(((byte)(40)))), ((int)(((byte)(41)))));
            this.btnWeb.ForeColor = System.Drawing.Color.White;
            this.btnWeb.Name = "btnWeb";
            this.btnWeb.ShowText = false;
            this.btnWeb.Click += new System.EventHandler(this.btnWeb_Click);
            // 
            // FrmFileManager
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            resources.ApplyResources(this, "$this");
            this.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(33)))), ((int)(((byte)(40)))), ((int)(((byte)(41)))));
            this.Controls.Add(this.btnReturn);
            this.Controls.Add(this.btnSoft);
            this.Controls.Add(this.btnImage);
            this.Controls.Add(this.btnOther);
            this.Controls.Add(this.btnUrl);
            this.Controls.Add(this.btnAudio);
            this.Controls.Add(this.btnVideo);
            this.Controls.Add(this.btnBook);
            this.Controls.Add(this.btnWeb);
            this.Controls.Add(this.lblTitle);
            this.ForeColor = System.Drawing.Color.White;
            this.Name = "FrmFileManager";
            this.ResumeLayout(false);
        }
        #endregion
    }
}
