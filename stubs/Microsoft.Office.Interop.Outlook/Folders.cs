// Stand-in for Outlook's folders and item collections (see Application.cs): a folder is a directory of
// the store, its items are the .eml files in it, oldest first, indexed from 1.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace Microsoft.Office.Interop.Outlook
{
    public class MAPIFolder
    {
        internal readonly NameSpace Session;
        internal readonly string FullPath;

        internal MAPIFolder(NameSpace session, string fullPath)
        {
            Session = session;
            FullPath = fullPath;
        }

        public string Name
        {
            get { return Path.GetFileName(FullPath); }
        }

        public Folders Folders
        {
            get { return new Folders(Session, FullPath); }
        }

        public Items Items
        {
            get
            {
                return new Items(Directory.GetFiles(FullPath, "*.eml").OrderBy(f => File.GetLastWriteTimeUtc(f)).ThenBy(f => f)
                    .Select(f => (object)new MailItem(Session, MimeKit.MimeMessage.Load(f), f)));
            }
        }

        public int UnReadItemCount
        {
            get { return Items.Restrict("[Unread] = true").Count; }
        }
    }

    public class Folder : MAPIFolder
    {
        internal Folder(NameSpace session, string fullPath) : base(session, fullPath)
        {
        }
    }

    public class Folders : IEnumerable
    {
        readonly List<Folder> list;

        internal Folders(NameSpace session, string fullPath)
        {
            list = Directory.GetDirectories(fullPath).OrderBy(d => d).Select(d => new Folder(session, d)).ToList();
        }

        public int Count
        {
            get { return list.Count; }
        }

        public IEnumerator GetEnumerator()
        {
            return list.GetEnumerator();
        }
    }

    public class Items : IEnumerable
    {
        readonly List<object> list;

        internal Items(IEnumerable<object> items)
        {
            list = items.ToList();
        }

        public int Count
        {
            get { return list.Count; }
        }

        public object this[object Index]
        {
            get { return list[Convert.ToInt32(Index) - 1]; }
        }

        /// <summary>Only the "[Unread] = true|false" condition is understood.</summary>
        public Items Restrict(string Filter)
        {
            Match match = Regex.Match(Filter, @"^\s*\[Unread\]\s*=\s*(true|false)\s*$", RegexOptions.IgnoreCase);
            if (!match.Success)
            {
                // Outlook accepts a much wider Jet or DASL filter syntax, but any filter other
                // than the Unread test makes this stub throw ArgumentException.
                throw new ArgumentException("Cannot parse condition: " + Filter);
            }
            bool unread = Boolean.Parse(match.Groups[1].Value);
            return new Items(list.Where(i => ((MailItem)i).UnRead == unread));
        }

        public IEnumerator GetEnumerator()
        {
            return list.GetEnumerator();
        }
    }
}
