using System;
using System.Collections.Generic;
using com.torratia.emaillibrary;
using Microsoft.Office.Interop.Outlook;

namespace OutlookProvider
{
    /// <summary>
    /// Wraps one Outlook MailItem with its sender address, storage paths and saved attachment
    /// files.
    /// </summary>
    public class OutlookEmailWrapper
    {
        MailItem _OutlookEmailItem;
        string _ID;
        string _FromEmailAddress;
        public string MessagePath;
        public string ServerDataPath;
        public List<AttachmentFilePathObject> AttachmentFilePathObjects;
        public string FromEmailAddress
        {
            get { return this._FromEmailAddress; }
            set { this._FromEmailAddress = value; }
        }
        public string ID
        {
            get
            {
                // An empty or null ID is replaced on first read by a new GUID in "N" format (32
                // hex digits, no dashes) and stored, so later reads return the same value. Setting
                // ID to "" makes the next read generate a fresh one.
                if (String.IsNullOrEmpty(this._ID))
                {
                    this._ID = Guid.NewGuid().ToString("N");
                }
                return this._ID;
            }
            set { this._ID = value; }
        }
        public MailItem OutlookEmailItem
        {
            get { return this._OutlookEmailItem; }
            set { this._OutlookEmailItem = value; }
        }

        public OutlookEmailWrapper()
        {
            this._ID = "";
            this._FromEmailAddress = "";
            this.MessagePath = "";
            this.ServerDataPath = "";
            this.AttachmentFilePathObjects = new List<AttachmentFilePathObject>();
        }
        public OutlookEmailWrapper(MailItem mailItem)
        {
            this._ID = "";
            this._FromEmailAddress = "";
            this.MessagePath = "";
            this.ServerDataPath = "";
            this.AttachmentFilePathObjects = new List<AttachmentFilePathObject>();
            this._OutlookEmailItem = mailItem;
            // EntryID overrides the empty default; if the item has no EntryID yet, the ID getter
            // generates one instead.
            this._ID = mailItem.EntryID;
        }

    }
}
