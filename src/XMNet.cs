/*
 * Moves files between this program and a peer over the network. CXMTCPSendFiles pushes files to a
 * TCP listener and opens one connection per file. Each connection carries a text header with the
 * file's position, name, target path and length, followed by the raw bytes. Its thread methods
 * walk a list of files or folders and then signal a wait handle passed in by the caller.
 * CXMDownload fetches one URL over HTTP into a Tmp folder, reports progress through
 * CXMediaTCP.frmMain, and then moves the file, or unpacks it when it is marked as zipped, into the
 * folder chosen for its suffix. The sender swallows its failures, while the downloader shows them
 * in message boxes.
 */
using System;
using System.Text;
using System.Windows.Forms;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace NorneRo
{
    /// <summary>
    /// Holds the target address and file list for one transfer. Callers set the properties and fill
    /// ArrFiles before starting one of the thread methods on a worker thread.
    /// </summary>
    internal class CXMTCPSendFiles
    {

        public static NorneRo frmMain;

        string m_strIP;
        int m_nPort;
        System.Collections.ArrayList m_arrFiles;
        string m_strDesiredPath; // folder where to copy files

        int m_nCallbackTime; //为防止界面闪动，控制callbk chip的频繁，单位毫秒

        public CXMTCPSendFiles()
        {
            // The list is created once here and is exposed only through the getter of ArrFiles, so
            // callers add entries to it rather than replace it.
            m_arrFiles = new System.Collections.ArrayList();
        }
       
        #region Properties
        public string StrIP
        {
            get { return m_strIP; }
            set { m_strIP = value; }
        }
        public int NPort
        {
            get { return m_nPort; }
            set { m_nPort = value; }
        }
        public string StrDesiredPath
        {
            get { return m_strDesiredPath; }
            set { m_strDesiredPath = value; }
        }
        public int NCallbackTime
        {
            get { return m_nCallbackTime; }
            set { m_nCallbackTime = value; }
        }
        //Arraylist of String
        public System.Collections.ArrayList ArrFiles
        {
            get { return m_arrFiles; }
        }
        #endregion

        #region function        
        //nFileIndex, 文件是第几个
        //nFilesTotal, 共有几个文件
        //strFullPath, IN file
        //strDesiredFile, OUT file, return from StreamDialog
        public void XMSendFile(int nFileIndex, int nFileTotal, string strIP,
            int nPort, string strFileFullPath, string strDesiredFile, int nCallbackTime)
        {
            // Each file gets a TCP connection of its own, opened here and closed in the finally
            // block. Any failure, from a malformed address in IPAddress.Parse to a refused connect
            // or a broken send, lands in the empty catch, so the caller gets no sign that the file
            // was not sent.
            Socket s = null;
            FileStream fs = null;
            try
            {
                IPAddress ip = IPAddress.Parse(strIP);
                IPEndPoint ipe = new IPEndPoint(ip, nPort);
                s = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                s.Connect(ipe);

                // Collapses doubled backslashes to single ones so paths built by joining pieces
                // still open, for example "C:\\a\\\\b.mp3" becomes "C:\\a\\b.mp3". The first
                // character is kept apart, so a share path keeps its leading pair.
                strFileFullPath = strFileFullPath.Substring(0, 1) + strFileFullPath.Substring(1).Replace( "\\\\","\\");

                // The file is opened read-only with the constructor's default sharing, so other
                // readers can still open it while it is being sent.
                fs = new FileStream(strFileFullPath, FileMode.Open, FileAccess.Read);

                if (fs != null)
                {
                    //get file name
                    string strFileName = System.IO.Path.GetFileName(strFileFullPath);

                    long nFileLen = fs.Length;

                    // Worked example: file 2 of 5, named a.mp3, with target D:\Music\a.mp3 and a
                    // length of 4096, gives 12|5|a.mp3\rD:\Music\a.mp3\r4096\r. The leading 1 is a
                    // fixed first character written before the index. No terminator follows the
                    // data, so the length here is what marks its end.
                    string strFileInfo = string.Format("1{0}|{1}|{2}\r{3}\r{4}\r", nFileIndex, nFileTotal, strFileName, strDesiredFile, nFileLen);
                    // Encoding.Default is the system's ANSI code page, so the receiver must decode
                    // the header with the same code page to read the names correctly.
                    byte[] byteHead = Encoding.Default.GetBytes(strFileInfo);
                    s.Send(byteHead, byteHead.Length, SocketFlags.None); //先发送几个"文件信息预告"

                    //发送文件
                    long nLenTotal = 0;
                    int nLen = 0;
                    // Each read fills at most one buffer of CXMDefs.nBuffsize bytes, and the whole
                    // buffer is sent before the next read.
                    byte[] arrFileByte = new byte[CXMDefs.nBuffsize];
                    int nTimeStart = Environment.TickCount;
                    // The loop stops once the bytes sent reach the length announced in the header,
                    // or when Read returns 0 because the file shrank while it was being read.
                    while (nLenTotal < nFileLen)
                    {
                        nLen = fs.Read(arrFileByte, 0, CXMDefs.nBuffsize);
                        if (nLen <= 0)
                        {
                            break;
                        }

                        // Socket.Send on a blocking socket can return fewer bytes than asked for,
                        // so the rest of the chunk is sent before the next read.
                        int nSend = 0;
                        while (nSend < nLen)
                        {
                            nSend += s.Send(arrFileByte, nSend, nLen - nSend, SocketFlags.None);
                        }

                        int nTimeCurr = Environment.TickCount;
                        int nTimeSpan = nTimeCurr - nTimeStart;
                        if (nTimeSpan >= nCallbackTime)
                        {
                            nTimeStart = nTimeCurr;
                        }
                        // When the inner loop ends, nSend equals nLen, so the total grows by
                        // exactly the bytes that were read.
                        nLenTotal += nSend;
                    }
                }
                else
                {
                    MessageBox.Show("fs null");
                }

                // Shutdown tells the peer that no more data follows before the finally block
                // closes the socket. This line is skipped when an exception jumps to the catch.
                s.Shutdown(SocketShutdown.Both);
            }
            catch (Exception e)
            {
                // "当断开本设备连接，或者WIFI连接中断时，会提示'连接到"xxx"的尝试失败，因为目标计算机积极拒绝'"
            }
            finally
            {
                // Runs on success and on failure alike, releasing the file handle and the socket
                // in that order.
                if (fs != null)
                {
                    fs.Close();
                }
                if (s != null)
                {
                    s.Close();
                }
            }
        }

        /// <summary>
        /// Thread entry point that sends every file in ArrFiles in list order, numbered 1 to N, and
        /// then sets the AutoResetEvent passed as obj. That cast comes after all the sends, so a
        /// handle of another type throws only at the end.
        /// </summary>
        public void XMSendFileThread(object obj)
        {
            int nFilesTotal = m_arrFiles.Count;

            for (int i = 0; i < nFilesTotal; i++)
            {
                //desired file full name = desired folder + file name
                //Path.DirectorySeparatorChar  like / \
                string strDesiredFullName = m_strDesiredPath + System.IO.Path.GetFileName((string)m_arrFiles[i]);

                // The target is the desired path with the bare file name appended and no separator
                // added. For example, D:\Music\ plus C:\x\a.mp3 gives D:\Music\a.mp3, so
                // StrDesiredPath must end with a backslash.
                XMSendFile(i + 1, nFilesTotal, m_strIP, m_nPort, (string)m_arrFiles[i], strDesiredFullName, m_nCallbackTime);

                Thread.Sleep(500);//防止两次文件发送的时间过于靠近，让服务器来得及启动一个新的文件接收器。
            }

            AutoResetEvent are = (AutoResetEvent)obj;
            are.Set();           
        }

        /*2006-12-24 客户需求：发送文件夹*/
        protected void XMSendFolder(string strFolder, string strDesiredFolder)
        {
            // Sends every file of strFolder and then recurses into each subfolder, recreating the
            // tree under strDesiredFolder. For example, a source of C:\Pics and a target of D:\In
            // give D:\In\Pics\, so C:\Pics\a.jpg goes to D:\In\Pics\a.jpg and C:\Pics\Trip\b.jpg
            // goes to D:\In\Pics\Trip\b.jpg.
            try
            {
                //目标文件夹
                string strDesiredFoldTmp = strDesiredFolder;
                if (!strDesiredFolder.EndsWith("\\"))
                {
                    strDesiredFoldTmp += "\\";
                }

                // 源文件夹
                string strFolderTmp = strFolder;
                if (!strFolder.EndsWith("\\"))
                {
                    strFolderTmp += "\\";
                }

                // 在目标文件夹中创建源文件夹的命名文件夹
                System.IO.DirectoryInfo dir = new DirectoryInfo(strFolderTmp);
                // dir.Name is the last segment of the source path, for example Pics for C:\Pics\.
                // Appending it makes the source folder itself appear under the target, not just
                // its contents.
                strDesiredFoldTmp = strDesiredFoldTmp + dir.Name + "\\";


                string[] strFilesInFolder = Directory.GetFiles(strFolder);
                // Numbering restarts at 1 in each folder, so the index and total in every header
                // count only the files of that folder, not of the whole tree. A folder with no
                // files produces no transfer at all.
                int nFilesTotal = strFilesInFolder.Length;
                // 先拷贝源文件夹下的所有文件
                for (int i = 0; i < nFilesTotal; i++)
                {
                    string strDesiredFullName = strDesiredFoldTmp + System.IO.Path.GetFileName(strFilesInFolder[i]);

                    XMSendFile(i + 1, nFilesTotal, m_strIP, m_nPort, strFilesInFolder[i], strDesiredFullName, m_nCallbackTime);
                }

                // 拷贝源文件夹中的子文件夹中的文件，如有
                string[] strSubDirs = Directory.GetDirectories(strFolder);
                foreach (string strFol in strSubDirs)
                {
                    // Subfolders are sent depth-first, after the folder's own files. If listing a
                    // subfolder fails, that call's own catch skips it and everything below it, and
                    // this loop carries on with the next subfolder.
                    XMSendFolder(strFol, strDesiredFoldTmp);
                }
            }
            catch (Exception e)
            {
            }
        }

        /// <summary>
        /// Thread entry point for folder mode. Each entry of ArrFiles is treated as a folder and
        /// sent under StrDesiredPath, and then the ManualResetEvent passed as obj is set. This
        /// method takes a different event type from XMSendFileThread and does not pause between
        /// entries. The Set sits inside the try, so it runs only when no exception reaches this
        /// catch first.
        /// </summary>
        public void XMSendFolderThread(object obj)
        {
            try
            {
                int nFilesTotal = m_arrFiles.Count;

                for (int i = 0; i < nFilesTotal; i++)
                {
                    XMSendFolder((string)m_arrFiles[i], m_strDesiredPath);
                }

                ManualResetEvent are = (ManualResetEvent)obj;
                are.Set();
            }
            catch (Exception e)
            {
            }
        }
        #endregion

        /// <summary>
        /// Opens the file in append mode, creating it when it is absent, and writes one line per
        /// call. Each call reopens and closes the file.
        /// </summary>
        public static void XMWriteLog(string strFile, string strText)
        {
            StreamWriter sw = new StreamWriter(strFile, true);

            sw.WriteLine(strText);
            sw.Flush();

            sw.Close();
        }
    }
      
    /// <summary>
    /// Downloads one file over HTTP and files it away by its suffix. The constructor with arguments
    /// sets every field. The parameterless constructor sets only a 1000 ms progress interval, which
    /// leaves the URL and the file name to be set through the properties.
    /// </summary>
    class CXMDownload
    {
        /* Creates an HTTP request for the specified URL.*/
        int nCallBackTimeSpan;//控制进度条的频繁跳动,单位ms

        private string strUrl;
        private string strFileName;
        private int iIndex;
        private int iTotalNum;
        /// <summary>
        /// When this is true, the downloaded body is a zip archive to be unpacked, not the final
        /// file itself.
        /// </summary>
        private bool bZip;

        public CXMDownload(string uri, string filename, int nIndex, int nTotal,int nTimeSpan, bool bZip)
        {
            this.strUrl = uri;
            this.strFileName = filename;
            this.iIndex = nIndex;
            this.iTotalNum = nTotal;
            this.nCallBackTimeSpan = nTimeSpan;
            this.bZip = bZip;
        }

        public CXMDownload()
        {
            this.nCallBackTimeSpan = 1000;
        }

        #region properties

        public int NCallBackTimeSpan
        {
            get
            {
                return this.nCallBackTimeSpan;
            }
            set
            {
                this.nCallBackTimeSpan = value;
            }
        }

        /// <summary>
        /// url
        /// </summary>
        public string StrUrl
        {
            get
            {
                return this.strUrl;
            }
            set
            {
                this.strUrl = value;
            }
        }

        /// <summary>
        /// filename
        /// </summary>
        public string FileName
        {
            get
            {
                return this.strFileName;
            }
            set
            {
                this.strFileName = value;
            }
        }

        public int IIndex
        {
            get
            {
                return this.iIndex;
            }
            set
            {
                this.iIndex = value;
            }
        }

        public int ITotalNum
        {
            get
            {
                return this.iTotalNum;
            }
            set
            {
                this.iTotalNum = value;
            }
        }
        #endregion

        /// <summary>
        /// Runs the whole download synchronously on the calling thread. The steps are: request,
        /// stream into Tmp, clean up on failure or cancel, then move or unpack. Progress and cancel
        /// state go through CXMediaTCP.frmMain, which must be set before this is called.
        /// </summary>
        public void XMGetFilesFromServer()
        {
            HttpWebRequest httpWebRq = null;
            HttpWebResponse httpWebRes;                    

            try
            {
                httpWebRq = (HttpWebRequest)WebRequest.Create(this.strUrl);
                // The 10-second timeout covers getting the response. A failure shows the
                // XMNoWebResponse text and returns before any file is created.
                httpWebRq.Timeout = 10000;                
                httpWebRes = (HttpWebResponse)httpWebRq.GetResponse();
            }
            catch (Exception e)
            {
                // An error response is closed so that its connection is released before the method
                // returns.
                if (e is WebException && ((WebException)e).Response != null)
                {
                    ((WebException)e).Response.Close();
                }
                MessageBox.Show(global::NorneRo.Properties.Resources.ResourceManager.GetString("XMNoWebResponse")); return;
            }

            // ContentLength is -1 when the server sends no length, and the percentage below then
            // stays at 0.
            long nFileLen = httpWebRes.ContentLength;
            Stream httpStream = httpWebRes.GetResponseStream();
            if (httpStream == null)
            {
                MessageBox.Show(global::NorneRo.Properties.Resources.ResourceManager.GetString("XMNoWebResponse")); return;  
            } 
        
            //目录
            string strFileFullPath = CXMUserInfo.GetCurrentPath();
            strFileFullPath += "Tmp";//先临时放在这个目录下            
            
            strFileFullPath += "\\";

            //verify if the document exist
            if (!Directory.Exists(strFileFullPath))
            {
                Directory.CreateDirectory(strFileFullPath);
            }

            strFileFullPath += strFileName;

            // The returned path, which may differ from Tmp plus strFileName, is the one the rest
            // of the method writes, deletes, unpacks and moves.
            strFileFullPath = CXMediaTCP.XMNameFileUniquely(strFileFullPath);

            int nLen = 0;
            long nLenTotal = 0;

            // nLenTmp holds the total at the previous progress report, so the speed is measured
            // only over the interval since that report.
            long nLenPerSec = 0;
            long nLenTmp = 0;
            int nStart = System.Environment.TickCount;


            // FileMode.Create overwrites any file that already exists at this path.
            Stream httpR = new FileStream(strFileFullPath, FileMode.Create, FileAccess.Write);//write to this file
            byte[] bytes = new byte[10240];

            do
            {
                // Cancel is checked before each read, so a cancel takes effect within one
                // 10240-byte chunk.
                if (CXMediaTCP.frmMain.IsXMCanceledProgress())
                {
                    break;
                }
                //循环读取Http响应回来的数据

                try
                {
                    nLen = httpStream.Read(bytes, 0, bytes.Length);
                }
                catch
                {
                    // A failed read (a dropped connection, a timeout) ends the download as a
                    // cancel does.
                    nLen = -1;
                }
                if (nLen > 0)
                {
                    try
                    {
                        if (CXMediaTCP.frmMain != null)
                        {
                            CXMediaTCP.frmMain.ShowFrmXMProgress(true);
                        }
                        else
                        {
                            MessageBox.Show("null show");
                        }
                        if (httpR != null)
                        {
                            httpR.Write(bytes, 0, nLen);
                            httpR.Flush();

                            nLenTotal = nLenTotal + nLen;
                            //变量"计算时间间隔"
                            int nTimeTmp = System.Environment.TickCount;

                            int nTimeSpan = nTimeTmp - nStart;
                            // Worked example: with the 1000 ms default, 2,048,000 of 4,096,000
                            // bytes gives 50 percent. If 1,200,000 bytes arrived over 1,500 ms,
                            // the speed passed to XMFileSize2String is 800,000 bytes per second.
                            // The strict greater-than keeps nTimeSpan at least 1, so the division
                            // below cannot be by zero while the interval is 0 or more.
                            if (nTimeSpan > nCallBackTimeSpan)//控制频繁跳动
                            {
                                nStart = nTimeTmp;

                                // The format arguments are, in order: file name, percent, speed,
                                // batch index and batch total. The XMProgressTextFMT resource must
                                // use its placeholders in that order.
                                string str = string.Format(global::NorneRo.Properties.Resources.ResourceManager.GetString("XMProgressTextFMT"), this.strFileName, nFileLen > 0 ? nLenTotal*100/nFileLen : 0,
                                    CXMediaTCP.XMFileSize2String((nLenTotal - nLenTmp) * 1000 / nTimeSpan), this.iIndex, this.iTotalNum);

                                nLenTmp = nLenTotal;

                                if (CXMediaTCP.frmMain != null)
                                {
                                    /*添加委托事件 填充文本，的原因*/
                                    CXMediaTCP.frmMain.XMProgressCall(str);
                                }
                                else
                                {
                                    MessageBox.Show("null2");
                                }
                            }
                        }
                    }
                    catch
                    {
                        // A failure while writing or reporting is marked with -1, which makes the
                        // cleanup below delete the partial file.
                        nLen = -1;
                        break;
                    }
                }
            } while (nLen > 0);


            if (httpR != null)
            {
                httpR.Close();

                // On cancel, a failed read or write, or a connection that ends before the announced
                // length, the partial file is deleted and the progress window is cleared, so no
                // partial file is left in Tmp.
                if (nLen < 0 || nLenTotal < nFileLen || CXMediaTCP.frmMain.IsXMCanceledProgress())
                {//是否想取消该进度条
                    File.Delete(strFileFullPath);

                    // An empty text clears the progress line before the window is hidden.
                    CXMediaTCP.frmMain.XMProgressCall("");
                    CXMediaTCP.frmMain.ShowFrmXMProgress(false);

                    httpStream.Close();
                    return;
                }
            }

            httpStream.Close();


            // The progress window is hidden only after the last file of a batch, so it stays up
            // between consecutive downloads. iIndex runs from 1 to iTotalNum.
            if (iIndex == iTotalNum)
            {
                CXMediaTCP.frmMain.XMProgressCall("");
                CXMediaTCP.frmMain.ShowFrmXMProgress(false);
            }
                
            
            try
            {
                // The archive in Tmp is deleted after either branch, even when unpacking reported
                // an error or the name had no dot.
                if (bZip)
                {
                    // Worked example: for a.b.mp3, LastIndexOf gives 3 and the pre-increment makes
                    // it 4, so Substring returns mp3 without the dot. A name without a dot skips
                    // both the web branch and the category branch.
                    int nPosDot = strFileName.LastIndexOf('.');
                    if (nPosDot > -1)
                    {
                        string strSuffix = strFileName.Substring(++nPosDot);
                         //for web 
                        if (strFileName.StartsWith("XMediaWeb"))
                        {
                            string strWeb = "Web";
                            string strWebpath = CXMUserInfo.GetCurrentPath();
                            strWebpath += strWeb;//当前目录

                            //unzip one by one
                            string strFileFolderWithoutExtension = System.IO.Path.GetFileNameWithoutExtension(strFileFullPath);

                            //如果文件夹不存在则创建它  
                          
                            //创建Web文件夹
                            string strCurrFolder = strWebpath + "\\";
                            if (!Directory.Exists(strCurrFolder))
                                Directory.CreateDirectory(strCurrFolder);
                            //解压缩成文件在Web文件夹

                            strCurrFolder += strFileFolderWithoutExtension;
                            //创建与压缩文件同名的文件夹
                            if (!Directory.Exists(strCurrFolder))
                                Directory.CreateDirectory(strCurrFolder);

                            //解压缩成文件在该文件夹
                            //return the root folder                                
                            string strUnziResult = CXMZip.unZipFile(strFileFullPath, strCurrFolder);

                            // An empty result from unZipFile is treated as failure. Otherwise the
                            // result is used as a file name relative to the target folder.
                            if (strUnziResult.Equals(string.Empty))
                            {
                                MessageBox.Show(global::NorneRo.Properties.Resources.ResourceManager.GetString("XMUnzipFileError"));
                            }
                        }
                            //for non web
                        else
                        {
                            // Other archives are unpacked into the category folder for the suffix
                            // of strFileName. The single extracted entry named by the result is
                            // then moved to strFileName within that folder.
                            string strFileFolder = CXMUserInfo.GetFolderBySuffix(strSuffix);
                            string strFileFullPathTmp = CXMUserInfo.GetCurrentPath();
                            strFileFullPathTmp += strFileFolder;                            
                            //verify if the document exist
                            if (!Directory.Exists(strFileFullPathTmp))
                            {
                                Directory.CreateDirectory(strFileFullPathTmp);
                            }
                            string strUnziResult = CXMZip.unZipFile(strFileFullPath, strFileFullPathTmp);

                            if (strUnziResult.Equals(string.Empty))
                            {
                                MessageBox.Show(global::NorneRo.Properties.Resources.ResourceManager.GetString("XMUnzipFileError"));
                            }
                            else
                            {
                                string strInputFilePath = strFileFullPathTmp + "\\";
                                //verify if the document exist
                                if (!Directory.Exists(strInputFilePath))
                                {
                                    Directory.CreateDirectory(strInputFilePath);
                                }
                                strInputFilePath += strUnziResult;
                                if (File.Exists(strInputFilePath))
                                {
                                    //解压缩，内含一个文件
                                    //find the unziped file and copy to its own folder,and rename if necessary
                                    string strOutputFilePath = strFileFullPathTmp + "\\";
                                    //verify if the document exist
                                    if (!Directory.Exists(strOutputFilePath))
                                    {
                                        Directory.CreateDirectory(strOutputFilePath);
                                    }
                                    // The extracted file takes the downloaded name, for example
                                    // song.mp3, and that path goes through XMNameFileUniquely
                                    // before the move.
                                    strOutputFilePath += strFileName;

                                    strOutputFilePath = CXMediaTCP.XMNameFileUniquely(strOutputFilePath);
                                    File.Move(strInputFilePath, strOutputFilePath);
                                }
                                else
                                {
                                    MessageBox.Show(global::NorneRo.Properties.Resources.ResourceManager.GetString("XMUnzipFileUnExist"));
                                }
                                
                            }                            
                        }
                    }

                    //delete the zip file
                    File.Delete(strFileFullPath);

                }
                else
                {
                    // For a plain download, the destination is the current path, then the suffix's
                    // folder, then the original name. A name without a dot leaves the file in Tmp.
                    int nPosDot = strFileName.LastIndexOf('.');
                    if (nPosDot > -1)
                    {
                        string strSuffix = strFileName.Substring(++nPosDot);
                        string strFileFolder = CXMUserInfo.GetFolderBySuffix(strSuffix);

                        string strFileFullPathTmp = CXMUserInfo.GetCurrentPath();
                        strFileFullPathTmp += strFileFolder;
                        strFileFullPathTmp += "\\";
                        if (!Directory.Exists(strFileFullPathTmp))
                        {
                            Directory.CreateDirectory(strFileFullPathTmp);
                        }
                        strFileFullPathTmp += strFileName;

                        strFileFullPathTmp = CXMediaTCP.XMNameFileUniquely(strFileFullPathTmp);

                        // Plain files move from Tmp to their category folder. A failure here is
                        // shown and leaves the file in Tmp.
                        File.Move(strFileFullPath, strFileFullPathTmp);
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception from the folder, unzip or move steps is shown as its message, and
                // the downloaded file can then remain in Tmp.
                MessageBox.Show(ex.Message);
            }

        }        
    }
}
