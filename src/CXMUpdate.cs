/*
 * Asks the update server for a reply of the form "version|url" and compares that version with the
 * running assembly's Major.Minor. If they differ and the user agrees, it downloads the package
 * through CXMDownload and moves it into an "update" folder under the app path. It then starts the
 * installer on that package and ends the application through the main form's thread.
 */
using System;
using System.Text;
using System.Windows.Forms;
using System.IO;
using System.Diagnostics;
using System.Reflection;

namespace NorneRo
{
    class CXMUpdate
    {
        static public void XMAutoUpdate()//自动更新函数
        {
            Version appVer = Assembly.GetExecutingAssembly().GetName().Version;
            string verStr = string.Format("{0}.{1}", appVer.Major, appVer.Minor);

            string str = CXMUserAuthentic.XMGetContentFromServer("http://update.example/wapsoft/market/cn/wm.htm");
            // An empty reply means there is nothing to compare, so no prompt is shown.
            if (str.Equals(""))
            {
                return;
            }
            string strNewVer = string.Empty;
            string strUrl = String.Empty;
            // A reply "1.3|a/b/pkg.cab" splits into the version "1.3" and the URL "a/b/pkg.cab";
            // any further parts are ignored.
            string[] strParts = str.Split('|');
            if (strParts.Length >= 2)
            {
                strNewVer = strParts[0];
                strUrl = strParts[1];
            }
            // A reply without the separator (an error page, a cut-off file) names no version.
            if (strNewVer.Length == 0 || verStr.Equals(strNewVer))
            {
                return;
            }

            // Only an exact text match with the running Major.Minor skips this prompt.
            if (MessageBox.Show(global::NorneRo.Properties.Resources.ResourceManager.GetString("XMUpdateMsg"), global::NorneRo.Properties.Resources.ResourceManager.GetString("XMNorneRo"), MessageBoxButtons.YesNo, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button1) == DialogResult.Yes)
            {
                // The file name is everything after the last '/': for "a/b/pkg.cab", n is 3, then
                // 4, giving "pkg.cab"; a URL with no '/' gives -1, then 0, so the whole URL is
                // used.
                int n = strUrl.LastIndexOf('/');
                string strFile = strUrl.Substring(++n);

                CXMDownload cxDown = new CXMDownload(strUrl, strFile, 0, 1, 1000, false);

                cxDown.XMGetFilesFromServer();

                string strSavePath = CXMUserInfo.GetCurrentPath();

                // The package is looked for in the folder chosen from its extension, the text
                // after the last dot ("cab" for pkg.cab), under the app path.
                string strSrc = strSavePath + CXMUserInfo.GetFolderBySuffix(strFile.Substring(strFile.LastIndexOf('.') + 1)) + "\\";
                if (!Directory.Exists(strSrc))
                {
                    Directory.CreateDirectory(strSrc);
                }
                strSrc += strFile;
                // A failed or cancelled download leaves no package to install.
                if (!File.Exists(strSrc))
                {
                    return;
                }
                string strUpdatePath = strSavePath + "update\\";

                if (!Directory.Exists(strUpdatePath))
                {
                    Directory.CreateDirectory(strUpdatePath);
                }
                strUpdatePath += strFile;
                //cab ,upgrade cmd use cab
                // The package of an earlier update gives way to the new one.
                File.Delete(strUpdatePath);
                File.Move(strSrc, strUpdatePath);
                // The quotes keep a path that contains spaces as a single installer argument.
                Process.Start("wceload.exe", "\"" + strUpdatePath + "\"");
                // Application.Exit ends the message loop of the thread that calls it, so it runs on
                // the main form's thread (this check runs on a pool thread).
                CXMediaTCP.frmMain.Invoke(new MethodInvoker(Application.Exit));
            }
        }
    }
}
