// Stand-in for the Google Data (GData) .NET client, namespace Google.GData.Extensions. It holds
// the local folder that stands in for the documents service: the environment variable GDATA_STORE
// names it, by default "GDataStore" under the user's local application data. Each folder is a
// directory and each document a file named by its title; a link is the file's URI.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Google.GData.Client;

namespace Google.GData.Extensions
{
    internal static class LocalStore
    {
        internal static string Root(GDataCredentials credentials)
        {
            if (credentials == null || string.IsNullOrEmpty(credentials.Username))
            {
                throw new AuthenticationException("No credentials were given");
            }
            string root = Environment.GetEnvironmentVariable("GDATA_STORE");
            if (string.IsNullOrEmpty(root))
            {
                root = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "GDataStore");
            }
            Directory.CreateDirectory(root);
            return Path.GetFullPath(root).TrimEnd(Path.DirectorySeparatorChar);
        }

        internal static string Link(string path)
        {
            return new Uri(path).AbsoluteUri;
        }

        /// <summary>
        /// The files or the directories of the whole store, level by level from the top, each
        /// level in name order.
        /// </summary>
        internal static List<string> Walk(string root, bool folders)
        {
            List<string> found = new List<string>();
            Queue<string> pending = new Queue<string>();
            pending.Enqueue(root);
            while (pending.Count > 0)
            {
                string dir = pending.Dequeue();
                if (!folders)
                {
                    found.AddRange(Directory.GetFiles(dir).OrderBy(f => f, StringComparer.Ordinal));
                }
                foreach (string sub in Directory.GetDirectories(dir).OrderBy(d => d, StringComparer.Ordinal))
                {
                    if (folders)
                    {
                        found.Add(sub);
                    }
                    pending.Enqueue(sub);
                }
            }
            return found;
        }
    }
}
