/*
 * Downloads the game package named by App.versionInfo with a progress bar, unpacks it into the
 * game folder and then hands over to App.RunLogin. The download starts when the form loads, and
 * its completion handler does the unpacking on the UI thread. A failed download or unpack shows a
 * warning and closes the form instead.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Net;
using System.Windows.Forms;

namespace GameLuncher
{
    //下载并解压游戏包
    public class LuncherForm : Form
    {
        private Label tipLabel = new Label();
        private ProgressBar progressBar = new ProgressBar();
        private string packagePath = AppConst.GameDir + Path.GetFileName(new Uri(App.versionInfo.apkURL).LocalPath);

        public LuncherForm()
        {
            Text = AppConst.AppName;
            ClientSize = new Size(400, 80);
            StartPosition = FormStartPosition.CenterScreen;
            tipLabel.SetBounds(10, 10, 380, 20);
            tipLabel.Text = "正在下载游戏 " + App.versionInfo.version;
            progressBar.SetBounds(10, 40, 380, 25);
            Controls.Add(tipLabel);
            Controls.Add(progressBar);
            Load += OnLoad;
        }

        private void OnLoad(object sender, EventArgs e)
        {
            WebClient client = new WebClient();
            client.DownloadProgressChanged += (s, args) => progressBar.Value = args.ProgressPercentage;
            client.DownloadFileCompleted += OnDownloaded;
            client.DownloadFileAsync(new Uri(App.versionInfo.apkURL), packagePath);
        }

        private void OnDownloaded(object sender, AsyncCompletedEventArgs e)
        {
            if (e.Error != null)
            {
                MessageBox.Show("下载失败\n" + App.versionInfo.apkURL, "警告", MessageBoxButtons.OKCancel, MessageBoxIcon.Warning);
                Close();
                return;
            }
            tipLabel.Text = "正在解压...";
            // Repaints the label now, because the unpack below blocks the UI thread and nothing
            // would repaint until it ends.
            tipLabel.Refresh();
            if (!new R7zHelper().Decompression(packagePath, AppConst.GameDir))
            {
                MessageBox.Show("解压失败\n" + packagePath, "警告", MessageBoxButtons.OKCancel, MessageBoxIcon.Warning);
                Close();
                return;
            }
            Hide();
            App.RunLogin();
            // Reached only after RunLogin returns, and it ends the message loop that runs this
            // form.
            Application.Exit();
        }
    }
}
