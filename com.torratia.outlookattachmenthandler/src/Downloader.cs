using System;
using System.ComponentModel;
using System.Net;
using System.Windows.Forms;

namespace com.torratia.applicationdownloader
{
    /// <summary>
    /// Downloads a file in the background in the Updater download window. The dialog ends with
    /// OK once the file is saved, and with Abort when the download fails or is cancelled.
    /// </summary>
    public class Downloader : com.torratia.common.controls.windows.Updater
    {
        private readonly WebClient _client = new WebClient();
        private DialogResult _result = DialogResult.None;

        public new string ProductName
        {
            set { Text = value; }
        }

        public void StartDownload(string url, string localPath)
        {
            Controls["lblDownloadLocation"].Text = localPath;
            Controls["lblDownloadStatus"].Text = "";
            Controls["cmdOK"].Click += delegate { _client.CancelAsync(); };
            _client.DownloadProgressChanged += delegate(object sender, DownloadProgressChangedEventArgs e)
            {
                ((ProgressBar)Controls["progressBarDownload"]).Value = e.ProgressPercentage;
                Controls["lblDownloadStatus"].Text = e.BytesReceived + " bytes";
            };
            _client.DownloadFileCompleted += delegate(object sender, AsyncCompletedEventArgs e)
            {
                _result = e.Error == null && !e.Cancelled ? DialogResult.OK : DialogResult.Abort;
                if (Visible)
                    DialogResult = _result;
            };
            _client.DownloadFileAsync(new Uri(url), localPath);
        }

        protected override void OnShown(EventArgs e)
        {
            base.OnShown(e);
            if (_result != DialogResult.None)
                DialogResult = _result;
        }
    }
}
