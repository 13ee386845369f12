/*
 * Starts the main form and checks what it shows and opens: the six image buttons and the ad
 * control, exit stopping the two listeners, the file manager creating each category folder, the
 * web list built from page folders, and the LAN tips that depend on a Wi-Fi environment variable.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using NorneRo;
using Xunit;

namespace NorneRoTests
{
    public class StartTests
    {
        [Fact]
        public void MainMenuOpensWithSixButtonsAndTheAdAndExitCloses()
        {
            // There is no using block here, because exit disposes the form itself and the test
            // checks that instead.
            Phone phone = new Phone();
            Assert.Equal(6, Phone.Ui(phone.Form, () => phone.Form.Controls.OfType<global::Button.ImageButton>().Count()));
            Assert.Single(Phone.Ui(phone.Form, () => phone.Form.Controls.OfType<YoumiAd.WM.AdControl>().ToList()));

            Phone.Click(phone.Form, "btnExit");
            // Exit counts as finished once neither port is listening any more.
            Phone.WaitFor(() => !Phone.Listening(5051) && !Phone.Listening(5052));
            Assert.True(phone.Form.IsDisposed);
        }

        [Fact]
        public void FileManagerCategoriesCreateTheirFoldersAndOpenThem()
        {
            using (Phone phone = new Phone())
            {
                Phone.Click(phone.Form, "btnFileManager");
                FrmFileManager manager = Phone.OpenForm<FrmFileManager>();
                string[,] buttons = { { "btnBook", "Book" }, { "btnImage", "Image" }, { "btnVideo", "Video" },
                    { "btnAudio", "Audio" }, { "btnSoft", "Soft" }, { "btnUrl", "Url" }, { "btnOther", "Other" } };
                for (int i = 0; i < buttons.GetLength(0); i++)
                {
                    // Each category folder is deleted first, so the click itself must create it.
                    if (Directory.Exists(Phone.Folder + buttons[i, 1]))
                    {
                        Directory.Delete(Phone.Folder + buttons[i, 1], true);
                    }
                    // fexplore.exe is started with the folder; a failure to start it throws here.
                    Phone.Click(manager, buttons[i, 0]);
                    Assert.True(Directory.Exists(Phone.Folder + buttons[i, 1]), buttons[i, 1]);
                }
                Phone.Click(manager, "btnReturn");
                Assert.True(manager.IsDisposed);
            }
        }

        [Fact]
        public void WebListsARowForEachPageFolder()
        {
            if (Directory.Exists(Phone.Folder + "Web"))
            {
                Directory.Delete(Phone.Folder + "Web", true);
            }
            // One folder holds a page and one does not; only the first should give a row, showing
            // the page's title.
            Directory.CreateDirectory(Phone.Folder + "Web/news");
            File.WriteAllText(Phone.Folder + "Web/news/page.xml", "<root><title>Today</title><body>Rain</body></root>");
            Directory.CreateDirectory(Phone.Folder + "Web/nopage");
            using (Phone phone = new Phone())
            {
                Phone.Click(phone.Form, "btnFileManager");
                FrmFileManager manager = Phone.OpenForm<FrmFileManager>();
                Phone.Click(manager, "btnWeb");
                FrmListView list = Phone.OpenForm<FrmListView>();
                ListView view = Phone.Field<ListView>(list, "lvFileManager");
                string[] titles = Phone.Ui(view, () => view.Items.Cast<ListViewItem>().Select(i => i.SubItems[1].Text).ToArray());
                Assert.Equal(new[] { "Today" }, titles);
                // Listing the folders also writes page.html next to page.xml, holding the body
                // text.
                Assert.Contains("Rain", File.ReadAllText(Phone.Folder + "Web/news/page.html"));
                Phone.Close(list);
                Phone.Close(manager);
            }
        }

        [Fact]
        public void LanTipsShowWithWifiAndTheMessageWithout()
        {
            using (Phone phone = new Phone())
            {
                Phone.Click(phone.Form, "btnLANFile");
                FrmLANTips tips = Phone.OpenForm<FrmLANTips>();
                Assert.Equal(global::NorneRo.Properties.Resources.XMLANTipsText, Phone.Field<Label>(tips, "lblTips").Text);
                Phone.Close(tips);
            }
            // A value of 0 makes the phone report no Wi-Fi; the finally block clears the variable
            // so later Phones see Wi-Fi again.
            Environment.SetEnvironmentVariable("XMDEVICE_WIFI", "0");
            try
            {
                using (Phone phone = new Phone())
                {
                    // once at the start, once from the button
                    Assert.Equal(global::NorneRo.Properties.Resources.XMUnConnectWiFi, phone.AnswerMessageBox());
                    // Without Wi-Fi the same message appears twice: once when the Phone starts,
                    // and again when the button is clicked.
                    Phone.Click(phone.Form, "btnLANFile", modal: true);
                    Assert.Equal(global::NorneRo.Properties.Resources.XMUnConnectWiFi, phone.AnswerMessageBox());
                }
            }
            finally
            {
                Environment.SetEnvironmentVariable("XMDEVICE_WIFI", null);
            }
        }
    }
}
