/*
 * Shows a small account and password window. The button, or Enter through AcceptButton, runs
 * OnLogin. On an empty account OnLogin warns and keeps the window open; otherwise it passes both
 * values to App.StartGame as one space-separated text.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace GameLuncher
{
    //账号登录
    public class LoginForm : Form
    {
        private TextBox accountBox = new TextBox();
        private TextBox passwordBox = new TextBox();
        private Button loginButton = new Button();

        public LoginForm()
        {
            Text = AppConst.AppName;
            ClientSize = new Size(260, 110);
            StartPosition = FormStartPosition.CenterScreen;
            AddRow("账号", accountBox, 10);
            AddRow("密码", passwordBox, 40);
            passwordBox.PasswordChar = '*';
            loginButton.SetBounds(90, 72, 80, 26);
            loginButton.Text = "登录";
            loginButton.Click += OnLogin;
            Controls.Add(loginButton);
            AcceptButton = loginButton;
        }

        private void AddRow(string name, TextBox box, int top)
        {
            Label label = new Label();
            // The label sits 3 pixels below its box's top so its text lines up with the text
            // inside the box.
            label.SetBounds(10, top + 3, 50, 20);
            label.Text = name;
            box.SetBounds(70, top, 170, 22);
            Controls.Add(label);
            Controls.Add(box);
        }

        private void OnLogin(object sender, EventArgs e)
        {
            if (string.IsNullOrEmpty(accountBox.Text))
            {
                MessageBox.Show("请输入账号", "警告", MessageBoxButtons.OKCancel, MessageBoxIcon.Warning);
                return;
            }
            // Only the account is required; an empty password goes through as password= with
            // nothing after it.
            App.StartGame("account=" + accountBox.Text + " password=" + passwordBox.Text);
        }
    }
}
