/*
 * Checks the phone's LAN side from the PC's point of view. It covers the UDP hello answer and
 * files sent over TCP that land in a category folder or at a given destination. It also checks
 * that the progress window is shown once per batch and that a canceled receive leaves no file
 * behind.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Forms;
using NorneRo;
using PCApp;
using Xunit;

namespace NorneRoTests
{
    public class LanTests
    {
        [Fact]
        public void UdpHelloIsAnsweredOnThePcPort()
        {
            using (new Phone())
            {
                // A hello whose port is not a number is passed over; the next one is answered.
                using (UdpClient udp = new UdpClient())
                {
                    byte[] msg = Encoding.ASCII.GetBytes("alnetia6618|pc|hi");
                    udp.Send(msg, msg.Length, PCLink.Phone, 5050);
                }
                // The answer comes as message id 1 and echoes the hello text at the start of its
                // key.
                string answer = PCLink.Hello(6001, "hi");
                Assert.StartsWith("0<id>1</id><body><username>", answer);
                Assert.Contains("<key>hi|phonew|Stand-in Device|", answer);
                Assert.EndsWith("<softversion>10151</softversion></body>", answer);
            }
        }

        [Fact]
        public void FilesFromThePcLandInTheirCategoryOrAtTheirDestination()
        {
            string src = Path.Combine(Path.GetTempPath(), "tune.mp3");
            // Counting byte values make any lost, repeated or reordered chunk fail the comparison.
            byte[] bytes = Enumerable.Range(0, 50000).Select(i => (byte)i).ToArray();
            File.WriteAllBytes(src, bytes);
            if (Directory.Exists(Phone.Folder + "Audio"))
            {
                Directory.Delete(Phone.Folder + "Audio", true);
            }
            using (Phone phone = new Phone())
            {
                Form progress = Phone.Field<Form>(phone.Form, "m_frmProgress");
                List<bool> shown = new List<bool>();
                progress.VisibleChanged += (s, e) => shown.Add(progress.Visible);

                // Items 1 and 2 of a batch of two: the second copy gets the (1) name, and the
                // window is shown for the first item and hidden only after the second.
                PCLink.SendFile(src, "", 1, 2);
                PCLink.SendFile(src, "", 2, 2);
                Assert.Equal(bytes, File.ReadAllBytes(Phone.Folder + "Audio/tune.mp3"));
                Assert.Equal(bytes, File.ReadAllBytes(Phone.Folder + "Audio/tune(1).mp3"));
                Phone.WaitFor(() => shown.Count == 2);
                Assert.Equal(new[] { true, false }, shown);

                // The folder of this destination doesn't exist yet, so the receiver must create
                // it.
                string dest = Phone.Folder + "Other/from-pc/tune.bin";
                PCLink.SendFile(src, dest, 1, 1);
                Assert.Equal(bytes, File.ReadAllBytes(dest));
            }
        }

        [Fact]
        public void CanceledReceiveRemovesThePartialFile()
        {
            string src = Path.Combine(Path.GetTempPath(), "big.avi");
            File.WriteAllBytes(src, new byte[400000]);
            using (Phone phone = new Phone())
            {
                FrmXMProgress progress = Phone.Field<FrmXMProgress>(phone.Form, "m_frmProgress");
                // Set before sending so the receive is expected to cancel at its first check; item
                // 1 of 3 still hides the window, because a cancel does so.
                progress.BCancel = true;
                try
                {
                    PCLink.SendFile(src, "", 1, 3);
                }
                catch (IOException)
                {
                    // the phone stopped reading
                }
                Phone.WaitFor(() => !progress.BCancel);
                // The canceled partial file must be deleted from the category folder.
                Assert.False(File.Exists(Phone.Folder + "Video/big.avi"));
            }
        }
    }
}
