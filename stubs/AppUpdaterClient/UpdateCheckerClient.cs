// Stand-in for com.torratia.appupdaterclient, the maker's update checker, whose update web
// service can't be had. It answers from a local list of current versions (the file named by
// TORRATIA_UPDATE_LIST) and compares them with the caller's version.
using System;
using System.ComponentModel;
using System.IO;
using System.Threading;
using com.torratia.appupdaterclient.com.torratia.updateservice;

namespace com.torratia.appupdaterclient
{
    public class UpdateCheckerClient
    {
        public event NewVersionAvailableCompletedEventHandler NewVersionAvailableEvent;

        /// <summary>
        /// True when the list holds a version of id higher than version; updatePath and
        /// newVersion are then the list's. A version that can't be read counts as 0.0.
        /// </summary>
        public bool NewVersionAvailable(string id, string version, out string updatePath, out string newVersion)
        {
            if (!CurrentVersion(id, out newVersion, out updatePath))
            {
                return false;
            }

            Version current;
            if (!Version.TryParse(version, out current))
            {
                current = new Version(0, 0);
            }
            return new Version(newVersion) > current;
        }

        /// <summary>
        /// The update service's answer: the current version and download path of a product or
        /// plug-in ID. The list has one "ID version [updatePath]" line per ID; "#" starts a comment.
        /// </summary>
        static bool CurrentVersion(string id, out string version, out string updatePath)
        {
            version = "";
            updatePath = "";
            string listPath = Environment.GetEnvironmentVariable("TORRATIA_UPDATE_LIST");
            if (string.IsNullOrEmpty(listPath) || !File.Exists(listPath))
            {
                return false;
            }

            foreach (string line in File.ReadAllLines(listPath))
            {
                string[] fields = line.Split(new char[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                if (fields.Length >= 2 && !fields[0].StartsWith("#") && string.Compare(fields[0], id, true) == 0)
                {
                    version = fields[1];
                    updatePath = fields.Length > 2 ? fields[2] : "";
                    return true;
                }
            }
            return false;
        }

        /// <summary>Answers on the caller's synchronization context (a window's thread), as a web-service proxy does.</summary>
        public void NewVersionAvailableAsync(string id, string version)
        {
            AsyncOperation operation = AsyncOperationManager.CreateOperation(null);
            ThreadPool.QueueUserWorkItem(delegate
            {
                string updatePath = "", newVersion = "";
                bool result = false;
                Exception error = null;
                try
                {
                    result = NewVersionAvailable(id, version, out updatePath, out newVersion);
                }
                catch (Exception ex)
                {
                    error = ex;
                }

                operation.PostOperationCompleted(delegate
                {
                    if (NewVersionAvailableEvent != null)
                    {
                        NewVersionAvailableEvent(this, new NewVersionAvailableCompletedEventArgs(result, newVersion, updatePath, error));
                    }
                }, null);
            });
        }
    }
}

namespace com.torratia.appupdaterclient.com.torratia.updateservice
{
    public delegate void NewVersionAvailableCompletedEventHandler(object sender, NewVersionAvailableCompletedEventArgs e);

    public class NewVersionAvailableCompletedEventArgs : AsyncCompletedEventArgs
    {
        public bool Result;
        public string newVersion;
        public string updatePath;

        public NewVersionAvailableCompletedEventArgs(bool result, string newVersion, string updatePath, Exception error)
            : base(error, false, null)
        {
            Result = result;
            this.newVersion = newVersion;
            this.updatePath = updatePath;
        }
    }
}
