// Stand-in for the Chilkat FTP component (Chilkat.Ftp2), with only the members this project calls.
// The FTP work is handed on to FluentFTP: plain FTP, explicit TLS (AuthTls) or implicit TLS (Ssl),
// an optional HTTP proxy, listing the current remote folder, putting and getting files, fetching a
// remote tree, and an upload plan (a text list of a local folder's folders and files) that PutPlan
// carries out, writing each step done to a log so that a later run resumes where this one stopped.
// OnAbortCheck is raised while files move; setting Abort stops the transfer. (AbortCheckEventArgs is in EventArgs.cs.)
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using FluentFTP;
using FluentFTP.Proxy.SyncProxy;

namespace Chilkat
{
    public class Ftp2 : IDisposable
    {
        public delegate void AbortCheckEventHandler(object sender, AbortCheckEventArgs e);

        public event AbortCheckEventHandler OnAbortCheck;

        private FtpClient _client;
        private FtpListItem[] _listing;
        private bool _aborted;

        public bool EnableEvents { get; set; }
        public string Hostname { get; set; } = "";
        public int Port { get; set; } = 21;
        public string Username { get; set; } = "";
        public string Password { get; set; } = "";
        public string Account { get; set; } = "";
        /// <summary>Explicit TLS: AUTH TLS on the plain port.</summary>
        public bool AuthTls { get; set; }
        /// <summary>Implicit TLS: the connection is TLS from the start.</summary>
        public bool Ssl { get; set; }
        public string ProxyHostname { get; set; } = "";
        public int ProxyPort { get; set; }
        public string ProxyUsername { get; set; } = "";
        public string ProxyPassword { get; set; } = "";
        public string LastErrorText { get; private set; } = "";

        /// <summary>The stand-in has no licensing of its own, so unlocking always succeeds.</summary>
        public bool UnlockComponent(string unlockCode)
        {
            return true;
        }

        public bool IsConnected
        {
            get { return _client != null && _client.IsConnected; }
        }

        /// <summary>Connects and logs in with the settings above.</summary>
        public bool Connect()
        {
            Disconnect();
            return Run(() =>
            {
                NetworkCredential credentials = new NetworkCredential(Username, Password, Account);
                if (!String.IsNullOrEmpty(ProxyHostname))
                {
                    FtpProxyProfile proxy = new FtpProxyProfile();
                    proxy.ProxyHost = ProxyHostname;
                    proxy.ProxyPort = ProxyPort;
                    proxy.ProxyCredentials = new NetworkCredential(ProxyUsername, ProxyPassword);
                    proxy.FtpHost = Hostname;
                    proxy.FtpPort = Port;
                    proxy.FtpCredentials = credentials;
                    _client = new FtpClientHttp11Proxy(proxy);
                }
                else
                {
                    _client = new FtpClient(Hostname, credentials, Port);
                }
                _client.Config.EncryptionMode = Ssl ? FtpEncryptionMode.Implicit : (AuthTls ? FtpEncryptionMode.Explicit : FtpEncryptionMode.None);
                // The callers give no certificate rules, so the server's certificate is taken as it is.
                _client.Config.ValidateAnyCertificate = true;
                try
                {
                    _client.Connect();
                }
                catch
                {
                    _client.Dispose();
                    _client = null;
                    throw;
                }
            });
        }

        public bool Disconnect()
        {
            _listing = null;
            if (_client == null)
                return true;
            bool done = Run(() => _client.Disconnect());
            _client.Dispose();
            _client = null;
            return done;
        }

        public void Dispose()
        {
            Disconnect();
        }

        /// <summary>PWD; null when it fails.</summary>
        public string GetCurrentRemoteDir()
        {
            string dir = null;
            return Run(() => dir = Client.GetWorkingDirectory()) ? dir : null;
        }

        /// <summary>CWD, to a path relative to the current remote folder or absolute.</summary>
        public bool ChangeRemoteDir(string dir)
        {
            _listing = null;
            return Run(() => Client.SetWorkingDirectory(dir));
        }

        /// <summary>MKD of one folder; fails when it exists.</summary>
        public bool CreateRemoteDir(string dir)
        {
            _listing = null;
            return Run(() =>
            {
                FtpReply reply = Client.Execute("MKD " + dir);
                if (!reply.Success)
                    throw new IOException(reply.Code + " " + reply.Message);
            });
        }

        /// <summary>STOR of a local file under a remote name.</summary>
        public bool PutFile(string localPath, string remoteName)
        {
            _listing = null;
            return Run(() => Check(Client.UploadFile(localPath, remoteName, FtpRemoteExists.NoCheck, false, FtpVerify.None, Progress), remoteName));
        }

        /// <summary>RETR of a remote file into a local path.</summary>
        public bool GetFile(string remoteName, string localPath)
        {
            return Run(() => Check(Client.DownloadFile(localPath, remoteName, FtpLocalExists.Overwrite, FtpVerify.None, Progress), remoteName));
        }

        /// <summary>Fetches the current remote folder, with its subfolders, into a local folder.</summary>
        public bool DownloadTree(string localRoot)
        {
            return Run(() =>
            {
                foreach (FtpResult result in Client.DownloadDirectory(localRoot, Client.GetWorkingDirectory(), FtpFolderSyncMode.Update, FtpLocalExists.Overwrite, FtpVerify.None, null, Progress))
                {
                    if (result.IsFailed)
                        throw new IOException(result.RemotePath + ": " + (result.Exception != null ? result.Exception.Message : "failed"));
                }
            });
        }

        /// <summary>Number of entries in the current remote folder; -1 when it can't be listed.</summary>
        public int NumFilesAndDirs
        {
            get { return Listing() ? _listing.Length : -1; }
        }

        public bool GetIsDirectory(int index)
        {
            return Listing() && _listing[index].Type == FtpObjectType.Directory;
        }

        public string GetFilename(int index)
        {
            return Listing() ? _listing[index].Name : null;
        }

        /// <summary>
        /// Makes an upload plan of a local folder: "r,root" then, folder by folder, "d,folder" and "p,file" lines.
        /// Returns null when the folder can't be read.
        /// </summary>
        public string CreatePlan(string localDir)
        {
            StringBuilder plan = new StringBuilder();
            return Run(() =>
            {
                string root = Path.GetFullPath(localDir);
                plan.AppendLine("r," + root);
                AddToPlan(plan, root);
            }) ? plan.ToString() : null;
        }

        private static void AddToPlan(StringBuilder plan, string dir)
        {
            foreach (string file in Directory.GetFiles(dir))
                plan.AppendLine("p," + file);
            foreach (string sub in Directory.GetDirectories(dir))
            {
                plan.AppendLine("d," + sub);
                AddToPlan(plan, sub);
            }
        }

        /// <summary>
        /// Carries out a plan into the current remote folder. Each step done is added to the log file,
        /// and steps already in it are skipped.
        /// </summary>
        public bool PutPlan(string plan, string alreadyDoneFilename)
        {
            _listing = null;
            return Run(() =>
            {
                HashSet<string> done = new HashSet<string>(File.Exists(alreadyDoneFilename) ? File.ReadAllLines(alreadyDoneFilename) : new string[0]);
                string remoteRoot = Client.GetWorkingDirectory().TrimEnd('/');
                string localRoot = "";
                foreach (string line in plan.Split(new char[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    string local = line.Substring(2);
                    if (line.StartsWith("r,"))
                    {
                        localRoot = local;
                        continue;
                    }
                    if (done.Contains(line))
                        continue;
                    if (Aborted())
                        throw new OperationCanceledException();
                    string remote = remoteRoot + "/" + local.Substring(localRoot.Length).TrimStart(Path.DirectorySeparatorChar).Replace(Path.DirectorySeparatorChar, '/');
                    if (line.StartsWith("d,"))
                        Client.CreateDirectory(remote, true);
                    else
                        Check(Client.UploadFile(local, remote, FtpRemoteExists.NoCheck, false, FtpVerify.None, Progress), remote);
                    File.AppendAllText(alreadyDoneFilename, line + Environment.NewLine);
                }
            });
        }

        private FtpClient Client
        {
            get
            {
                if (_client == null)
                    throw new InvalidOperationException("Not connected to an FTP server.");
                return _client;
            }
        }

        private bool Listing()
        {
            return _listing != null || Run(() => _listing = Client.GetListing());
        }

        private bool Aborted()
        {
            if (EnableEvents && OnAbortCheck != null)
            {
                AbortCheckEventArgs args = new AbortCheckEventArgs();
                OnAbortCheck(this, args);
                _aborted = _aborted || args.Abort;
            }
            return _aborted;
        }

        private void Progress(FtpProgress progress)
        {
            if (Aborted())
                throw new OperationCanceledException();
        }

        private static void Check(FtpStatus status, string name)
        {
            if (status != FtpStatus.Success)
                throw new IOException(name + ": " + status);
        }

        /// <summary>Runs one call, keeping its error in LastErrorText.</summary>
        private bool Run(Action action)
        {
            LastErrorText = "";
            _aborted = false;
            try
            {
                action();
                return true;
            }
            catch (Exception ex)
            {
                StringBuilder text = new StringBuilder();
                if (_aborted)
                    text.AppendLine("Aborted.");
                for (Exception e = ex; e != null; e = e.InnerException)
                    text.AppendLine(e.Message);
                LastErrorText = text.ToString();
                return false;
            }
        }
    }
}
