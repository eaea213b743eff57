using System;
using System.Drawing;
using System.IO;
using System.Text;
using System.Windows.Forms;

namespace common
{
    /// <summary>
    /// The sign-in dialog: account and password. OK saves them to config\account.txt beside the
    /// exe (line 1 account, line 2 password, UTF-8); a saved account signs in without asking.
    /// </summary>
    public class LoginForm : Form
    {
        private TextBox textBoxUser = new TextBox();
        private TextBox textBoxPwd = new TextBox();
        private Label labelMsg = new Label();

        public static string accountFile()
        {
            // The path is relative to the exe's folder, not the working directory, so the same
            // file is found however the program is started.
            return Path.Combine(Path.Combine(Application.StartupPath, "config"), "account.txt");
        }

        /// <summary>
        /// {account, password} from the saved file, or null.
        /// </summary>
        public static string[] readSavedAccount()
        {
            // A missing or unreadable file, or one with fewer than two lines or a blank first
            // line, gives null.
            try
            {
                string[] lines = File.ReadAllLines(accountFile(), Encoding.UTF8);
                // The account is trimmed, as ask saves it; the password is kept exactly, spaces
                // included.
                if (lines.Length >= 2 && lines[0].Trim() != "") return new string[] { lines[0].Trim(), lines[1] };
            }
            catch (Exception)
            {
            }
            return null;
        }

        /// <summary>
        /// Shows the dialog; {account, password} on OK (saved), null on cancel.
        /// </summary>
        public static string[] ask(string user, string msg)
        {
            using (LoginForm f = new LoginForm(user, msg))
            {
                if (f.ShowDialog() != DialogResult.OK) return null;
                string[] account = new string[] { f.textBoxUser.Text.Trim(), f.textBoxPwd.Text };
                // A failed save is ignored: the account is still returned and used, it just is not
                // remembered.
                try
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(accountFile()));
                    File.WriteAllLines(accountFile(), account, Encoding.UTF8);
                }
                catch (Exception)
                {
                }
                return account;
            }
        }

        private LoginForm(string user, string msg)
        {
            Text = "登录";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterScreen;
            ClientSize = new Size(280, 140);
            Controls.Add(new Label { Text = "账号：", Location = new Point(10, 15), AutoSize = true });
            Controls.Add(new Label { Text = "密码：", Location = new Point(10, 45), AutoSize = true });
            textBoxUser.SetBounds(60, 12, 200, 20);
            textBoxUser.Text = user;
            textBoxPwd.SetBounds(60, 42, 200, 20);
            textBoxPwd.PasswordChar = '*';
            labelMsg.SetBounds(10, 70, 260, 30);
            labelMsg.ForeColor = Color.Red;
            labelMsg.Text = msg;
            // OK has no DialogResult of its own, so the Click check below runs first and an empty
            // field keeps the dialog open.
            Button ok = new Button { Text = "登录", Location = new Point(60, 105) };
            Button cancel = new Button { Text = "取消", Location = new Point(160, 105), DialogResult = DialogResult.Cancel };
            ok.Click += (s, e) =>
            {
                if (textBoxUser.Text.Trim() == "" || textBoxPwd.Text == "") { labelMsg.Text = "请输入账号和密码！"; return; }
                DialogResult = DialogResult.OK;
            };
            Controls.AddRange(new Control[] { textBoxUser, textBoxPwd, labelMsg, ok, cancel });
            AcceptButton = ok;
            CancelButton = cancel;
        }
    }
}
