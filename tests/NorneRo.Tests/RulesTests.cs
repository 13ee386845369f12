/*
 * Checks helper rules without the UI: how CXMZip.unZipFile treats archive entries, how the saved
 * update choice is read from update.xml, and which category folder a file suffix maps to.
 */
using System.IO;
using System.IO.Compression;
using NorneRo;
using Xunit;

namespace NorneRoTests
{
    public class RulesTests
    {
        [Fact]
        public void UnzipSkipsEntriesThatLeaveTheTargetAndNamesTheTopLevelFile()
        {
            // The temp folder is deleted and recreated so that ZipFile.Open in Create mode does
            // not find an old pack.zip.
            string root = Path.Combine(Path.GetTempPath(), "unzip-rule");
            if (Directory.Exists(root))
            {
                Directory.Delete(root, true);
            }
            Directory.CreateDirectory(root + "/into");
            using (ZipArchive zip = ZipFile.Open(root + "/pack.zip", ZipArchiveMode.Create))
            {
                // Each entry's text is its own name, so an extracted file shows which entry it
                // came from.
                foreach (string name in new[] { "../evil.txt", "kept.txt" })
                {
                    using (StreamWriter w = new StreamWriter(zip.CreateEntry(name).Open()))
                    {
                        w.Write(name);
                    }
                }
            }
            // The entry whose path climbs above the target is skipped, and the returned name is
            // that of the kept top-level file.
            Assert.Equal("kept.txt", CXMZip.unZipFile(root + "/pack.zip", root + "/into"));
            Assert.Equal("kept.txt", File.ReadAllText(root + "/into/kept.txt"));
            Assert.False(File.Exists(root + "/evil.txt"));
        }

        [Fact]
        public void AutoUpdateIsOffOnlyForTheExactSavedFalse()
        {
            string file = Phone.Folder + "user/update.xml";
            // Called once before the file is touched, as the other tests do; the finally block
            // saves false again for later tests.
            CXMUserInfo.XMIsAutoUpdate();
            try
            {
                File.Delete(file);
                // With no file, updates are on. Only the exact lowercase text false turns them
                // off, and a truncated file is also read as off.
                Assert.True(CXMUserInfo.XMIsAutoUpdate());
                File.WriteAllText(file, "<alnetia><Update>False</Update></alnetia>");
                Assert.True(CXMUserInfo.XMIsAutoUpdate());
                File.WriteAllText(file, "<alnetia><Update>false</Update></alnetia>");
                Assert.False(CXMUserInfo.XMIsAutoUpdate());
                File.WriteAllText(file, "<alnetia><Update>");
                Assert.False(CXMUserInfo.XMIsAutoUpdate());
            }
            finally
            {
                CXMUserInfo.WriteUpdateInfo(false);
            }
        }

        [Fact]
        public void SuffixesChooseTheirCategoryFolder()
        {
            Assert.Equal("Book", CXMUserInfo.GetFolderBySuffix("TXT"));
            Assert.Equal("Image", CXMUserInfo.GetFolderBySuffix("jpeg"));
            Assert.Equal("Audio", CXMUserInfo.GetFolderBySuffix("ogg"));
            Assert.Equal("Video", CXMUserInfo.GetFolderBySuffix("rmvb"));
            Assert.Equal("Soft", CXMUserInfo.GetFolderBySuffix("cab"));
            Assert.Equal("Url", CXMUserInfo.GetFolderBySuffix("html"));
            // Suffixes match regardless of case and without a leading dot; a suffix given with its
            // dot falls back to Other.
            Assert.Equal("Other", CXMUserInfo.GetFolderBySuffix(".jpg"));
        }
    }
}
