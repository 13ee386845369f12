/*
 * Checks the update offer at startup against a fake server: a version file and package under the
 * server's update folder, the saved auto-update choice, and a local proxy that returns scripted
 * HTTP answers. Each start gets two seconds to look for an update, and no open message box means
 * nothing was offered. A failed download must leave no package and no install log. A complete one
 * replaces the old package, records it in wceload.log and ends the program.
 */
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using NorneRo;
using Xunit;

namespace NorneRoTests
{
    /// <summary>Runs last: once the program has exited through Application.Exit, Mono's
    /// Windows Forms can't start it again in this process.</summary>
    public class UpdateTests
    {
        [Fact]
        public void UpdateAtStartInstallsANewerVersionOnlyWhenSetAndAnswered()
        {
            string update = Path.Combine(Phone.ServerData, "update");
            Directory.CreateDirectory(update);
            File.WriteAllText(Path.Combine(update, "NorneRo.cab"), "package");
            CXMUserInfo.XMIsAutoUpdate();
            try
            {
                // With the server at 1.0 and updates on, no question is asked.
                File.WriteAllText(Path.Combine(update, "version.txt"), "1.0");
                CXMUserInfo.WriteUpdateInfo(true);
                using (new Phone())
                {
                    Thread.Sleep(2000);
                    Assert.DoesNotContain(Phone.OpenForms(), f => f.GetType().Name == "MessageBoxForm");
                }

                // With 1.1 on the server but updates turned off, nothing is asked either.
                File.WriteAllText(Path.Combine(update, "version.txt"), "1.1");
                CXMUserInfo.WriteUpdateInfo(false);
                using (new Phone())
                {
                    Thread.Sleep(2000);
                    Assert.DoesNotContain(Phone.OpenForms(), f => f.GetType().Name == "MessageBoxForm");
                }

                CXMUserInfo.WriteUpdateInfo(true);
                // An error page instead of the version line asks nothing.
                IWebProxy proxy = WebRequest.DefaultWebProxy;
                // The body is the 52-character version line, matching the declared Content-Length,
                // with the version and the package location split by a bar.
                string newer = "HTTP/1.1 200 OK\r\nContent-Length: 52\r\n\r\n1.1|http://update.example/wapsoft/update/NorneRo.cab";
                // The answers are used in order. First the error page for the first start. Then a
                // version line and a package cut off after 4 of 100000 declared bytes. Then a
                // version line and a chunked package that announces a second chunk but sends only
                // four of its bytes.
                TcpListener answering = Answering("HTTP/1.1 200 OK\r\nContent-Length: 17\r\n\r\n<html>busy</html>",
                    newer, "HTTP/1.1 200 OK\r\nContent-Length: 100000\r\n\r\npart",
                    newer, "HTTP/1.1 200 OK\r\nTransfer-Encoding: chunked\r\n\r\n4\r\npart\r\n400\r\nhalf");
                // Sending all WebRequest traffic through the local proxy lets it answer whichever
                // host the program asks for.
                WebRequest.DefaultWebProxy = new WebProxy("127.0.0.1", ((IPEndPoint)answering.LocalEndpoint).Port);
                try
                {
                    using (new Phone())
                    {
                        Thread.Sleep(2000);
                        Assert.DoesNotContain(Phone.OpenForms(), f => f.GetType().Name == "MessageBoxForm");
                    }

                    // A package whose connection drops half way, with a length or in chunks, is not
                    // installed.
                    for (int i = 0; i < 2; i++)
                    {
                        using (Phone phone = new Phone())
                        {
                            // Answering Yes starts the download; afterwards the program must still
                            // be running, with no install log and no partial package left in Tmp.
                            Assert.Equal(global::NorneRo.Properties.Resources.XMUpdateMsg, phone.AnswerMessageBox(DialogResult.Yes));
                            Thread.Sleep(2000);
                            Assert.False(Phone.Exited);
                            Assert.False(File.Exists(Phone.Folder + "wceload.log"));
                            Assert.False(File.Exists(Phone.Folder + "Tmp/NorneRo.cab"));
                        }
                    }
                }
                finally
                {
                    // The default proxy is restored and the listener stopped, so the final start
                    // reaches the normal fake server.
                    WebRequest.DefaultWebProxy = proxy;
                    answering.Stop();
                }

                // The package of an earlier update is replaced.
                Directory.CreateDirectory(Phone.Folder + "update");
                // An older package already sits in the update folder and must be overwritten by
                // the download.
                File.WriteAllText(Phone.Folder + "update/NorneRo.cab", "old package");
                using (Phone phone = new Phone())
                {
                    Assert.Equal(global::NorneRo.Properties.Resources.XMUpdateMsg, phone.AnswerMessageBox(DialogResult.Yes));
                    Phone.WaitFor(() => Phone.Exited);
                }
                Assert.Equal("package", File.ReadAllText(Phone.Folder + "update/NorneRo.cab"));
                // The install log must name the installed package by its backslash path under the
                // phone folder.
                Assert.Contains(Phone.Folder + "update\\NorneRo.cab", File.ReadAllText(Phone.Folder + "wceload.log"));
            }
            finally
            {
                Directory.Delete(update, true);
            }
        }

        /// <summary>A proxy that answers the requests with the raw HTTP answers in turn, each on a
        /// connection that it closes then, until it is stopped.</summary>
        private static TcpListener Answering(params string[] answers)
        {
            // Port 0 lets the system pick a free port, which the caller reads back from
            // LocalEndpoint.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            new Thread(() =>
            {
                // When the listener is stopped while the thread waits in AcceptTcpClient, a
                // SocketException is thrown and the thread ends quietly; it also ends once the
                // answers run out.
                try
                {
                    foreach (string answer in answers)
                    {
                        // Disposing the client closes the connection after each answer, which is
                        // what ends the cut-short and chunked bodies early.
                        using (TcpClient client = listener.AcceptTcpClient())
                        {
                            StreamReader reader = new StreamReader(client.GetStream());
                            // Request lines are read up to the blank line that ends the headers; a
                            // request body is never read.
                            while (!string.IsNullOrEmpty(reader.ReadLine()))
                            {
                            }
                            byte[] bytes = Encoding.ASCII.GetBytes(answer);
                            client.GetStream().Write(bytes, 0, bytes.Length);
                        }
                    }
                }
                catch (SocketException)
                {
                }
            }) { IsBackground = true }.Start();
            return listener;
        }
    }
}
