/*
 * A dark-themed list form that shows the files of one media folder. For the web type it instead
 * shows one row per subfolder, built from that folder's XML article, and writes the article out
 * once as an HTML page. CreateHeaders adds two columns and PaintListView fills the rows from a
 * root path. Each row's Tag holds the file path that Open, item activation and Delete act on.
 * Changing the selection swaps colours so that chosen rows show light on dark.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Diagnostics;
using System.IO;
using System.Xml;


namespace NorneRo
{
	public class FrmListView : Form
	{

		private MainMenu mainMenu1;
		private MenuItem menuReturn;
		private ListView lvFileManager;
		/// <summary>
		/// Decides both how PaintListView reads the root and which icon file rows get.
		/// </summary>
		private FOLDERTYPE m_nFoldType;
		private MenuItem menuOperate;
		private MenuItem menuDelete;
		private MenuItem menuOpen;
		private ContextMenu contextMenu;
		private System.ComponentModel.IContainer components;		//必需的设计器变量。
		private ImageList imageList;
		public FrmListView()
		{			
			InitializeComponent();
			// Only this constructor fills the context menu; m_nFoldType keeps its default,
			// XMEDIAWEB, so painting takes the web-folder branch.
			contextMenu.MenuItems.Add(this.menuOpen);
			contextMenu.MenuItems.Add(this.menuDelete);
		}

		public FrmListView(FOLDERTYPE nFoldType)
		{
			m_nFoldType = nFoldType;
			InitializeComponent();
		}
		/// <summary>
		/// Maps a folder type to an index into the eight icons loaded into imageList; types without
		/// a case, such as XMEDIAUSER or XMEDIATMP, share index 2 with XMEDIAOTHER.
		/// </summary>
		protected int GetListIconIndex(FOLDERTYPE nFoldType)
		{
			int nResult = 2;
			switch (nFoldType)
			{
				case FOLDERTYPE.XMEDIAAUDIO:
					nResult = 0;
					break;
				case FOLDERTYPE.XMEDIAIMAGE:
					nResult = 1;
					break;
				case FOLDERTYPE.XMEDIAOTHER:
					nResult = 2;
					break;
				case FOLDERTYPE.XMEDIASOFT:
					nResult = 3;
					break;
				case FOLDERTYPE.XMEDIABOOK:
					nResult = 4;
					break;
				case FOLDERTYPE.XMEDIAURL:
					nResult = 5;
					break;
				case FOLDERTYPE.XMEDIAVIDEO:
					nResult = 6;
					break;
				case FOLDERTYPE.XMEDIAWEB:
					nResult = 7;
					break;
			}
			return nResult;
		}
		public void CreateHeaders()
		{//创建表头
			ColumnHeader Header_one;
			Header_one=new ColumnHeader();
			Header_one.Text="file";
			// The first column is only 2 pixels wide, so rows show the info text; the second
			// column spans the screen width minus 5.
			Header_one.Width=2;
			this.lvFileManager.Columns.Add(Header_one);
			Header_one=new ColumnHeader();
			Header_one.Text="info";
			Header_one.Width=Screen.PrimaryScreen.Bounds.Width-5;
			this.lvFileManager.Columns.Add(Header_one);
		}
		public void PaintListView(string strroot)
		{			
			// An empty root leaves the current rows untouched.
			if(strroot.CompareTo("")==0)
				return;
			try
			{		
				// The old rows are cleared before any directory is read, so an error part way
				// through leaves a partial list.
				lvFileManager.Items.Clear();
				ListViewItem Lstitem;
				ListViewItem.ListViewSubItem subItem;
				DirectoryInfo rootDir = new DirectoryInfo(strroot);

				if (FOLDERTYPE.XMEDIAWEB==m_nFoldType)
				{
					DirectoryInfo[] dirs = rootDir.GetDirectories();
					lvFileManager.BeginUpdate();
					foreach (DirectoryInfo dir in dirs)
					{//文件夹图片处理
						Lstitem=new ListViewItem();
						// A subfolder with no XML file gets no row; when there are several, only
						// the first returned is used.
						FileInfo[] xmlFiles = dir.GetFiles("*.xml");
						if (xmlFiles.Length > 0)
						{
							string strFile = xmlFiles[0].FullName;
							XmlDocument doc = new XmlDocument();
							// With no resolver, loading does not fetch any external resources the
							// XML refers to.
							doc.XmlResolver = null;
							doc.Load(strFile);
							XmlNode titleNode;
							titleNode = doc.SelectSingleNode("root/title");
							XmlNode bodyNode;
							bodyNode = doc.SelectSingleNode("root/body");
							string strDst;
							strDst = strFile;
							// The page sits beside the XML with the extension swapped, e.g.
							// "d\a.xml" becomes "d\a.html".
							int n = strDst.LastIndexOf('.');
							strDst = strDst.Substring(0, n);
							strDst += ".html";

							// An existing page is reused as is, so later edits to the XML do not
							// reach it.
							if (!File.Exists(strDst))
							{
								StreamWriter sw = new StreamWriter(strDst, false, System.Text.Encoding.UTF8);
								sw.WriteLine("<!DOCTYPE html PUBLIC \"-//W3C//DTD XHTML 1.0 Transitional//EN\" \"http://www.w3.org/TR/xhtml1/DTD/xhtml1-transitional.dtd\">");
								sw.WriteLine("<html xmlns=\"http://www.w3.org/1999/xhtml\">");
								sw.WriteLine("<head>");
								sw.WriteLine("<meta http-equiv=\"Content-Type\" content=\"text/html; charset=utf-8\" />");
								sw.Write("<title>");
								if (titleNode != null)
									sw.Write(titleNode.InnerText);
								sw.WriteLine("</title>");
								sw.WriteLine("<style type=\"text/css\"></style>");
								sw.WriteLine("</head>");
								sw.WriteLine("<body>");
								sw.Write("<h4 align=\"center\" style=\"color:#03005C\">");
								if (titleNode != null)
									sw.Write(titleNode.InnerText);
								sw.WriteLine("</h4>");
								sw.Flush();
								sw.Write("<p>");
								if (bodyNode != null)
								{
									// The body text goes into the page without any escaping.
									sw.Write(bodyNode.InnerText);
									sw.Flush();
								}
								sw.WriteLine("</p>");
								// Images are referenced by bare name, so the page only finds them
								// while it stays in the same folder.
								FileInfo[] images = dir.GetFiles("*.jpg");
								foreach (FileInfo image in images)
								{
									sw.Write("<p align=\"center\"><img src=\"");
									sw.Write(image.Name);
									sw.WriteLine("\" /></p>");
								}
								sw.WriteLine("</body>");
								sw.WriteLine("</html>");
								sw.Flush();
								sw.Close();
							}

							Lstitem.Text = string.Empty;
							// Opening or activating this row launches the generated HTML page, not
							// the XML.
							Lstitem.Tag = strDst;//取路径并传入...html

							subItem=new ListViewItem.ListViewSubItem();

							if (titleNode!= null)
								subItem.Text = titleNode.InnerText;

							Lstitem.SubItems.Add(subItem);
							lvFileManager.Items.Add(Lstitem);
						}
					}

					lvFileManager.EndUpdate();
				}
				else
				{
					FileInfo[] files = rootDir.GetFiles();
					lvFileManager.BeginUpdate();
					foreach (FileInfo fi in files)
					{
						Lstitem = new ListViewItem();
						Lstitem.Text = fi.Name;
						// Every file row gets the same icon, chosen by folder type and not by the
						// file itself.
						Lstitem.ImageIndex = GetListIconIndex(m_nFoldType);
						Lstitem.Tag = fi.FullName; //XMFullPath
						subItem = new ListViewItem.ListViewSubItem();
						// The size text comes from CXMediaTCP.XMFileSize2String and the date from
						// LastWriteTime.
						subItem.Text = string.Format("Name:{0},Size:{1},Date:{2}", fi.Name, CXMediaTCP.XMFileSize2String(fi.Length), fi.LastWriteTime.ToString());
						Lstitem.SubItems.Add(subItem);
						lvFileManager.Items.Add(Lstitem);
					}
					lvFileManager.EndUpdate();
				}
			}
			catch(Exception err)
			{
				// Any failure, such as a missing root or unreadable XML, is only shown.
				MessageBox.Show("Err:"+err.Message);
			}
		}


		private void menuReturn_Click(object sender, System.EventArgs e)
		{
			this.Close();
			this.Dispose();
		}

		private void lvFileManager_ItemCheck(object sender, System.Windows.Forms.ItemCheckEventArgs e)
		{
			ListView FMBack=(ListView)sender;
			foreach(ListViewItem lstitem in FMBack.Items)
			{
				if (lstitem.Selected==true)
				{
					lstitem.BackColor = Color.White;
					lstitem.ForeColor=Color.FromArgb(33, 40, 41);
				}
				lvFileManager.Refresh() ;
			}
		}

		private void menuDelete_Click(object sender, System.EventArgs e)
		{
			for (int i = 0; i < lvFileManager.Items.Count; ++i)
			{
				ListViewItem lvItem = lvFileManager.Items[i];
				if(lvItem.Selected) //删除选中的文件
				{
					File.Delete((string)lvItem.Tag);  //XMFullPath
					lvFileManager.Items.RemoveAt(i);
					// Stepping back keeps the row that moved into position i from being skipped:
					// deleting row 1 of 3 shifts row 2 into slot 1, which is then checked next.
					--i;
				}
			}
			lvFileManager.Refresh() ;
		}


		private void lvFileManager_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			ListView FMBack=(ListView)sender;
			foreach(ListViewItem lstitem in FMBack.Items)
			{ 
				// Selected rows turn white with dark text; all others get the list's own dark
				// scheme from InitializeComponent.
				if (lstitem.Selected==true)
				{
					lstitem.BackColor=Color.White;
					lstitem.ForeColor=Color.FromArgb(33, 40, 41);
				}
				else
				{
					lstitem.BackColor=Color.FromArgb(33, 40, 41);
					lstitem.ForeColor=Color.White;
				}
			}
			this.lvFileManager.Refresh() ;
		}

		private void menuOpen_Click(object sender, System.EventArgs e)
		{
			//启动文件
			for (int i = 0; i < lvFileManager.Items.Count; ++i)
			{
				ListViewItem lvItem = lvFileManager.Items[i];
				if(lvItem.Selected)
				{
					String fullPath;
					fullPath= (string)lvItem.Tag;   //XMFullPath
					// Each selected row's path is handed to the shell, which opens it with its
					// associated program.
					Process.Start(fullPath, "");
				}
			}
		}

		private void lvFileManager_ItemActivate(object sender, System.EventArgs e)
		{
			ListView FMBack=(ListView)sender;
			// Activation launches every selected row, not only the one that was activated.
			ListView.SelectedIndexCollection itemIndices = FMBack.SelectedIndices;
			for (int i = 0; i < itemIndices.Count; i++)
			{
				String strFullPath=(string)FMBack.Items[itemIndices[i]].Tag;  //XMFullPath
				Process.Start(strFullPath, "");
			}
		}
		/// <summary>
		/// 清理所有正在使用的资源。
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			// InitializeComponent never assigns components, so the image list is released here
			// directly.
			if(this.imageList != null)
			{
				this.imageList.Dispose();
			}
			base.Dispose( disposing );
		}
		#region Windows 窗体设计器生成的代码
		/// <summary>
		/// 设计器支持所需的方法 - 不要使用代码编辑器修改
		/// 此方法的内容。
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FrmListView));
			mainMenu1 = new System.Windows.Forms.MainMenu();
			menuReturn = new System.Windows.Forms.MenuItem();
			menuOperate = new System.Windows.Forms.MenuItem();
			menuDelete = new System.Windows.Forms.MenuItem();
			menuOpen = new System.Windows.Forms.MenuItem();
			contextMenu = new System.Windows.Forms.ContextMenu();
			lvFileManager = new System.Windows.Forms.ListView();
			imageList = new System.Windows.Forms.ImageList();
			SuspendLayout();
			mainMenu1.MenuItems.Add(menuReturn);
			mainMenu1.MenuItems.Add(menuOperate);
			resources.ApplyResources(menuReturn, "menuReturn");
			menuReturn.Click += new System.EventHandler(this.menuReturn_Click);
			resources.ApplyResources(menuOperate, "menuOperate");
			menuOperate.MenuItems.Add(menuDelete);
			menuOperate.MenuItems.Add(menuOpen);
			resources.ApplyResources(menuDelete, "menuDelete");
			menuDelete.Click += new System.EventHandler(this.menuDelete_Click);
			resources.ApplyResources(menuOpen, "menuOpen");
			menuOpen.Click += new System.EventHandler(this.menuOpen_Click);
	
			resources.ApplyResources(lvFileManager, "lvFileManager");
			lvFileManager.BackColor = System.Drawing.Color.FromArgb(((System.Byte)(33)), ((System.Byte)(40)), ((System.Byte)(41)));
			lvFileManager.ForeColor = System.Drawing.Color.White;
			lvFileManager.FullRowSelect = true;
			lvFileManager.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.None;
			lvFileManager.LargeImageList = imageList;
			lvFileManager.Name = "lvFileManager";
			lvFileManager.SmallImageList = imageList;
			lvFileManager.TabStop = false;
			lvFileManager.View = System.Windows.Forms.View.Details;
			lvFileManager.ItemActivate += new System.EventHandler(this.lvFileManager_ItemActivate);
			lvFileManager.SelectedIndexChanged += new System.EventHandler(this.lvFileManager_SelectedIndexChanged);
			resources.ApplyResources(imageList, "imageList");
			imageList.Images.Clear();
			imageList.Images.Add(((System.Drawing.Icon)(resources.GetObject("resource"))));
			imageList.Images.Add(((System.Drawing.Icon)(resources.GetObject("resource1"))));
			imageList.Images.Add(((System.Drawing.Icon)(resources.GetObject("resource2"))));
			imageList.Images.Add(((System.Drawing.Icon)(resources.GetObject("resource3"))));
			imageList.Images.Add(((System.Drawing.Icon)(resources.GetObject("resource4"))));
			imageList.Images.Add(((System.Drawing.Icon)(resources.GetObject("resource5"))));
			imageList.Images.Add(((System.Drawing.Icon)(resources.GetObject("resource6"))));
			imageList.Images.Add(((System.Drawing.Icon)(resources.GetObject("resource7"))));
			AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
			AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
			resources.ApplyResources(this, "$this");
			Controls.Add(lvFileManager);
			Menu = mainMenu1;
			Name = "FrmListView";
			ResumeLayout(false);

		}
		#endregion
	}
}
