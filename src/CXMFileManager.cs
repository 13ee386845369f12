/*
 * Performs file-system work on the device for a PC application and reports each outcome as an
 * integer code: 0 for success, -1 when part of a listing failed, -6010 when a requested folder is
 * missing, and -6014 when a create, delete or rename could not be done. XMWinMobileFileStructure
 * builds an XML document rooted at flist and passes each requested folder to XMGetFolderInfo. That
 * method appends a fold element for the folder and then either recurses into its sub-folders or
 * lists them one level deep. When files are wanted, it calls XMGetFileInfo for each file in the
 * folder. The remaining public methods each act on a single path and share no state.
 */
using System;
using System.Collections;
using System.IO;
using System.Xml;

namespace NorneRo
{
    /// <summary>
    /// Class of file manager, which is provided for PC application.
    /// Main functions of file manager are:
    /// <para>1. Create a folder which descended from a destination folder on device. </para>
    /// <para>2. Get the details of a set of given folders and files. </para>
    /// <para>3. Get recursively the structure of a set of given folders on the device.</para>
    /// <para>4. Delete a folder or folders on device.</para>
    /// <para>5. Delete a file or files on device.</para>
    /// <para>6. Rename a folder or file on device.</para>
    /// </summary>
    class CXMFileManager
    {
        /// <summary>
        /// Check the given folder whether has sub-folder or not.
        /// </summary>
        /// <param name="strFolder"></param>
        /// <returns></returns>
        private static bool HasSubFolder(string strFolder)
        {
            // Any failure, such as a missing or unreadable folder, reaches the catch and reports
            // false, so a caller cannot tell "no sub-folders" from "could not look".
            bool bHasSubFolder = false;
            try
            {
                DirectoryInfo dir = new DirectoryInfo(strFolder);
                DirectoryInfo[] dirs = dir.GetDirectories();
                if (dirs.Length > 0)
                {
                    bHasSubFolder = true;
                }
            }
            catch
            {
                return bHasSubFolder;
            }

            return bHasSubFolder;
        }

        /// <summary>
        /// Get the file's details which is appended in a given XmlElement.
        /// </summary>
        /// <param name="strSrcFile"></param>
        /// <param name="element"></param>
        /// <returns></returns>
        private static int XMGetFileInfo(string strSrcFile, ref XmlElement element)
        {
            int iRet = 0;

            // Each child is appended as soon as it is built, so on -1 the file element may already
            // be in the document with only some of its children.
            try
            {
                // Elements are created through the target's owner document so they can be appended
                // to it; a file becomes a file element with fname and fpath attributes and fdate,
                // fWrite, fAccess, fsize and ftype children, in that order.
                XmlElement elemNode = element.OwnerDocument.CreateElement("file");
                if (null != elemNode)
                {
                    FileInfo fi = new FileInfo(strSrcFile);
                    elemNode.SetAttribute("fname", fi.Name);
                    // DirectoryName has no trailing separator, so one backslash is added; for \My
                    // Documents\a.txt, fpath becomes \My Documents\ and fname a.txt.
                    elemNode.SetAttribute("fpath", fi.DirectoryName + "\\");
                    element.AppendChild(elemNode);

                    XmlElement elemFileInfo = element.OwnerDocument.CreateElement("fdate");
                    if (null != elemFileInfo)
                    {
                        // Each timestamp is written as the long date, a space, then the long time,
                        // so the text follows the current culture's formats.
                        DateTime ftime = fi.CreationTime.ToLocalTime();
                        elemFileInfo.InnerText = ftime.ToLongDateString() + " " + ftime.ToLongTimeString();
                        elemNode.AppendChild(elemFileInfo);
                    }

                    elemFileInfo = element.OwnerDocument.CreateElement("fWrite");
                    if (null != elemFileInfo)
                    {
                        DateTime ftime = fi.LastWriteTime.ToLocalTime();
                        elemFileInfo.InnerText = ftime.ToLongDateString() + " " + ftime.ToLongTimeString();
                        elemNode.AppendChild(elemFileInfo);
                    }

                    elemFileInfo = element.OwnerDocument.CreateElement("fAccess");
                    if (null != elemFileInfo)
                    {
                        DateTime ftime = fi.LastAccessTime.ToLocalTime();
                        elemFileInfo.InnerText = ftime.ToLongDateString() + " " + ftime.ToLongTimeString();
                        elemNode.AppendChild(elemFileInfo);
                    }

                    elemFileInfo = element.OwnerDocument.CreateElement("fsize");
                    if (null != elemFileInfo)
                    {
                        long ll = fi.Length;
                        elemFileInfo.InnerText = CXMediaTCP.XMFileSize2String(ll);
                        elemNode.AppendChild(elemFileInfo);
                    }

                    elemFileInfo = element.OwnerDocument.CreateElement("ftype");
                    if (null != elemFileInfo)
                    {
                        // Extension includes the leading dot, for example ".txt", and is empty for
                        // a file without one.
                        elemFileInfo.InnerText = fi.Extension;
                        elemNode.AppendChild(elemFileInfo);
                    }
                }
            }
            catch
            {
                iRet = -1;
            }

            return iRet;
        }

        /// <summary>
        /// Get the folder's details which is appened in a given XmlElement.
        /// </summary>
        /// <param name="strSrcPath"></param>
        /// <param name="bFolder"></param>
        /// <param name="bFile"></param>
        /// <param name="bRecursive"></param>
        /// <param name="element"></param>
        /// <returns></returns>
        private static int XMGetFolderInfo(string strSrcPath, bool bFolder, bool bFile, bool bRecursive, ref XmlElement element)
        {
            // Each call appends one fold element for strSrcPath under element, and all sub-folder
            // and file entries go under that new element, so the XML nesting follows the folder
            // nesting.
            int iRet = 0;

            try
            {
                XmlElement elemFolder = element.OwnerDocument.CreateElement("fold");
                // The requested folder's own fold has an empty foldername; only fpath identifies
                // it.
                elemFolder.SetAttribute("foldername", "");
                string strPath = strSrcPath;
                // fpath always ends in one backslash: "\Temp" becomes "\Temp\", while "\" stays as
                // it is.
                if (!strPath.EndsWith("\\"))
                {
                    strPath += "\\";
                }
                elemFolder.SetAttribute("fpath", strPath);
                element.AppendChild(elemFolder);

                string[] folders = Directory.GetDirectories(strSrcPath);

                // In recursive mode each sub-folder gets its own full fold through a recursive
                // call, with files if bFile is set; a failure deep in the tree sets -1 here, but
                // the remaining siblings are still processed.
                if(bRecursive)
                {
                    foreach(string folder in folders)
                    {
                        if (0 != XMGetFolderInfo(folder, bFolder, bFile, bRecursive, ref elemFolder))
                        {
                            iRet = -1;
                        }
                    }
                }
                else
                {
                    // In one-level mode each sub-folder becomes a child fold with its name, full
                    // path, creation date and a bSubFold value of "1" or "0" taken from
                    // HasSubFolder.
                    foreach(string folder in folders)
                    {
                        // The whole lower-cased path is compared, so only a path exactly equal to
                        // \windows, as returned when listing the root, is left out; a Windows
                        // folder anywhere else is kept, and the recursive branch skips nothing.
                        if (!folder.ToLower().Equals(@"\windows"))
                        {
                            DirectoryInfo dir = new DirectoryInfo(folder);

                            XmlElement elemSubFolder = element.OwnerDocument.CreateElement("fold");
                            elemSubFolder.SetAttribute("foldername", dir.Name);
                            elemSubFolder.SetAttribute("fpath", dir.FullName + "\\");

                            if (HasSubFolder(folder))
                            {
                                elemSubFolder.SetAttribute("bSubFold", "1");
                            }
                            else
                            {
                                elemSubFolder.SetAttribute("bSubFold", "0");
                            }

                            DateTime dt = dir.CreationTime.ToLocalTime();
                            elemSubFolder.SetAttribute("fdate", dt.ToLongDateString() + " " + dt.ToLongTimeString());

                            elemFolder.AppendChild(elemSubFolder);
                        }
                    }
                }

                // Files are listed after sub-folders, so inside every fold the child folds come
                // before the file elements; the result of each XMGetFileInfo is not checked, so a
                // failing file does not change iRet.
                if(bFile)
                {
                    {
                        string[] files = Directory.GetFiles(strSrcPath);

                        foreach(string file in files)
                        {
                            XMGetFileInfo(file, ref elemFolder);
                        }
                    }
                }
            }
            catch
            {
                // The fold element is already appended, so an exception such as an unreadable
                // folder leaves it holding whatever was added before the failure.
                iRet = -1;
            }

            return iRet;
        }

        /// <summary>
        /// Get the specified folders structure on the device.
        /// </summary>
        /// <param name="alFolders"></param>
        /// <param name="bFolder"></param>
        /// <param name="bFile"></param>
        /// <param name="bRecursive"></param>
        /// <param name="strOutXml"></param>
        /// <returns></returns>
        public static int XMWinMobileFileStructure(ref ArrayList alFolders, bool bFolder, bool bFile, bool bRecursive, out string strOutXml)
        {
            int iRet = 0;

            XmlDocument xmldoc = new XmlDocument();

            try
            {
                if (null != xmldoc)
                {
                    XmlElement elementRoot = xmldoc.CreateElement("flist");
                    if (null != elementRoot)
                    {
                        xmldoc.AppendChild(elementRoot);

                        // Folders are handled in list order and each entry is cast to string.
                        // Example: given "\My Documents" and then a path that does not exist, the
                        // first is listed, the second sets -6010 and stops the loop, and the XML
                        // still holds the first folder.
                        for (int i = 0; i < alFolders.Count; i++)
                        {
                            string strFolder = (string)alFolders[i];

                            if (Directory.Exists(strFolder))
                            {
                                // A partial failure inside one folder sets -1 without stopping the
                                // loop; a later missing folder replaces it with -6010.
                                if (0 != XMGetFolderInfo(strFolder, bFolder, bFile, bRecursive, ref elementRoot))
                                {
                                    iRet = -1;
                                }
                            }
                            else
                            {
                                iRet = -6010;
                                break;
                            }
                        }
                    }
                }
            }
            finally
            {
                // Serializing in finally sets the out string on every path out of the method; with
                // an empty list the result is just an empty flist element.
                strOutXml = xmldoc.OuterXml;
            }

            return iRet;
        }

        /// <summary>
        /// Create a new folder on the device.
        /// </summary>
        /// <param name="strFolder"></param>
        /// <returns></returns>
        public static int XMWinMobileCreateFolder(ref string strFolder)
        {
            int iRet = 0;

            try
            {
                // A folder that already exists counts as success with no change; CreateDirectory
                // also creates any missing parent folders.
                if (!Directory.Exists(strFolder))
                {
                    DirectoryInfo di = Directory.CreateDirectory(strFolder);
                    if (null == di)
                    {
                        iRet = -6014;
                    }
                }
            }
            catch
            {
                iRet = -6014;
            }

            return iRet;
        }

        /// <summary>
        /// Delete the specified folder on the device.
        /// </summary>
        /// <param name="strFolder"></param>
        /// <returns></returns>
        public static int XMWinMobileDelFolder(ref string strFolder)
        {
            int iRet = 0;
            
            try
            {
                // The delete is recursive, so every file and sub-folder goes too; a missing folder
                // and any exception both give -6014, and a failure midway can leave part of the
                // tree already removed.
                if (Directory.Exists(strFolder))
                {
                    Directory.Delete(strFolder, true);
                }
                else
                {
                    iRet = -6014;
                }
            }
            catch
            {
                iRet = -6014;
            }

            return iRet;
        }

        /// <summary>
        /// Delete the specified file on the device.
        /// </summary>
        /// <param name="strFile"></param>
        /// <returns></returns>
        public static int XMWinMobileDelFile(ref string strFile)
        {
            int iRet = 0;

            // There is no try block here, so an exception from File.Delete, for example on a
            // read-only file, reaches the caller instead of becoming -6014.
            if (File.Exists(strFile))
            {
                File.Delete(strFile);
            }
            else
            {
                iRet = -6014;
            }

            return iRet;
        }

        /// <summary>
        /// Rename the specified folder or file on the device.
        /// </summary>
        /// <param name="strSrc"></param>
        /// <param name="strDest"></param>
        /// <returns></returns>
        public static int XMWinMobileRename(ref string strSrc, ref string strDest)
        {
            int iRet = 0;

            // Folders are checked before files, and one Move call both renames and relocates;
            // exceptions from Move, for example when strDest already exists, reach the caller.
            if (Directory.Exists(strSrc))
            {
                Directory.Move(strSrc, strDest);
            }
            else if(File.Exists(strSrc))
            {
                File.Move(strSrc, strDest);
            }
            else
            {
                iRet = -6014;
            }

            return iRet;
        }
    }
}
