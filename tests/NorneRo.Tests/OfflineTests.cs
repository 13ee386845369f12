/*
 * Drives the offline-file feature through its forms. Files are dropped into alice's queue folder
 * on the server side, the login form is filled in from the main menu, and the list, download,
 * delete and settings actions are checked against what they leave on disk and in user.xml. The
 * helpers build the queue contents and read back list titles and saved XML nodes. Each test runs
 * in the same order: queue files, start a Phone, log in, wait for the list, act, and close the
 * forms before the Phone is disposed.
 */
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using NorneRo;
using Xunit;

namespace NorneRoTests
{
    public class OfflineTests
    {
        /// <summary>
        /// Folder the tests write queued files into; after logging in as alice, the files placed
        /// here are expected to show in her offline list.
        /// </summary>
        private static readonly string Queue = Path.Combine(Phone.ServerData, "files", "alice");

        /// <summary>
        /// File.WriteAllBytes overwrites an existing file of the same name, so tests can queue the
        /// same name again on later runs.
        /// </summary>
        private static void Queued(string name, byte[] bytes)
        {
            File.WriteAllBytes(Path.Combine(Queue, name), bytes);
        }

        /// <summary>
        /// ZipArchiveMode.Create opens the file with CreateNew, so the queue must not already hold
        /// that name; the download test empties the queue first for this reason.
        /// </summary>
        private static void QueuedZip(string name, string entry, string text)
        {
            using (ZipArchive zip = ZipFile.Open(Path.Combine(Queue, name), ZipArchiveMode.Create))
            using (StreamWriter w = new StreamWriter(zip.CreateEntry(entry).Open()))
            {
                // The writer is disposed before the archive, so the entry's text is flushed into
                // the entry before the archive is written out.
                w.Write(text);
            }
        }

        /// <summary>Opens the login from the main menu, fills it in and confirms.</summary>
        private static FrmLogin Login(Phone phone, string user, string password, bool remember = true)
        {
            Phone.Click(phone.Form, "btnOfflineFile", modal: true);
            FrmLogin login = Phone.OpenForm<FrmLogin>();
            // The fields are set inside Phone.Ui, the same helper every control read and write in
            // these tests goes through.
            Phone.Ui(login, () =>
            {
                Phone.Field<TextBox>(login, "tbxUsername").Text = user;
                Phone.Field<TextBox>(login, "txbPwd").Text = password;
                return Phone.Field<CheckBox>(login, "cbRememberPwd").Checked = remember;
            });
            // The form is returned even though confirming may close it, so callers can wait on its
            // Visible or IsDisposed state.
            Phone.Click(login, "btnConfirm", modal: true);
            return login;
        }

        private static string[] Titles(FrmOfflineFiles files)
        {
            ListView view = Phone.Field<ListView>(files, "lvFiles");
            // Titles are sorted, so callers can compare or search them without depending on the
            // order the list view shows.
            return Phone.Ui(view, () => view.Items.Cast<ListViewItem>().Select(i => i.Text).OrderBy(t => t).ToArray());
        }

        private static string Saved(string node)
        {
            XmlDocument doc = new XmlDocument();
            doc.Load(Phone.Folder + "user/user.xml");
            // SelectSingleNode returns null for a missing node, and InnerText then throws, so an
            // absent node fails the test instead of reading as an empty string.
            return doc.SelectSingleNode("alnetia/User/" + node).InnerText;
        }

        [Fact]
        public void LoginChecksThePairAndRemembersTheUser()
        {
            // The queued file gives the later successful login something to list.
            Queued("hello.txt", new byte[] { 1, 2, 3 });
            using (Phone phone = new Phone())
            {
                // A wrong pair is rejected with the invalid-pair message. Because remember keeps
                // its default of true, the wrong password is still written to user.xml, as the
                // assertion below checks.
                FrmLogin login = Login(phone, "alice", "wrong");
                Assert.Equal(global::NorneRo.Properties.Resources.XMUserPwdInvalid, phone.AnswerMessageBox());
                Phone.WaitFor(() => !login.Visible);
                Phone.Unwind();
                Assert.Equal("wrong", Saved("password"));

                // With the correct pair and remember turned off, the name is kept, an empty
                // password is saved, and the offline list opens.
                Login(phone, "alice", "secret", remember: false);
                FrmOfflineFiles files = Phone.OpenForm<FrmOfflineFiles>();
                Phone.WaitFor(() => Titles(files).Contains("hello.txt"));
                Assert.Equal("alice", Saved("name"));
                Assert.Equal("", Saved("password"));
                Phone.Close(files);

                // Reopening the login shows the remembered name. After clearing it and confirming,
                // the form stays open, so an empty user name is refused without closing the
                // dialog.
                Phone.Click(phone.Form, "btnOfflineFile", modal: true);
                login = Phone.OpenForm<FrmLogin>();
                Assert.Equal("alice", Phone.Ui(login, () => Phone.Field<TextBox>(login, "tbxUsername").Text));
                Phone.Ui(login, () => Phone.Field<TextBox>(login, "tbxUsername").Text = "");
                Phone.Click(login, "btnConfirm");
                Assert.False(login.IsDisposed);
                Phone.Close(login);
            }
        }

        [Fact]
        public void FilesAreListedOnlyForTheUsersKey()
        {
            // 2048 zero bytes give a known size to look for in the listing XML.
            Queued("list.avi", new byte[2048]);
            string key;
            // The check hands back a key through its out parameter, and the listing is fetched
            // with that key; any other key gives an empty string rather than an error.
            Assert.True(CXMUserAuthentic.IsValidXMUser("alice", "secret", out key));
            string xml = CXMUserAuthentic.XMGetOfflineFilesXmlFromServer("alice", key);
            Assert.Contains("<title>list.avi</title><type>avi</type><size>2048</size>", xml);
            Assert.Equal("", CXMUserAuthentic.XMGetOfflineFilesXmlFromServer("alice", "not" + key));
            Assert.False(CXMUserAuthentic.IsValidXMUser("nobody", "secret", out key));
        }

        [Fact]
        public void DownloadPutsPlainZippedAndWebFilesInTheirFolders()
        {
            // The queue is emptied so the list holds exactly the three files queued below, and so
            // QueuedZip can create its archives.
            foreach (string file in Directory.GetFiles(Queue))
            {
                File.Delete(file);
            }
            Queued("plain.txt", new byte[] { 65, 66 });
            QueuedZip("song.zip", "inner.mp3", "ID3 tune");
            // This archive is expected to unpack into Web/XMediaWebNews, while song.zip ends up in
            // Other; the waits below check both.
            QueuedZip("XMediaWebNews.zip", "news.xml", "<root><title>Today</title><body>Rain</body></root>");
            using (Phone phone = new Phone())
            {
                Login(phone, "alice", "secret");
                FrmOfflineFiles files = Phone.OpenForm<FrmOfflineFiles>();
                ListView view = Phone.Field<ListView>(files, "lvFiles");
                Phone.WaitFor(() => Titles(files).Length == 3);

                // Cancel stops the download and removes the part file.
                FrmXMProgress progress = Phone.Field<FrmXMProgress>(phone.Form, "m_frmProgress");
                // BCancel is set before the download starts; the wait below ends once something
                // resets the flag to false.
                progress.BCancel = true;
                Phone.Ui(view, () => view.Items[Titles(files).ToList().IndexOf("plain.txt")].Selected = true);
                Phone.Click(files, "menuDownload");
                Phone.WaitFor(() => !progress.BCancel);
                // The pause gives late writes or cleanup time to finish before the folders are
                // checked.
                Thread.Sleep(500);
                Assert.False(File.Exists(Phone.Folder + "Book/plain.txt"));
                Assert.Empty(Directory.GetFiles(Phone.Folder + "Tmp"));

                // The assignment inside All evaluates to true, so every item is selected.
                Phone.Ui(view, () => view.Items.Cast<ListViewItem>().All(i => i.Selected = true));
                Phone.Click(files, "menuDownload");
                Phone.WaitFor(() => File.Exists(Phone.Folder + "Book/plain.txt") && File.Exists(Phone.Folder + "Other/song.zip")
                    && File.Exists(Phone.Folder + "Web/XMediaWebNews/news.xml"));
                Assert.Equal("AB", File.ReadAllText(Phone.Folder + "Book/plain.txt"));
                // The file in Other must end up holding the entry's text rather than the archive
                // bytes; the wait covers that write finishing after the file first appears.
                Phone.WaitFor(() => File.ReadAllText(Phone.Folder + "Other/song.zip") == "ID3 tune");
                Phone.Close(files);
            }
        }

        [Fact]
        public void DeleteEmptiesTheQueueAndTheList()
        {
            Queued("gone.txt", new byte[] { 1 });
            using (Phone phone = new Phone())
            {
                Login(phone, "alice", "secret");
                FrmOfflineFiles files = Phone.OpenForm<FrmOfflineFiles>();
                Phone.WaitFor(() => Titles(files).Length > 0);
                // No item is selected, yet both the list and the queue folder end up empty.
                Phone.Click(files, "menuDelete");
                Assert.Empty(Titles(files));
                Assert.Empty(Directory.GetFiles(Queue));
                Phone.Close(files);
            }
        }

        [Fact]
        public void SettingsShowAndSaveTheUpdateChoice()
        {
            CXMUserInfo.XMIsAutoUpdate();
            // The saved choice is forced to false before the Phone starts, so the box opens
            // unchecked.
            CXMUserInfo.WriteUpdateInfo(false);
            using (Phone phone = new Phone())
            {
                Phone.Click(phone.Form, "btnSet", modal: true);
                FrmSet set = Phone.OpenForm<FrmSet>();
                CheckBox box = Phone.Field<CheckBox>(set, "cbAutoUpdate");
                Assert.False(Phone.Ui(box, () => box.Checked));
                // Clicking the box saves the choice at once, without confirming the form.
                Phone.Click(set, "cbAutoUpdate");
                Assert.True(CXMUserInfo.XMIsAutoUpdate());
                Phone.Close(set);

                Phone.Click(phone.Form, "btnSet", modal: true);
                set = Phone.OpenForm<FrmSet>();
                box = Phone.Field<CheckBox>(set, "cbAutoUpdate");
                Assert.True(Phone.Ui(box, () => box.Checked));
                // Clicking again turns updates back off, leaving the setting false for other
                // tests, as the final assertion confirms.
                Phone.Click(set, "cbAutoUpdate");
                Phone.Close(set);
            }
            Assert.False(CXMUserInfo.XMIsAutoUpdate());
        }
    }
}
