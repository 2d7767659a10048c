// Stand-in for Microsoft Outlook's interop library (Microsoft.Office.Interop.Outlook) and for the
// Outlook host behind it, which can't run here. Only the members the project's code calls.
// The profile's mail store is a folder: %OUTLOOK_STORE%, else <ApplicationData>/OutlookStore.
//   accounts.txt                          the profile's accounts, one a line: "address" or "Name <address>";
//                                         the first is the default account
//   Inbox, Sent, Outbox, Deleted Items    the default folders; each message is one .eml file whose
//                                         name (less .eml) is its EntryID
//   <account display name>/Inbox          optional own Inbox of an account
// Sending files the message under Sent at once, and delivers a copy to the Inbox of each of the
// profile's own accounts it is addressed to; there is no mail server behind it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using MimeKit;

namespace Microsoft.Office.Interop.Outlook
{
    public delegate void ApplicationEvents_11_ItemSendEventHandler(object Item, ref bool Cancel);

    public interface _Application
    {
        string DefaultProfileName { get; }
        NameSpace GetNamespace(string Type);
        object CreateItem(OlItemType ItemType);
        object CreateItemFromTemplate(string TemplatePath, object InFolder);
        Inspector ActiveInspector();
    }

    public interface Application : _Application
    {
        event ApplicationEvents_11_ItemSendEventHandler ItemSend;
    }

    public class ApplicationClass : Application
    {
        NameSpace session;
        internal Inspector activeInspector;

        public event ApplicationEvents_11_ItemSendEventHandler ItemSend;

        public string DefaultProfileName
        {
            get { return "Outlook"; }
        }

        public NameSpace GetNamespace(string Type)
        {
            if (String.Compare(Type, "MAPI", true) != 0)
            {
                throw new ArgumentException("Unknown namespace: " + Type);
            }
            if (session == null)
            {
                string root = Environment.GetEnvironmentVariable("OUTLOOK_STORE");
                if (String.IsNullOrEmpty(root))
                {
                    root = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "OutlookStore");
                }
                session = new NameSpace(this, root);
            }
            return session;
        }

        public object CreateItem(OlItemType ItemType)
        {
            return new MailItem(GetNamespace("MAPI"), new MimeMessage(), null);
        }

        /// <summary>Templates are .eml files here; the new item is not saved.</summary>
        public object CreateItemFromTemplate(string TemplatePath, object InFolder)
        {
            return new MailItem(GetNamespace("MAPI"), MimeMessage.Load(TemplatePath), null);
        }

        public Inspector ActiveInspector()
        {
            return activeInspector;
        }

        internal bool OnItemSend(MailItem item)
        {
            bool cancel = false;
            if (ItemSend != null)
            {
                ItemSend(item, ref cancel);
            }
            return !cancel;
        }
    }

    public class NameSpace
    {
        internal readonly ApplicationClass Application;
        internal readonly string Root;
        readonly Accounts accounts = new Accounts();
        static readonly Dictionary<OlDefaultFolders, string> defaultFolders = new Dictionary<OlDefaultFolders, string>
        {
            { OlDefaultFolders.olFolderInbox, "Inbox" },
            { OlDefaultFolders.olFolderSentMail, "Sent" },
            { OlDefaultFolders.olFolderOutbox, "Outbox" },
            { OlDefaultFolders.olFolderDeletedItems, "Deleted Items" },
        };

        internal NameSpace(ApplicationClass application, string root)
        {
            Application = application;
            Root = root;
            foreach (string name in defaultFolders.Values)
            {
                Directory.CreateDirectory(Path.Combine(root, name));
            }
            string file = Path.Combine(root, "accounts.txt");
            if (File.Exists(file))
            {
                foreach (string line in File.ReadAllLines(file))
                {
                    if (line.Trim().Length > 0)
                    {
                        MailboxAddress address = MailboxAddress.Parse(line.Trim());
                        accounts.list.Add(new Account(this, String.IsNullOrEmpty(address.Name) ? address.Address : address.Name, address.Address));
                    }
                }
            }
        }

        public Accounts Accounts
        {
            get { return accounts; }
        }

        public Folders Folders
        {
            get { return new Folders(this, Root); }
        }

        /// <summary>The store is opened with the namespace; there is no password or dialog.</summary>
        public void Logon(object Profile, object Password, object ShowDialog, object NewSession)
        {
        }

        public void Logoff()
        {
        }

        /// <summary>Sent mail is delivered by MailItem.Send at once, so there is nothing left to send or receive.</summary>
        public void SendAndReceive(bool showProgressDialog)
        {
        }

        public MAPIFolder GetDefaultFolder(OlDefaultFolders FolderType)
        {
            return new Folder(this, Path.Combine(Root, defaultFolders[FolderType]));
        }

        public Recipient CreateRecipient(string RecipientName)
        {
            return new Recipient(RecipientName);
        }

        /// <summary>A recipient's entry ID is its address here.</summary>
        public Recipient GetRecipientFromID(string EntryID)
        {
            return new Recipient(EntryID);
        }

        /// <summary>The folder an account's mail is delivered to: its own Inbox if it has one, else the default Inbox.</summary>
        internal string InboxPath(Account account)
        {
            string own = Path.Combine(Root, account.DisplayName, "Inbox");
            return Directory.Exists(own) ? own : Path.Combine(Root, defaultFolders[OlDefaultFolders.olFolderInbox]);
        }
    }

    public class Accounts : IEnumerable
    {
        internal readonly List<Account> list = new List<Account>();

        public int Count
        {
            get { return list.Count; }
        }

        public IEnumerator GetEnumerator()
        {
            return list.GetEnumerator();
        }
    }

    public class Account
    {
        internal Account(NameSpace session, string displayName, string smtpAddress)
        {
            Session = session;
            DisplayName = displayName;
            SmtpAddress = smtpAddress;
        }

        public NameSpace Session { get; private set; }
        public string DisplayName { get; private set; }
        public string SmtpAddress { get; private set; }
    }

    public class Inspector
    {
        readonly ApplicationClass application;

        internal Inspector(ApplicationClass application)
        {
            this.application = application;
            application.activeInspector = this;
        }

        /// <summary>Makes this the active inspector (its window came to the front).</summary>
        public void Activate()
        {
            application.activeInspector = this;
        }

        public void Close(OlInspectorClose SaveMode)
        {
            if (application.activeInspector == this)
            {
                application.activeInspector = null;
            }
        }
    }

    public class Explorer
    {
    }

    public class FormRegion
    {
        public bool EnableAutoLayout { get; set; }
    }

    public enum OlItemType { olMailItem = 0 }

    public enum OlDefaultFolders { olFolderDeletedItems = 3, olFolderOutbox = 4, olFolderSentMail = 5, olFolderInbox = 6 }

    public enum OlImportance { olImportanceLow = 0, olImportanceNormal = 1, olImportanceHigh = 2 }

    public enum OlBodyFormat { olFormatHTML = 2 }

    public enum OlAttachmentType { olByValue = 1 }

    public enum OlSaveAsType { olMSG = 3 }

    public enum OlInspectorClose { olDiscard = 1 }

    public enum OlFormRegionMode { olFormRegionRead = 0, olFormRegionCompose = 1 }

    public enum OlFormRegionSize { olFormRegionTypeSeparate = 0, olFormRegionTypeAdjoining = 1 }
}
