/*
 * Reads and writes two small XML settings files in a "user" folder beside the running assembly,
 * and maps file suffixes or FOLDERTYPE values to folder names. GetCurrentPath supplies the base
 * directory, and each file method builds its path by appending folder and file names to it.
 * user.xml holds a name and password under alnetia/User, and update.xml holds a single
 * alnetia/Update flag. Each pair of write and read methods agrees on that XML shape.
 */
using System;
using System.Xml ;
using System.IO;
using System.Reflection;

namespace NorneRo
{
	/// <summary>
	/// 用户信息类,包括保存,获得用户登陆信息以及配置文件
	/// </summary>
	internal class CXMUserInfo
	{
        /// <summary>
        /// 获得程序当前路径
        /// </summary>
        /// <returns></returns>
        public static String GetCurrentPath()
        {
            try
            {
                // Returns the directory of the executing assembly plus a trailing separator, and
                // every caller appends file names directly to it. Returns empty on failure.
                String strPath=Path.GetDirectoryName (Assembly .GetExecutingAssembly ().Location );
                strPath+=Path.DirectorySeparatorChar;
                return strPath;
            }
            catch
            {
                // Callers that check for an empty result, ReadUserInfo and XMIsAutoUpdate, skip
                // their file work when this happens.
                return string.Empty; 
            }
        }
		/// <summary>
		/// 读取XML文件中的登陆用户信息(写到当前目录下的user/user.xml)
		/// </summary>
		/// <param name="strUserName"></param>
		/// <param name="strPwd"></param>
		/// <returns></returns>
        public static bool ReadUserInfo(out String strUserName, out String strPwd)
		{
			// A missing file is not an error: the method returns true with both outputs empty. A
			// file that loads but lacks either node makes SelectSingleNode return null, and the
			// InnerText access then throws. That exception and any parse error are rethrown to the
			// caller.
			try
			{
                String sPath = GetCurrentPath();
                // With an empty base path the file path would become relative, so the method
                // reports false with empty outputs.
                if (sPath.Length == 0)
                {
                    strUserName = string.Empty;
                    strPwd = string.Empty;
                    return false;
                }

                // No directory is created here; a missing folder just makes the File.Exists check
                // below fail.
                sPath += @"user";
                sPath += @"\";
                //把XML文件写到exe目录下

                sPath += @"user.xml";
                //创建XML分布器
                XmlDocument userDoc;

                if (File.Exists(sPath) == true)//存在
                {
                    userDoc = new XmlDocument();
                    // A null resolver stops XmlDocument from fetching external DTDs or entities
                    // referenced by the file while it loads.
                    userDoc.XmlResolver = null;
                    userDoc.Load(sPath);

                    // The paths start at the document node, so the root must be alnetia with a
                    // User child, the shape WriteUserInfo creates.
                    strUserName = userDoc.SelectSingleNode("alnetia/User/name").InnerText;
                    strPwd = userDoc.SelectSingleNode("alnetia/User/password").InnerText;
                }
                else
                {
                    strUserName = string.Empty;
                    strPwd = string.Empty;
                }


			}
			catch(Exception ex)
			{
				throw ex; 
			}
			return true;
		}
        
		/// <summary>
		/// 写入用户登陆信息到XML文档
		/// </summary>
		/// <param name="strUserName">用户名</param>
		/// <param name="strPwd">密码</param>
		/// <returns></returns>
		public static bool WriteUserInfo(String strUserName,String strPwd)
		{
			try
			{
                String sPath = GetCurrentPath();
                sPath += @"\";
				sPath+="user";
				sPath+=@"\";
				// Creates the user folder on the first save, so saving works on a fresh install
				// where ReadUserInfo would find no file.
				if (!Directory.Exists (sPath))
				{
					Directory.CreateDirectory (sPath);
				}
				sPath+=@"user.xml";
				// The document is rebuilt from a fixed template on each call, and Save overwrites
				// any earlier user.xml instead of merging into it.
				XmlDocument userDoc =new XmlDocument ();
				userDoc .LoadXml ("<alnetia><User><name></name><password></password></User></alnetia>");
				//赋值给指定的Node节点
				userDoc .SelectSingleNode("alnetia/User/name").InnerText=strUserName;
				// Setting InnerText escapes characters such as < and &, so such characters in
				// either value survive the round trip through ReadUserInfo.
				userDoc .SelectSingleNode("alnetia/User/password").InnerText =strPwd;
				userDoc .Save (sPath);
			}
			catch(Exception ex)
			{
				throw ex;
			}
			return true;
		}
        /// <summary>
        /// 根据文件后缀名返回指定存放在用户中的文件夹
        /// </summary>
        public static String GetFolderBySuffix(String strSuffix)
		{
			// Matching uses the lowercased suffix without a leading dot. "JPG" gives "Image", but
			// ".jpg" matches no branch and stays "Other". A null suffix throws on the first
			// ToLower call.
			String strFolder="Other";
            if (strSuffix.ToLower ().Equals ("txt"))//书籍文件夹
            {
                strFolder = "Book";
            }
            else if (strSuffix.ToLower().Equals("jpg") || strSuffix.ToLower().Equals("jpeg") || 
                     strSuffix.ToLower().Equals("png") || strSuffix.ToLower().Equals("bmp") || 
                     strSuffix.ToLower().Equals("gif"))//图片文件夹
            {
                strFolder = "Image";

            }
            else if (strSuffix.ToLower().Equals("mp3") || strSuffix.ToLower().Equals("wav") ||
                     strSuffix.ToLower().Equals("mid") || strSuffix.ToLower().Equals("m4a") ||
                     strSuffix.ToLower().Equals("xmf") || strSuffix.ToLower().Equals("ogg"))//音频文件夹
            {
                strFolder = "Audio";

            }
            else if (strSuffix.ToLower().Equals("flv") || strSuffix.ToLower().Equals("mp4") ||
                     strSuffix.ToLower().Equals("avi") || strSuffix.ToLower().Equals("wmv") ||
                     strSuffix.ToLower().Equals("3gp") || strSuffix.ToLower().Equals("rmvb") ||
                     strSuffix.ToLower().Equals("dat") || strSuffix.ToLower().Equals("rm") ||
                     strSuffix.ToLower().Equals("mpeg")) //视频文件夹
            {
                strFolder = "Video";
            }
            else if (strSuffix.ToLower().Equals("exe") || strSuffix.ToLower().Equals("cab"))//安装文件夹
            {
                strFolder = "Soft";
            }
            else if (strSuffix.ToLower().Equals("htm") || strSuffix.ToLower().Equals("html"))
            {
                // htm and html map to "Url", not to the "Web" name that GetFolderByType returns
                // for XMEDIAWEB.
                strFolder = "Url";
            }
            return strFolder;
		}
        /// <summary>
        /// 根据文件类型存放的信息返回相应的文件夹名称
        /// </summary>
        /// <param name="nFolderType"></param>
        /// <returns></returns>
        public static String GetFolderByType(FOLDERTYPE nFolderType)
        {
            // Each folder type maps to a fixed folder name, and any other value returns empty.
            // XMEDIAOTHER and unknown suffixes both lead to "Other".
            switch(nFolderType)
            {
                case FOLDERTYPE.XMEDIAWEB:
                    return "Web";
                case FOLDERTYPE.XMEDIAAUDIO:
                    return "Audio";
                case FOLDERTYPE.XMEDIABOOK:
                    return "Book";
                case FOLDERTYPE.XMEDIAIMAGE:
                    return "Image";
                case FOLDERTYPE.XMEDIAVIDEO:
                    return "Video";
                case FOLDERTYPE.XMEDIAOTHER:
                    return "Other";
                case FOLDERTYPE.XMEDIASOFT:
                    return "Soft";
                case FOLDERTYPE.XMEDIATMP:
                    return "Tmp";
                case FOLDERTYPE.XMEDIAURL:
                    return "Url";
                case FOLDERTYPE.XMEDIAUSER:
                    // Lowercase "user" matches the settings subfolder that the XML methods of this
                    // class build under the program directory.
                    return "user";
                default:
                    return "";
            }
        }
        /// <summary>
        /// 是否启动时自动更新
        /// </summary>
        /// <returns></returns>
        public static Boolean XMIsAutoUpdate()
        {
           
            try
            {
                // Any exception, including one from a malformed update.xml, is caught below and
                // yields false, so a damaged file turns auto-update off instead of stopping
                // startup.
                String sPath =GetCurrentPath();
                if (sPath.Length == 0)
                {
                    return false;
                }
                sPath += @"user";
                sPath += @"\";
                // Reading the setting also creates the user folder, even when update.xml is
                // absent.
                if (!Directory.Exists(sPath))
                {
                    Directory.CreateDirectory(sPath);
                }
                //把XML文件写到exe目录下

                sPath += @"update.xml";
                if (File.Exists(sPath) == true)//存在
                {
                    XmlDocument updateDoc = new XmlDocument();
                    updateDoc.XmlResolver = null;
                    updateDoc.Load(sPath);

                    XmlNode xUpdate= updateDoc.SelectSingleNode("alnetia/Update") ;
                    if (xUpdate!=null )
                    {
                        // Only the exact, case-sensitive text "false" turns auto-update off.
                        // "False", an empty element or a missing Update node all fall through to
                        // true, as does a missing file. WriteUpdateInfo writes exactly "true" or
                        // "false".
                        if (xUpdate.InnerText.Equals("false"))
                        {
                            return false;
                        }
                    }
                    
                }

            }
            catch
            {
                return false;
            }
            return true;
        }
        /// <summary>
        /// 写入自动更新设置到XML文档
        /// </summary>
        /// <param name="bAutoUpdate">是否自动更新</param>
        /// <returns></returns>
        public static bool WriteUpdateInfo(bool bAutoUpdate)
        {
            try
            {
                String sPath = GetCurrentPath() ;
                sPath += @"\";
                sPath += @"user";
                sPath += @"\";
                if (!Directory.Exists(sPath))
                {
                    Directory.CreateDirectory(sPath);
                }

                sPath += @"update.xml";
                XmlDocument userDoc = new XmlDocument();
                // As in WriteUserInfo, the whole file is rebuilt and overwritten, so update.xml
                // holds only this one flag.
                userDoc.LoadXml("<alnetia><Update></Update></alnetia>");
                //赋值给指定的Node节点

                if (bAutoUpdate)
                {
                    userDoc.SelectSingleNode("alnetia/Update").InnerText = @"true";
                }
                else
                {
                    userDoc.SelectSingleNode("alnetia/Update").InnerText = @"false";
                }
                userDoc.Save(sPath);

            }
            catch
            {
                // Unlike WriteUserInfo, errors are swallowed here and reported only through the
                // false return.
                return false;
            }
            return true;
        }
	}
}
