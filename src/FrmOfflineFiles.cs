/*
 * Shows offline files described by an XML string in a list and lets the user download the selected
 * ones or cancel all of them on the server. A caller sets up the columns with CreateHeaders and
 * then fills the list with PaintListView. PaintListView parses each file element into an
 * OFFLINEFILEINFO, keeps it in listItems and attaches it to its row's Tag. The download menu reads
 * the selected rows' Tags back. The delete menu empties the list only after the server confirms.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace NorneRo
{
	public class FrmOfflineFiles : Form
	{
		private System.ComponentModel.IContainer components;
		private MainMenu mainMenu1;

		private ListView lvFiles;
		private MenuItem menuReturn;
		private MenuItem menuOperate;
		private MenuItem menuDownload;
		private MenuItem menuDelete;
		/// <summary>
		/// Parsed file records in XML order, cleared along with the list view on each repaint and
		/// after a successful delete.
		/// </summary>
		private List<OFFLINEFILEINFO> listItems;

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
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FrmOfflineFiles));
			this.mainMenu1 = new System.Windows.Forms.MainMenu();
			this.menuReturn = new System.Windows.Forms.MenuItem();
			this.menuOperate = new System.Windows.Forms.MenuItem();
			this.menuDownload = new System.Windows.Forms.MenuItem();
			this.menuDelete = new System.Windows.Forms.MenuItem();
			this.lvFiles = new System.Windows.Forms.ListView();
			this.SuspendLayout();
			// 
			// mainMenu1
			// 
			this.mainMenu1.MenuItems.Add(this.menuReturn);
			this.mainMenu1.MenuItems.Add(this.menuOperate);
			// 
			// menuReturn
			// 
			resources.ApplyResources(this.menuReturn, "menuReturn");
			this.menuReturn.Click += new System.EventHandler(this.menuReturn_Click);
			// 
			// menuOperate
			// 
			resources.ApplyResources(this.menuOperate, "menuOperate");
			this.menuOperate.MenuItems.Add(this.menuDownload);
			this.menuOperate.MenuItems.Add(this.menuDelete);
			// 
			// menuDownload
			// 
			resources.ApplyResources(this.menuDownload, "menuDownload");
			this.menuDownload.Click += new System.EventHandler(this.menuDownload_Click);
			// 
			// menuDelete
			// 
			resources.ApplyResources(this.menuDelete, "menuDelete");
			this.menuDelete.Click += new System.EventHandler(this.menuDelete_Click);
			// 
			// lvFiles
			// 
			resources.ApplyResources(this.lvFiles, "lvFiles");
			this.lvFiles.BackColor = System.Drawing.Color.FromArgb(((System.Int32)(((System.Byte)(33)))), ((System.Int32)(((System.Byte)(40)))), ((System.Int32)(((System.Byte)(41)))));
			this.lvFiles.ForeColor = System.Drawing.Color.White;
			this.lvFiles.FullRowSelect = true;
			this.lvFiles.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.None;
			this.lvFiles.Name = "lvFiles";
			this.lvFiles.View = System.Windows.Forms.View.Details;
			// 
			// FrmOfflineFiles
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
			resources.ApplyResources(this, "$this");
			this.BackColor = System.Drawing.Color.FromArgb(((System.Int32)(((System.Byte)(33)))), ((System.Int32)(((System.Byte)(40)))), ((System.Int32)(((System.Byte)(41)))));
			this.Controls.Add(this.lvFiles);
			this.Menu = this.mainMenu1;
			this.Name = "FrmOfflineFiles";
			this.ResumeLayout(false);
		}

		public FrmOfflineFiles()
		{
			InitializeComponent();
			listItems = new List<OFFLINEFILEINFO>();
		}

		#region 创建ListView
		/// <summary>
		/// Adds title, size and time columns in the same order as each row's text and two subitems
		/// in PaintListView; each call appends three more columns.
		/// </summary>
		public void CreateHeaders()
		{
			ColumnHeader col;

			col = new ColumnHeader();
			col.Text = "title";
			col.Width = 120;
			lvFiles.Columns.Add(col);

			col = new ColumnHeader();
			col.Text = "size";
			col.Width = 60;
			lvFiles.Columns.Add(col);

			col = new ColumnHeader();
			col.Text = "time";
			lvFiles.Columns.Add(col);
		}

		public void PaintListView(String strXml)
		{
			listItems.Clear();
			lvFiles.Items.Clear();

			// An empty string leaves the list emptied and skips parsing.
			if (strXml.CompareTo("") == 0)
			{
				return;
			}
			try
			{
				ListViewItem item;
				ListViewItem.ListViewSubItem subItem;

				System.Xml.XmlDocument xmlDoc = new System.Xml.XmlDocument();
				xmlDoc.XmlResolver = null;
				xmlDoc.LoadXml(strXml);

				// Starts at the first file under the root files element and then follows
				// NextSibling, so every later sibling node is read as a file entry.
				System.Xml.XmlNode newNode = xmlDoc.SelectSingleNode("files/file");

				lvFiles.BeginUpdate();
				// 逐个循环
				while (newNode != null)
				{
					OFFLINEFILEINFO fileInfo = new OFFLINEFILEINFO();
					System.Xml.XmlNode node = newNode.SelectSingleNode("title");
					// A missing child element becomes an empty string, so the download handler's
					// Equals and StartsWith calls get a string rather than null.
					fileInfo.strTitle = node != null ? node.InnerText : "";

					node = newNode.SelectSingleNode("type");
					fileInfo.strType = node != null ? node.InnerText : "";

					node = newNode.SelectSingleNode("size");
					fileInfo.strSize = node != null ? node.InnerText : "";

					node = newNode.SelectSingleNode("time");
					fileInfo.strDateTime = node != null ? node.InnerText : "";

					node = newNode.SelectSingleNode("subject");
					fileInfo.strSubject = node != null ? node.InnerText : "";

					node = newNode.SelectSingleNode("url");
					fileInfo.strUrl = node != null ? node.InnerText : "";

					node = newNode.SelectSingleNode("signiture");
					fileInfo.strSignature = node != null ? node.InnerText : "";

					node = newNode.SelectSingleNode("ziped");
					fileInfo.strZiped = node != null ? node.InnerText : "";

					listItems.Add(fileInfo);

					item = new ListViewItem();
					item.Text = fileInfo.strTitle;
					item.Tag = fileInfo;

					subItem = new ListViewItem.ListViewSubItem();
					subItem.Text = fileInfo.strSize;
					item.SubItems.Add(subItem);

					subItem = new ListViewItem.ListViewSubItem();
					subItem.Text = fileInfo.strDateTime;
					item.SubItems.Add(subItem);

					lvFiles.Items.Add(item);

					newNode = newNode.NextSibling;
				}
				lvFiles.EndUpdate();
			}
			catch (Exception e)
			{
				// A parse error ends the loop, and rows added before it stay in the list.
				MessageBox.Show("Err:" + e.Message);
			}
		}

		#endregion

		#region 菜单处理
		private void menuReturn_Click(object sender, EventArgs e)
		{
			this.Close();
			this.Dispose();
		}

		private void menuDownload_Click(object sender, EventArgs e)
		{
			int nSelectedCount;

			// This first pass counts the selected rows so each download gets its position; for
			// example, two selected rows start downloads numbered 1 of 2 and 2 of 2.
			nSelectedCount = 0;
			for (int j = 0; j < lvFiles.Items.Count; j++)
			{
				ListViewItem item = lvFiles.Items[j];
				if (item.Selected) { ++nSelectedCount; }
			}

			int nSelected;

			nSelected = 0;
			for (int i = 0; i < lvFiles.Items.Count; i++)
			{
				ListViewItem item = lvFiles.Items[i];
				if (item.Selected)
				{
					++nSelected;

					OFFLINEFILEINFO fileInfo = (OFFLINEFILEINFO)(lvFiles.Items[i].Tag);
					bool bZip = false;
					// Either a ziped value of "1" or this title prefix marks the file as a
					// zip package, which the download unzips.
					if (fileInfo.strZiped.Equals("1") || fileInfo.strTitle.StartsWith("XMediaWeb"))
					{
						bZip = true;
					}
					CXMDownload xmDownload = new CXMDownload(fileInfo.strUrl, fileInfo.strTitle, nSelected, nSelectedCount, 1000, bZip);
					System.Threading.ThreadStart threadStart = new System.Threading.ThreadStart(xmDownload.XMGetFilesFromServer);
					System.Threading.Thread thread = new System.Threading.Thread(threadStart);
					// Each download runs on its own thread, so the menu returns at once and
					// several downloads can run at the same time.
					thread.Start();
				}
			}
		}

		private void menuDelete_Click(object sender, EventArgs e)
		{
			String strUser;
			String strPassword;

			if (CXMUserInfo.ReadUserInfo(out strUser, out strPassword) && CXMUserAuthentic.XMCancelFilesFromServer(strUser))
			{
				// ListView.Clear removes the columns as well as the items, so CreateHeaders is
				// needed again before the list is repainted.
				lvFiles.Clear();
				listItems.Clear();
			}
			else
			{
				// Shown when the stored user info cannot be read or the server does not confirm
				// the cancel.
				MessageBox.Show("failed to cancel all offline files");
			}
		}
		#endregion
	}
}
