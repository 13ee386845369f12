/*
 * Main window whose image buttons open the login, file manager, settings and LAN-transfer screens,
 * launch a download page, or exit. The constructor loads button bitmaps from the UI folder beside
 * the program, lays out a two-by-two grid and queues Initialize on the thread pool. Initialize
 * creates one UDP and two TCP listeners on their own threads and routes their progress events to a
 * shared progress form. XMProgressCall and ShowFrmXMProgress marshal those events onto the UI
 * thread. Closing broadcasts an end message, stops the sockets and aborts the threads.
 */
using System;
using System.Text;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;
using Button;

namespace NorneRo
{
    public class NorneRo : Form
    {
        private System.ComponentModel.IContainer components;

        //按钮类
        private ImageButton btnOfflineFile;
        private ImageButton btnLANFile;
        private ImageButton btnFileManager;
        private ImageButton btnResDownload;

        //按钮默认状态
        public static Bitmap bmpBtnNormal;
        //按钮激活状态
        public static Bitmap bmpBtnPress;

        //按钮设置
        ImageButton btnSet;
        //按钮退出
        ImageButton btnExit;

        /// <summary>
        /// Each *N bitmap becomes a button's ButtonImage and each *P its ButtonPressedImage;
        /// Dispose releases them.
        /// </summary>
        Bitmap btnFileManagerN;
        Bitmap btnFileManagerP;
        Bitmap btnLANFileN;
        Bitmap btnLANFileP;
        Bitmap btnOfflineFileN;
        Bitmap btnOfflineFileP;
        Bitmap btnResDownloadN;
        Bitmap btnResDownloadP;
        
        /// <summary>
        /// Created in the constructor before Initialize is queued, so the progress callbacks wired
        /// there find it. It is shown and hidden between transfers, not recreated.
        /// </summary>
        private FrmXMProgress m_frmProgress;
        
   
        /// <summary>
        /// UDP发送广播信息
        /// </summary>
        private CXMediaUDP xUdp;        
        /// <summary>
        /// 监听收到的信息
        /// </summary>
        private CXMediaTCP xTcp;
        //文件传输
        private CXMediaTCP xFileTcp;
        //创建两个线程
        private Thread udpthread;   //线程用于接收UDP广播
        private Thread tcpthread;
        private Thread fileThread;  //用于文件传输

        #region 技术研究，屏蔽系统默认提示窗口，使用编写的提示窗口
        /// <summary>
        /// True while the CWifi lock is not held. ShowFrmXMProgress flips it, so a repeated show or
        /// hide locks or releases only once.
        /// </summary>
        private bool m_bUnsetWifi;    //判断Wifi是否设置过,true表示未设置
        #endregion
        #region *****************油米广告***************
        YoumiAd.WM.AdControl adControl;

        #endregion

        /// <summary>
        /// Besides the designer components, disposes every bitmap the constructor loaded, including
        /// the two static ones shared by btnSet and btnExit. Each is null-checked in case the
        /// constructor stopped before loading it.
        /// </summary>
        protected override void Dispose( bool disposing )
        {
            if( disposing && (components != null) )
            {
                components.Dispose();
            }
            if (bmpBtnNormal != null)
            {
                bmpBtnNormal.Dispose();
            }
            if (bmpBtnPress != null)
            {
                bmpBtnPress.Dispose();
            }
            if (btnFileManagerN != null)
            {
                btnFileManagerN.Dispose();
            }
            if (btnFileManagerP != null)
            {
                btnFileManagerP.Dispose();
            }
            if (btnLANFileN != null)
            {
                btnLANFileN.Dispose();
            }
            if (btnLANFileP != null)
            {
                btnLANFileP.Dispose();
            }
            if (btnOfflineFileN != null)
            {
                btnOfflineFileN.Dispose();
            }
            if (btnOfflineFileP != null)
            {
                btnOfflineFileP.Dispose();
            }
            if (btnResDownloadN != null)
            {
                btnResDownloadN.Dispose();
            }
            if (btnResDownloadP != null)
            {
                btnResDownloadP.Dispose();
            }
            base.Dispose( disposing );
        }

        /// <summary>
        /// ApplyResources sets each control's resource-driven properties before the colours and
        /// click handlers are set. The constructor later overrides the button positions.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(NorneRo));
            this.btnExit = new Button.ImageButton();
            this.btnSet = new Button.ImageButton();
            this.btnResDownload = new Button.ImageButton();
            this.btnFileManager = new Button.ImageButton();
            this.btnLANFile = new Button.ImageButton();
            this.btnOfflineFile = new Button.ImageButton();
            this.SuspendLayout();
            // 
            // btnExit
            // 
            resources.ApplyResources(this.btnExit, "btnExit");
            this.btnExit.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(33)))), ((int)(((byte)(40)))), ((int)(((byte)(41)))));
            this.btnExit.ForeColor = System.Drawing.Color.White;
            this.btnExit.MultiLine = false;
            this.btnExit.Name = "btnExit";
            this.btnExit.ShowFrame = false;
            this.btnExit.ShowText = true;
            this.btnExit.Click += new System.EventHandler(this.btnExit_Click);
            // 
            // btnSet
            // 
            resources.ApplyResources(this.btnSet, "btnSet");
            this.btnSet.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(33)))), ((int)(((byte)(40)))), ((int)(((byte)(41)))));
            this.btnSet.ForeColor = System.Drawing.Color.White;
            this.btnSet.MultiLine = false;
            this.btnSet.Name = "btnSet";
            this.btnSet.ShowFrame = false;
            this.btnSet.ShowText = true;
            this.btnSet.TabStop = false;
            this.btnSet.Click += new System.EventHandler(this.btnSet_Click);
            // 
            // btnResDownload
            // 
            resources.ApplyResources(this.btnResDownload, "btnResDownload");
            this.btnResDownload.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(33)))), ((int)(((byte)(40)))), ((int)(((byte)(41)))));
            this.btnResDownload.ForeColor = System.Drawing.Color.White;
            this.btnResDownload.MultiLine = false;
            this.btnResDownload.Name = "btnResDownload";
            this.btnResDownload.ShowFrame = false;
            this.btnResDownload.ShowText = false;
            this.btnResDownload.Click += new System.EventHandler(this.btnResDownload_Click);
            // 
            // btnFileManager
            // 
            resources.ApplyResources(this.btnFileManager, "btnFileManager");
            this.btnFileManager.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(33)))), ((int)(((byte)(40)))), ((int)(((byte)(41)))));
            this.btnFileManager.ForeColor = System.Drawing.Color.White;
            this.btnFileManager.MultiLine = false;
            this.btnFileManager.Name = "btnFileManager";
            this.btnFileManager.ShowFrame = false;
            this.btnFileManager.ShowText = false;
            this.btnFileManager.Click += new System.EventHandler(this.btnFileManager_Click);
            // 
            // btnLANFile
            // 
            resources.ApplyResources(this.btnLANFile, "btnLANFile");
            this.btnLANFile.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(33)))), ((int)(((byte)(40)))), ((int)(((byte)(41)))));
            this.btnLANFile.ForeColor = System.Drawing.Color.White;
            this.btnLANFile.MultiLine = false;
            this.btnLANFile.Name = "btnLANFile";
            this.btnLANFile.ShowFrame = false;
            this.btnLANFile.ShowText = false;
            this.btnLANFile.Click += new System.EventHandler(this.btnLANFile_Click);
            // 
            // btnOfflineFile
            // 
            resources.ApplyResources(this.btnOfflineFile, "btnOfflineFile");
            this.btnOfflineFile.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(33)))), ((int)(((byte)(40)))), ((int)(((byte)(41)))));
            this.btnOfflineFile.ForeColor = System.Drawing.Color.White;
            this.btnOfflineFile.MultiLine = false;
            this.btnOfflineFile.Name = "btnOfflineFile";
            this.btnOfflineFile.ShowFrame = false;
            this.btnOfflineFile.ShowText = false;
            this.btnOfflineFile.Click += new System.EventHandler(this.btnOfflineFile_Click);
            // 
            // NorneRo
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            resources.ApplyResources(this, "$this");
            this.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(33)))), ((int)(((byte)(40)))), ((int)(((byte)(41)))));
            this.Controls.Add(this.btnExit);
            this.Controls.Add(this.btnSet);
            this.Controls.Add(this.btnResDownload);
            this.Controls.Add(this.btnFileManager);
            this.Controls.Add(this.btnLANFile);
            this.Controls.Add(this.btnOfflineFile);
            this.Name = "NorneRo";
            this.Closing += new System.ComponentModel.CancelEventHandler(this.NorneRo_Closing);
            this.ResumeLayout(false);

        }


        /// <summary>
        /// 编写成窗体类
        /// </summary>
        public NorneRo()
        {
            //
            // Windows 窗体设计器支持所必需的
            //
            InitializeComponent();

            // Starts with WiFi not locked. Each bitmap path below is the program directory plus
            // UI/...; a missing image makes the Bitmap constructor throw out of this constructor.
            m_bUnsetWifi = true;

            //按钮初始化为图片背景
            //btnFileManager
            String strCurPath=CXMUserInfo.GetCurrentPath();
            btnFileManagerN=new Bitmap(strCurPath+@"UI/btn_fmanager.png");
            btnFileManagerP=new Bitmap(strCurPath+@"UI/btn_fmanager_s.png");

            btnFileManager.ButtonImage=btnFileManagerN;
            btnFileManager.ButtonPressedImage =btnFileManagerP;

            btnOfflineFileN=new Bitmap(strCurPath+@"UI/btn_OD.png");
            btnOfflineFileP=new Bitmap(strCurPath+@"UI/btn_OD_s.png");
            btnOfflineFile.ButtonImage=btnOfflineFileN;
            btnOfflineFile.ButtonPressedImage =btnOfflineFileP;

            btnResDownloadN=new Bitmap(strCurPath+@"UI/btn_download.png");
            // The download button uses the same image for its normal and pressed states.
            btnResDownloadP=new Bitmap(strCurPath+@"UI/btn_download.png");
            btnResDownload.ButtonImage =btnResDownloadN;
            btnResDownload.ButtonPressedImage =btnResDownloadP;

            btnLANFileN=new Bitmap(strCurPath+@"UI/btn_BM.png");
            btnLANFileP=new Bitmap(strCurPath+@"UI/btn_BM_s.png");
            btnLANFile.ButtonImage=btnLANFileN;
            btnLANFile.ButtonPressedImage =btnLANFileP;

            // Centres two columns 10 pixels apart, using btnFileManager's width for both rows. A
            // 240-pixel form with 100-pixel buttons gives left edges 15 and 125.
            btnFileManager.Left =(this.Width-btnFileManager .Width*2-10)/2;
            btnOfflineFile.Left =btnFileManager.Right+10;
            btnResDownload.Left =(this.Width-btnFileManager.Width*2-10)/2;
            btnLANFile.Left=btnResDownload.Right+10;

            btnResDownload.Top =btnFileManager.Bottom+10;
            btnLANFile.Top=btnResDownload.Top;
            
            bmpBtnNormal =new Bitmap (strCurPath +@"UI/btn_o.png");
            bmpBtnPress =new Bitmap (strCurPath +@"UI/btn_s.png");
            btnSet.ButtonImage =bmpBtnNormal;
            btnSet.ButtonPressedImage =bmpBtnPress;
            btnSet.Left=20;
            // Settings sits bottom-left and Exit bottom-right, each 20 pixels from the edges. Exit
            // is placed from the primary screen width, not the form width.
            btnSet.Top=this.Height -btnSet.Height-20;

            btnExit.ButtonImage =bmpBtnNormal;
            btnExit.ButtonPressedImage =bmpBtnPress;
            btnExit.Left=Screen.PrimaryScreen.Bounds.Width-btnExit.Width -20;
            btnExit.Top=this.Height -btnExit.Height -20;
            

            
            m_frmProgress=new FrmXMProgress();
            // Network setup runs on a pool thread so the form can appear without waiting. The
            // listener and thread fields it sets may still be null when the form closes.
            ThreadPool.QueueUserWorkItem(Initialize);
            //广告

            try
            {
                // Any failure while setting up the ad is ignored, and the form then shows without
                // it.
                YoumiAd.WM.Net.AdManager.SetAppInfo("YOUR_APP_ID","YOUR_APP_SECRET",false,30000);
                adControl=new YoumiAd.WM.AdControl();
                
                this.Controls.Add(adControl);
                adControl.ForeColor=System.Drawing.Color.White;
                adControl.BackColor=System.Drawing.Color.FromArgb(33,40,41);
                int nHeight=40;//广告高度
                adControl.Size=new System.Drawing.Size(Screen.PrimaryScreen.Bounds.Width,nHeight);
                // The 40-pixel ad strip spans the screen width, 15 pixels below the second button
                // row.
                adControl.Location=new Point(0,btnResDownload.Bottom +15);//广告位置
            }
            catch
            {
            }           
        }



        /// <summary>
        ///声明下界面初始化物件，多线程加载
        /// </summary>
        /// <param name="obj"></param>
        private void Initialize(object obj)
        {
            //创建UDP监听
            xUdp =new CXMediaUDP(CXMDefs.nInport,CXMDefs.nOutPort);
            // Runs on a pool thread. The event handlers are attached before the listener threads
            // start, so events raised as soon as a listener runs reach this form. Only after the
            // threads start does it broadcast the scan, check WiFi and optionally update.
            xTcp=new CXMediaTCP(CXMDefs.nOutPort);
            xFileTcp = new CXMediaTCP(CXMDefs.nFilePort);
            //执行线程发送广播信息
            udpthread =new Thread(new ThreadStart(xUdp.XMUDPListen ));            
            //启动线程监听连接主机的传来的信息
            tcpthread =new Thread (new ThreadStart(xTcp.XMTCPListen));            
            fileThread = new Thread(new ThreadStart(xFileTcp.XMTCPListen));//用于文件传输
            // Background threads, so a form closed before they start does not keep the process.
            udpthread.IsBackground = true;
            tcpthread.IsBackground = true;
            fileThread.IsBackground = true;
            //公共事件，进度栏修改
            xTcp.OnXMSetProgress+=new CXMediaTCP.DXMSetProgress (XMProgressCall);
            xTcp.OnShowFrmXMProgress+=new CXMediaTCP.DShowFrmXMProgress (ShowFrmXMProgress);
            xFileTcp.OnXMSetProgress+=new CXMediaTCP.DXMSetProgress (XMProgressCall);
            xFileTcp.OnShowFrmXMProgress+=new CXMediaTCP.DShowFrmXMProgress (ShowFrmXMProgress);
            // Static reference to this form, shared by every CXMediaTCP instance.
            CXMediaTCP.frmMain=this;  //获取该窗体，以在回调函数中简单调用


            udpthread.Start();
            tcpthread.Start();
            fileThread.Start();

            

            //程序启动即扫描查找机器是否可执行电脑无线互传
            String tmpMsg =CXMediaUDP .GetUDPGeneralMsg ();
            CXMediaUDP.XMUDPSend (CXMDefs.nInport,tmpMsg);   //发送广播扫描(本机接受到扫描本机程序启动时)

            //自动检查WIFI是否连接
            if (!CXMInvokeDll.XMXMCheckWiFiStatus())
            {                
                // This message box is raised from the pool thread, not from the UI thread.
                MessageBox.Show(Properties.Resources.ResourceManager.GetString("XMUnConnectWiFi"));//尚未连接到WiFi，请连接！
            }
            //禁用本地WiFi对应的MSG消息，可以屏蔽系统的WiFi提示！
            CXMInvokeDll.XMStopMsgIntercept();

            //启动时自动更新
            if (CXMUserInfo.XMIsAutoUpdate())
            {
                // Runs when update.xml is missing or holds anything other than the exact text
                // "false".
                CXMUpdate.XMAutoUpdate();
            }
        }

        /// <summary>
        /// 离线文件管理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnOfflineFile_Click(object sender, EventArgs e)
        {
            FrmLogin frmMainLogin=new FrmLogin ();
            // Modal: the main form waits until the login window closes.
            frmMainLogin.ShowDialog ();
        }

        /// <summary>
        /// 局域网文件互传
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnLANFile_Click(object sender, EventArgs e)
        {
            //首先判断WiFi无线网络连接情况

            if (!CXMInvokeDll.XMXMCheckWiFiStatus())
            {
                MessageBox.Show(Properties.Resources.ResourceManager.GetString("XMUnConnectWiFi"));//尚未连接到WiFi，请连接！
            }
            else
            {
                //提示信息
                FrmLANTips frmTips=new FrmLANTips ();
                // The tips window is non-modal, and the same general scan message used at startup
                // is broadcast again right after it opens.
                frmTips.Show ();

                //在发送
                String tmpMsg =CXMediaUDP .GetUDPGeneralMsg ();
                CXMediaUDP.XMUDPSend (CXMDefs.nInport,tmpMsg);   //发送广播扫描(本机接受到扫描本机程序启动时)

            }            
        }
        

        /// <summary>
        /// 文件浏览面板
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnFileManager_Click(object sender, EventArgs e)
        {
            FrmFileManager frmManager=new FrmFileManager ();
            // Non-modal, and a new window is created on each click, so several can be open at
            // once.
            frmManager.Show ();
        }

        /// <summary>
        /// 将来版本实现对系统的设置相关
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnSet_Click(object sender, EventArgs e)
        {
            FrmSet frmSet=new FrmSet ();
            frmSet.ShowDialog ();
        }

        /// <summary>
        /// 退出窗体
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnExit_Click(object sender, EventArgs e)
        {
            //退出系统
            if (m_frmProgress !=null)
            {
                // The progress form closes first. Closing the main form then raises Closing, which
                // runs NorneRo_Closing.
                m_frmProgress.Close ();
            }
            this.Close();                 
            GC.Collect();
        }

        /// <summary>
        /// 进度call.
        /// </summary>
        public void  XMProgressCall(String strText)
        {
            if (this .InvokeRequired )
            {
                CXMediaTCP.DXMSetProgress dsp=new CXMediaTCP.DXMSetProgress (XMProgressCall);
                // Invoke blocks the calling listener thread until the UI thread has run this
                // method again. On that pass InvokeRequired is false, and the else branch sets the
                // label.
                this.Invoke (dsp,new Object[]{strText} );
            }
            else
            {
                m_frmProgress.XMSetlblProgressText (strText);
            }
        }

        /// <summary>
        /// 显示进度窗体
        /// </summary>
        /// <param name="bShow">显示进度条</param>
        public void ShowFrmXMProgress(Boolean bShow)
        {
            if (this .InvokeRequired )
            {
                CXMediaTCP.DShowFrmXMProgress dsp=new CXMediaTCP.DShowFrmXMProgress(ShowFrmXMProgress);
                // BeginInvoke returns at once, so unlike XMProgressCall the listener does not wait
                // for the form to be shown or hidden.
                this.BeginInvoke (dsp,new Object[] {bShow });
            }
            else
            {
                if (bShow)//显示的静态退度表
                {                    
                    m_frmProgress.Show ();
                    m_frmProgress.TopMost =true;

                    //屏蔽WiFi消息设置
                    if (m_bUnsetWifi)
                    {
                        m_bUnsetWifi=false;
                        CWifi.XMLockWifiStatus ();  //锁定WiFi[在互传的过程中]
                    }
                }
                else
                {
                    m_frmProgress .Hide ();
                    // Clearing the cancel flag on hide lets the next transfer start uncancelled
                    // even if the last one was cancelled.
                    m_frmProgress.BCancel =false;

                    //解除屏蔽以前提示
                    if (!m_bUnsetWifi)
                    {
                        m_bUnsetWifi=true;                        
                        CWifi .XMReleaseWifiStatus ();//解除WiFi锁定(在互传完毕后)
                    }
                }
            }
        }
        /// <summary>
        /// 判断进度条是否已经取消
        /// </summary>
        /// <returns></returns>
        public bool IsXMCanceledProgress()
        {
            // Reads the flag held by the progress form; it stays set until
            // ShowFrmXMProgress(false) clears it.
            return m_frmProgress.BCancel ;
        }

        #region 修改点，关闭进程
        /// <summary>
        /// 发送信息-2 表示结束接收信息
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void NorneRo_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            //关闭接收文件，否则关闭程序时，会有提示无线网络
            //程序退出再次发送退出信息
            
            try {
                // The listeners are null-checked because Initialize runs on a pool thread and may
                // not have created them yet. Any exception skips the remaining steps, and the form
                // still closes because the event is not cancelled.
                CXMediaUDP.XMUDPSend(CXMDefs.nInport, "alnetia6618|-2");
                if (xUdp != null) {
                    xUdp.StopXMSocket();
                }
                if (xTcp != null) {
                    xTcp.StopXMSocket();
                }
                if (xFileTcp != null) {
                    xFileTcp.StopXMSocket();
                }
                //关闭线程
                udpthread .Abort ();
                // Abort comes after the socket stops above. If Initialize has not yet created the
                // threads, Abort throws and the catch ends shutdown here.
                tcpthread .Abort ();
                fileThread .Abort ();
            } catch { 
                //非正常退出
            }

        }
        #endregion
        #region WAP网址
        /// <summary>
        /// 资源下载
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnResDownload_Click(object sender, EventArgs e)
        {
            //打开WAP网址
            //WAP地址
            System.Diagnostics.Process.Start("http://market.example/wapsoft/market/cn/wm.htm", "");
        }

        #endregion

    }
}
