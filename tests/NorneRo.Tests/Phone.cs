using System;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using NorneRo;
using Servers;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]
[assembly: Xunit.TestCollectionOrderer("NorneRoTests.UpdateLast", "NorneRo.Tests")]

namespace NorneRoTests
{
    /// <summary>
    /// Opens the program's main form, as Program.Main does, and drives its forms.
    /// The first use points the program's servers and device at this machine.
    /// </summary>
    sealed class Phone : IDisposable
    {
        public static readonly string Folder = CXMUserInfo.GetCurrentPath();
        public static readonly string ServerData = Path.Combine(Path.GetTempPath(), "norne-serverdata");

        static Phone()
        {
            foreach (string dir in new[] { "Web", "Other", "Book", "Image", "Audio", "Video", "Soft", "Url", "user", "Tmp", "update", "device" })
            {
                if (Directory.Exists(Folder + dir))
                {
                    Directory.Delete(Folder + dir, true);
                }
            }
            if (Directory.Exists(ServerData))
            {
                Directory.Delete(ServerData, true);
            }
            Directory.CreateDirectory(Path.Combine(ServerData, "files", "alice"));
            File.WriteAllText(Path.Combine(ServerData, "users.txt"), "alice secret\n");
            File.Delete(Folder + "wceload.log");
            Directory.CreateDirectory(@"\Windows");
            Environment.SetEnvironmentVariable("XMDEVICE_DIR", Folder + "device");
            Environment.SetEnvironmentVariable("WCELOAD_LOG", Folder + "wceload.log");
            Environment.SetEnvironmentVariable("http_proxy", "http://127.0.0.1:8090");
            new Server(8090, ServerData).Start();
        }

        /// <summary>The one thread that runs the program's forms, so that Mono's Windows Forms
        /// never has two message loops waiting on the display at once.</summary>
        private static Thread ui;
        private static Control host;

        public readonly global::NorneRo.NorneRo Form;

        public Phone()
        {
            if (ui == null)
            {
                Exception broken = null;
                ManualResetEvent ready = new ManualResetEvent(false);
                ui = new Thread(() =>
                {
                    try
                    {
                        host = new Control();
                        host.Handle.ToString();
                    }
                    catch (Exception e)
                    {
                        broken = e;
                    }
                    ready.Set();
                    Application.Run();
                });
                ui.IsBackground = true;
                ui.Start();
                ready.WaitOne();
                Assert(broken == null, "Windows Forms did not start: " + broken);
            }
            ManualResetEvent shown = new ManualResetEvent(false);
            global::NorneRo.NorneRo form = null;
            Exception failure = null;
            host.BeginInvoke((Action)(() =>
            {
                // Not on Load: Mono raises it while the handle is being created, before the form
                // knows its thread, and a listener calling the form then would not Invoke.
                try
                {
                    form = new global::NorneRo.NorneRo();
                    form.Show();
                }
                catch (Exception e)
                {
                    failure = e;
                }
                shown.Set();
            }));
            Assert(shown.WaitOne(30000) && failure == null, "the main menu did not open: " + failure);
            Form = form;
            WaitFor(() => CXMediaTCP.frmMain == Form && Listening(5051) && Listening(5052));
        }

        public static bool Exited
        {
            get { return !ui.IsAlive; }
        }

        public static bool Listening(int port)
        {
            try
            {
                new TcpClient("127.0.0.1", port).Close();
                return true;
            }
            catch (SocketException)
            {
                return false;
            }
        }

        public static void WaitFor(Func<bool> done, int ms = 20000)
        {
            DateTime end = DateTime.Now.AddMilliseconds(ms);
            while (!done())
            {
                Assert(DateTime.Now < end, "timed out");
                Thread.Sleep(100);
            }
        }

        private static void Assert(bool ok, string what)
        {
            if (!ok)
            {
                throw new Xunit.Sdk.XunitException(what);
            }
        }

        /// <summary>Runs f on the thread that owns c.</summary>
        public static T Ui<T>(Control c, Func<T> f)
        {
            return (T)c.Invoke(f);
        }

        public static T Field<T>(object o, string name)
        {
            return (T)o.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(o);
        }

        /// <summary>Clicks the named control of form as a user would; a modal click returns at once.</summary>
        public static void Click(Control form, string name, bool modal = false)
        {
            object c = Field<object>(form, name);
            MethodInfo onClick = c.GetType().GetMethod("OnClick", BindingFlags.NonPublic | BindingFlags.Instance);
            Action click = () => onClick.Invoke(c, new object[] { EventArgs.Empty });
            if (modal)
            {
                form.BeginInvoke(click);
            }
            else
            {
                try
                {
                    form.Invoke(click);
                }
                catch (TargetInvocationException e)
                {
                    throw e.InnerException;
                }
            }
        }

        /// <summary>The open forms; the program's threads may change the list while it is read.</summary>
        public static Form[] OpenForms()
        {
            while (true)
            {
                try
                {
                    return Application.OpenForms.Cast<Form>().ToArray();
                }
                catch (InvalidOperationException)
                {
                }
            }
        }

        public static T OpenForm<T>() where T : Form
        {
            T form = null;
            WaitFor(() => (form = OpenForms().OfType<T>().LastOrDefault(f => f.IsHandleCreated && f.Visible)) != null);
            return form;
        }

        public static void Close(Form form)
        {
            form.Invoke((Action)form.Close);
            Unwind();
        }

        /// <summary>Waits until the program's thread has left the modal loops of closed dialogs,
        /// so that the next click does not run inside one of them.</summary>
        public static void Unwind()
        {
            WaitFor(() => Ui(host, () => new System.Diagnostics.StackTrace().ToString()
                .Split(new[] { "Form.ShowDialog (System.Windows.Forms.IWin32Window)" }, StringSplitOptions.None).Length - 1
                == OpenForms().Count(f => !f.InvokeRequired && f.Modal && f.Visible)));
        }

        private static readonly System.Collections.Generic.HashSet<Form> answered = new System.Collections.Generic.HashSet<Form>();

        /// <summary>Waits for a message box, answers it and returns its text. One shown on the
        /// program's thread is waited out until its modal loops have unwound.</summary>
        public string AnswerMessageBox(DialogResult answer = DialogResult.OK)
        {
            Form box = null;
            WaitFor(() => (box = OpenForms().LastOrDefault(f => f.GetType().Name == "MessageBoxForm"
                && f.IsHandleCreated && !answered.Contains(f))) != null);
            answered.Add(box);
            string text = Field<string>(box, "msgbox_text");
            MethodInfo click = box.GetType().GetMethod(answer == DialogResult.OK ? "OkClick" : answer + "Click",
                BindingFlags.NonPublic | BindingFlags.Instance);
            bool onUi = Ui(box, () => Thread.CurrentThread == ui);
            box.Invoke((Action)(() => click.Invoke(box, new object[] { box, EventArgs.Empty })));
            if (onUi)
            {
                Unwind();
            }
            return text;
        }

        public void Dispose()
        {
            if (ui.IsAlive && !Form.IsDisposed)
            {
                Click(Form, "btnExit");
                WaitFor(() => Form.IsDisposed || Exited);
            }
            // The next start binds the same ports: wait until the closed program's listeners have
            // let them go.
            WaitFor(() => !Listening(5051) && !Listening(5052));
        }
    }

    public class UpdateLast : Xunit.ITestCollectionOrderer
    {
        public System.Collections.Generic.IEnumerable<Xunit.Abstractions.ITestCollection> OrderTestCollections(
            System.Collections.Generic.IEnumerable<Xunit.Abstractions.ITestCollection> collections)
        {
            return collections.OrderBy(c => c.DisplayName.Contains(nameof(UpdateTests)));
        }
    }
}
