using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xunit;
using 鹊桥采集;

namespace tests
{
    public class WindowStartTests
    {
        static T Field<T>(object form, string name)
        {
            return (T)typeof(AliBridgeSmpForm).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
        }

        // The constructor signs in with the saved account, builds the window, reads config\config.ini
        // and runs to its last step (a start-up error would stop it at a message box and time out here), also when
        // the updater can be neither found nor fetched.
        [Fact]
        public void WindowStartsSignedInWithGridsAndSavedSettings()
        {
            string dir = Path.Combine(Application.StartupPath, "config");
            Directory.CreateDirectory(dir);
            string account = Path.Combine(dir, "account.txt"), ini = Path.Combine(dir, "config.ini");
            File.WriteAllText(account, "winstart\npwd\n");
            File.WriteAllText(ini, "textBoxFwMainUser=mainacc\r\nalimamaCmPid=mm_1_22_333\r\nfollowSndType=2\r\n");
            string upd = Path.Combine(Application.StartupPath, "AutoUpd.exe");
            File.Move(upd, upd + ".off"); // the updater is missing and cannot be fetched: the start goes on without it
            string title = null, mainUser = null, adzone = null;
            bool qyFollow = false;
            int[] columns = null;
            Thread t = new Thread(() =>
            {
                AliBridgeSmpForm form = new AliBridgeSmpForm();
                title = form.Text;
                mainUser = Field<TextBox>(form, "textBoxFwMainUser").Text;
                adzone = Field<string>(form, "cmAdzoneId");
                qyFollow = Field<RadioButton>(form, "radioButtonQYFollow").Checked;
                columns = Array.ConvertAll(new[] { "dataGridViewBrdg", "dataGridViewAliOdr", "dataGridViewFollowSnd", "dataGridViewQQGrp", "dataGridViewCmsPlan", "dataGridViewHotShare" },
                    g => Field<DataGridView>(form, g).Columns.Count);
                form.Dispose();
            });
            t.SetApartmentState(ApartmentState.STA);
            t.IsBackground = true;
            t.Start();
            bool done = t.Join(120000);
            File.Copy(upd + ".off", upd, true);
            File.Delete(upd + ".off");
            File.Delete(account);
            File.Delete(ini);
            Assert.True(done, "the constructor did not finish");
            Assert.EndsWith("winstart", title);
            Assert.Equal(ProcessPriorityClass.High, Process.GetCurrentProcess().PriorityClass);
            Assert.Equal(new[] { 12, 10, 4, 2, 6, 4 }, columns);
            Assert.Equal("mainacc", mainUser);
            Assert.Equal("333", adzone);
            Assert.True(qyFollow);
        }
    }
}
