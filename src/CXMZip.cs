/*
 * Extracts a zip archive into a target directory with SharpZipLib, skipping any entry whose name
 * is rooted or contains a dot-only segment. unZipFile walks the entries in archive order, checks
 * each one with IsEntryInsideTarget, creates the needed subfolders and copies each file's bytes
 * out. It returns the name of the last file found at the archive root, or empty when there is none
 * or extraction fails.
 */
using System;
using System.IO ;
using System.Windows.Forms;

namespace NorneRo
{
    using ICSharpCode.SharpZipLib.Zip;
    using ICSharpCode.SharpZipLib.GZip;
    class CXMZip
    {
        /// <summary>
        /// 解压*.zip文件,并存储到目标目录(fileDir)中去
        /// </summary>
        /// <param name="TargetFile">完整源文件路径名称</param>
        /// <param name="fileDir">目标目录</param>
        /// <returns></returns>
        public static string unZipFile( string TargetFile,  string fileDir)
        {
            // Each root-level file overwrites this, so when there are several root files the last
            // one in archive order is returned.
            String rootFile="";//在压缩文件中最上层的文件名称
            ZipInputStream s = null;
            FileStream streamWriter = null;
            try
            {
                //读取压缩文件(zip文件)准备解压缩
                s = new ZipInputStream(File.OpenRead(TargetFile.Trim()));
                ZipEntry theEntry;
                string path = fileDir;//解压出来的文件保存的路径

                string rootDir = "";//根目录下的第一个子文件夹的名称
                while ((theEntry = s.GetNextEntry()) != null)
                {
                    if (!IsEntryInsideTarget(theEntry.Name))
                    {
                        continue;
                    }

                    // rootDir keeps the directory part up to and including its first backslash:
                    // "docs\sub" becomes "docs\", while "docs" stays "docs".
                    rootDir = Path.GetDirectoryName(theEntry.Name);//得到根目录下的第一级子文件夹的名称
                    if (rootDir.IndexOf("\\") >= 0)
                    {
                        rootDir = rootDir.Substring(0, rootDir.IndexOf("\\") + 1);
                    }
                    string dir = Path.GetDirectoryName(theEntry.Name);//根目录下的第一级子文件夹的下的文件夹的名称
                    string fileName = Path.GetFileName(theEntry.Name);//根目录下的文件名称
                    // Every entry with a directory part takes this branch, so its folder under
                    // fileDir is created at any depth before the file is written.
                    if (dir != "")//创建根目录下的子文件夹,不限制级别
                    {
                        path = fileDir + "\\" + dir;//在指定的目录(fileDir)下创建子文件夹
                        if (!Directory.Exists(path))
                        {
                            //缺省情况下,theEntry.Name获取的是根目录下的文件或文件夹的名称,当文件夹为空时,显示文件夹名称,文件显示文件名;当文件夹不为空时,肯定是先显示出所有的根目录下的文件,然后接着显示文件夹的名称
                            //当打开文件夹时才能获得文件夹下的名称.
                            Directory.CreateDirectory(path);
                        }
                    }
                    else if (dir == "" && fileName != "")//根目录下的文件
                    {
                        path = fileDir;
                        rootFile = fileName;
                    }
                    else if (dir != "" && fileName != "")//根目录下的第一级子文件夹下的文件
                    {
                        if (dir.IndexOf("\\") > 0)//指定文件保存的路径
                        {
                            path = fileDir + "\\" + dir;
                        }

                    }
                    // For a one-level folder such as "docs", dir equals rootDir and path stays
                    // fileDir\docs. For root files both are empty, so path becomes fileDir plus a
                    // separator.
                    if (dir == rootDir)//判断是不是需要保存在根目录下的文件
                    {
                        path = fileDir + "\\" + rootDir;
                    }

                    //以下为解压zip文件的基本步骤
                    if (fileName != String.Empty)
                    {
                        // File.Create overwrites any existing file of the same name. Folder-only
                        // entries have an empty file name and write nothing.
                        streamWriter = File.Create(path + "\\" + fileName);//创建文件

                        int size = 2048;
                        byte[] data = new byte[2048];
                        while (true)
                        {
                            // ZipInputStream.Read returns only bytes of the current entry and
                            // returns 0 at its end, which ends the copy loop for this entry.
                            size = s.Read(data, 0, data.Length);
                            if (size > 0)
                            { 
                                streamWriter.Write(data, 0, size); //PK解压文件 
                                //调用写文件写入的数据到目标文件
                            }
                            else
                                break;
                        }
                        streamWriter.Close();
                    }
                }
                s.Close();
                return rootFile;
            }
            catch (Exception ex)
            {
                if (streamWriter != null)
                {
                    streamWriter.Close();
                }
                if (s != null)
                {
                    s.Close();
                }
                // Errors are shown to the user; the caller gets only an empty string, which is
                // also the result for an archive with no root-level file.
                MessageBox .Show (ex.Message );
                return string.Empty ;
            }
        }

        /// <summary>
        /// 判断压缩包中的条目名称是否位于目标目录之内
        /// </summary>
        private static bool IsEntryInsideTarget(string entryName)
        {
            if (Path.IsPathRooted(entryName))
            {
                return false;
            }
            foreach (string part in entryName.Split('/', '\\'))
            {
                string p = part.Trim();
                // Rejects any segment made only of two or more dots after trimming spaces, such as
                // ".." or " ... ". A single "." and the empty segments from doubled slashes pass,
                // so "a/../b.txt" is rejected and "a/./b.txt" is accepted.
                if (p.Length >= 2 && p.Trim('.').Length == 0)
                {
                    return false;
                }
            }
            return true;
        }
    }
}
