using System.IO;
using System.Linq;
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
                File.WriteAllText(Path.Combine(update, "version.txt"), "1.0");
                CXMUserInfo.WriteUpdateInfo(true);
                using (new Phone())
                {
                    Thread.Sleep(2000);
                    Assert.DoesNotContain(Phone.OpenForms(), f => f.GetType().Name == "MessageBoxForm");
                }

                File.WriteAllText(Path.Combine(update, "version.txt"), "1.1");
                CXMUserInfo.WriteUpdateInfo(false);
                using (new Phone())
                {
                    Thread.Sleep(2000);
                    Assert.DoesNotContain(Phone.OpenForms(), f => f.GetType().Name == "MessageBoxForm");
                }

                CXMUserInfo.WriteUpdateInfo(true);
                using (Phone phone = new Phone())
                {
                    Assert.Equal(global::NorneRo.Properties.Resources.XMUpdateMsg, phone.AnswerMessageBox(DialogResult.Yes));
                    Phone.WaitFor(() => Phone.Exited);
                }
                Assert.Equal("package", File.ReadAllText(Phone.Folder + "update/NorneRo.cab"));
                Assert.Contains(Phone.Folder + "update\\NorneRo.cab", File.ReadAllText(Phone.Folder + "wceload.log"));
            }
            finally
            {
                Directory.Delete(update, true);
            }
        }
    }
}
