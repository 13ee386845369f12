/*
 * Drives the command channel end to end. Each test opens a Phone scope, sends messages by id and
 * body through PCLink.Message, and compares the answers with the envelope XMDoCommand builds.
 * Where a command touches files, the test also checks the result on disk. The tests cover the file
 * manager ids, sending files and folders back to a listening receiver, the native helper ids and
 * the refusal answer.
 */
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using NorneRo;
using PCApp;
using Xunit;

namespace NorneRoTests
{
    public class CommandTests
    {
        /// <summary>
        /// Builds the exact expected answer; pass the output already escaped, as XMDoCommand
        /// escapes it, and leave it null for commands that send no &lt;out&gt;.
        /// </summary>
        private static string Answer(int id, string ret, string output = null)
        {
            return "0<id>" + id + "</id><body><ret>" + ret + "</ret>" + (output == null ? "" : "<out>" + output + "</out>") + "</body>";
        }

        [Fact]
        public void FileManagerCommandsWorkOnTheDisk()
        {
            string root = Path.Combine(Path.GetTempPath(), "pc-fm");
            // Starts from an empty folder, so creating a/ succeeds and the later checks see only
            // this test's files.
            if (Directory.Exists(root))
            {
                Directory.Delete(root, true);
            }
            using (new Phone())
            {
                Assert.Equal(Answer(3, "0", root + "/a"), PCLink.Message(3, "<folder>" + root + "/a</folder>"));
                Assert.True(Directory.Exists(root + "/a"));
                File.WriteAllText(root + "/a/f.txt", "x");

                // The listing comes back escaped, so its tags show as &lt; and its attribute
                // quotes as &quot;; a folder that isn't there gives ret -6010.
                string list = PCLink.Message(2, "<folder>" + root + "</folder><bFolder>1</bFolder><bFile>1</bFile><bRecursive>1</bRecursive>");
                Assert.StartsWith("0<id>2</id><body><ret>0</ret><out>&lt;flist&gt;", list);
                Assert.Contains("fname=&quot;f.txt&quot;", list);
                Assert.StartsWith("0<id>2</id><body><ret>-6010</ret>", PCLink.Message(2, "<folder>" + root + "/none</folder>"));

                // Renaming the folder carries its file along, and the next check finds it under b.
                Assert.StartsWith("0<id>6</id><body><ret>0</ret>", PCLink.Message(6, "<src>" + root + "/a</src><dest>" + root + "/b</dest>"));
                Assert.True(File.Exists(root + "/b/f.txt"));
                Assert.StartsWith("0<id>5</id><body><ret>0</ret>", PCLink.Message(5, "<file>" + root + "/b/f.txt</file>"));
                Assert.False(File.Exists(root + "/b/f.txt"));
                Assert.StartsWith("0<id>4</id><body><ret>0</ret>", PCLink.Message(4, "<folder>" + root + "/b</folder>"));
                Assert.False(Directory.Exists(root + "/b"));
                Assert.StartsWith("0<id>4</id><body><ret>-6014</ret>", PCLink.Message(4, "<folder>" + root + "/b</folder>"));
            }
        }

        [Fact]
        public void FilesAndFoldersAreSentToThePc()
        {
            string src = Path.Combine(Path.GetTempPath(), "pc-send");
            string got = Path.Combine(Path.GetTempPath(), "pc-got");
            foreach (string dir in new[] { src, got })
            {
                if (Directory.Exists(dir))
                {
                    Directory.Delete(dir, true);
                }
            }
            Directory.CreateDirectory(src + "/album/inner");
            File.WriteAllText(src + "/one.txt", "one");
            File.WriteAllText(src + "/album/two.txt", "two");
            File.WriteAllText(src + "/album/inner/three.txt", "three");
            using (new Phone())
            {
                // The receiver is started first and given half a second to listen, because command
                // 7 connects back to the sender's address at the port in the body.
                Task<System.Collections.Generic.List<string>> files = Task.Run(() => PCLink.Receive(6200, got, 2));
                Thread.Sleep(500);
                // Ret 2 is the number of files listed, and the PC-side path D:\in\ is expected to
                // appear under got as D/in.
                Assert.Equal(Answer(7, "2"), PCLink.Message(7, "<port>6200</port><path>D:\\in\\</path><file>" + src + "/one.txt</file><file>" + src + "/album/two.txt</file>"));
                Assert.True(files.Wait(10000));
                Assert.Equal("one", File.ReadAllText(got + "/D/in/one.txt"));
                Assert.Equal("two", File.ReadAllText(got + "/D/in/two.txt"));

                Task<System.Collections.Generic.List<string>> folder = Task.Run(() => PCLink.Receive(6201, got, 2));
                Thread.Sleep(500);
                // For command 8, ret counts the one folder, not its files, and the folder's inner
                // tree must arrive intact.
                Assert.Equal(Answer(8, "1"), PCLink.Message(8, "<port>6201</port><path>D:\\copy</path><folder>" + src + "/album</folder>"));
                Assert.True(folder.Wait(10000));
                Assert.Equal("two", File.ReadAllText(got + "/D/copy/album/two.txt"));
                Assert.Equal("three", File.ReadAllText(got + "/D/copy/album/inner/three.txt"));
            }
        }

        [Fact]
        public void NativeHelperCommandsKeepTheDeviceStores()
        {
            string picture = Path.Combine(Path.GetTempPath(), "wall.jpg");
            File.WriteAllText(picture, "jpg");
            using (new Phone())
            {
                // clear=1 replaces the stored contacts and clear=0 adds to them, so the export
                // lists both, with the ampersand escaped in <out>.
                Assert.Equal(Answer(29, "1"), PCLink.Message(29, "<clear>1</clear><in>Ann 111</in>"));
                Assert.Equal(Answer(29, "1"), PCLink.Message(29, "<clear>0</clear><in>Bob &amp; Co 222</in>"));
                Assert.Equal(Answer(19, "2", "Ann 111\nBob &amp; Co 222"), PCLink.Message(19, ""));
                Assert.Equal(Answer(14, "1", "Bob &amp; Co 222"), PCLink.Message(14, "<in>Bob</in>"));
                Assert.Equal(Answer(11, "1"), PCLink.Message(11, "<in>Ann</in>"));
                Assert.Equal(Answer(19, "1", "Bob &amp; Co 222"), PCLink.Message(19, ""));
                // After all contacts are deleted, the export answers ret 0 with an empty <out>.
                Assert.Equal(Answer(13, "1"), PCLink.Message(13, ""));
                Assert.Equal(Answer(10, "0", ""), PCLink.Message(10, ""));

                Assert.Equal(Answer(12, "1"), PCLink.Message(12, "<in>to 555: hello</in>"));
                Assert.Equal(Answer(26, "1"), PCLink.Message(26, "<in>from 777: bye</in>"));
                Assert.Equal(Answer(31, "1", "from 777: bye"), PCLink.Message(31, "<in>777</in>"));

                Assert.Equal(Answer(33, "1", "Stand-in Device|Windows Mobile"), PCLink.Message(33, ""));
                // The picture is written beforehand so command 37 finds a real file; a missing one
                // is refused in the last test.
                Assert.Equal(Answer(37, "1"), PCLink.Message(37, "<in>" + picture + "</in>"));
                Assert.Contains("stwater_", File.ReadAllText(Phone.Folder + "device/wallpaper.txt"));
            }
        }

        [Fact]
        public void UnknownIdOrBadBodyIsRefusedAndServingGoesOn()
        {
            string refused = global::NorneRo.Properties.Resources.XMPCRequestMatch;
            using (new Phone())
            {
                Assert.Equal(Answer(99, "-1", refused), PCLink.Message(99, ""));
                // A body that isn't well-formed XML still gets its own id echoed, because the id
                // is cut out before parsing.
                Assert.Equal(Answer(11, "-1", refused), PCLink.Message(11, "<in>a</b>"));
                // Command 37 sends no <out> on success, so an <out> here shows that the exception
                // path ran.
                Assert.Equal(Answer(37, "-1", refused), PCLink.Message(37, "<in>/no/such.jpg</in>"));
                Assert.Equal(Answer(33, "1", "Stand-in Device|Windows Mobile"), PCLink.Message(33, ""));
            }
        }
    }
}
