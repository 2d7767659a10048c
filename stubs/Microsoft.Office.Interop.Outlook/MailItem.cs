// Stand-in for Outlook's mail item, recipients and attachments (see Application.cs): a mail item is a
// MimeKit message, kept as an .eml file once it is in a folder of the store.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using MimeKit;

namespace Microsoft.Office.Interop.Outlook
{
    public class MailItem
    {
        const string ReadHeader = "X-Outlook-Read";
        readonly NameSpace session;
        readonly MimeMessage message;
        string path;
        string htmlBody;
        string body;
        internal bool bodyChanged;
        readonly Attachments attachments;

        internal MailItem(NameSpace session, MimeMessage message, string path)
        {
            this.session = session;
            this.message = message;
            this.path = path;
            htmlBody = message.HtmlBody ?? "";
            body = message.TextBody ?? "";
            attachments = new Attachments(this);
            foreach (MimeEntity entity in message.Attachments)
            {
                attachments.list.Add(Attachment.FromEntity(entity));
            }
            bodyChanged = message.Body == null;
        }

        public Application Application
        {
            get { return session.Application; }
        }

        /// <summary>The file name in the store; empty until the item is saved in a folder.</summary>
        public string EntryID
        {
            get { return path == null ? "" : Path.GetFileNameWithoutExtension(path); }
        }

        public string Subject
        {
            get { return message.Subject ?? ""; }
            set { message.Subject = value; }
        }

        public string To
        {
            // Outlook's To returns the recipients' display names, but this stub joins their
            // addresses instead, and CC and BCC below do the same.
            get { return Join(message.To); }
            set { Split(message.To, value); }
        }

        public string CC
        {
            get { return Join(message.Cc); }
            set { Split(message.Cc, value); }
        }

        public string BCC
        {
            get { return Join(message.Bcc); }
            set { Split(message.Bcc, value); }
        }

        public string SenderEmailAddress
        {
            get { return message.From.Mailboxes.Select(m => m.Address).FirstOrDefault() ?? ""; }
        }

        public string SenderEmailType
        {
            // This is a fixed value, whereas Outlook reports "EX" for an Exchange sender.
            get { return "SMTP"; }
        }

        public string HTMLBody
        {
            get { return htmlBody; }
            // Outlook derives Body from a new HTMLBody, but here the two bodies stay independent,
            // and Build puts whichever is non-empty into the message.
            set { htmlBody = value ?? ""; bodyChanged = true; }
        }

        public string Body
        {
            get { return body; }
            set { body = value ?? ""; bodyChanged = true; }
        }

        /// <summary>
        /// This value is only stored and Build never reads it, whereas setting BodyFormat in
        /// Outlook converts the body to that format.
        /// </summary>
        public OlBodyFormat BodyFormat { get; set; }

        public DateTime ReceivedTime
        {
            get
            {
                // Outlook reports when the item was delivered, but this stub takes the Date
                // header, which is the send time. It uses the file's write time only for a saved
                // message that has no Date header.
                if (message.Headers.Contains(HeaderId.Date) || path == null)
                {
                    return message.Date.LocalDateTime;
                }
                return File.GetLastWriteTime(path);
            }
        }

        /// <summary>From the Importance header, else from X-Priority; setting writes both.</summary>
        public OlImportance Importance
        {
            get
            {
                if (message.Headers.Contains(HeaderId.Importance))
                {
                    return message.Importance == MessageImportance.High ? OlImportance.olImportanceHigh
                        : message.Importance == MessageImportance.Low ? OlImportance.olImportanceLow : OlImportance.olImportanceNormal;
                }
                return message.XPriority < XMessagePriority.Normal ? OlImportance.olImportanceHigh
                    : message.XPriority > XMessagePriority.Normal ? OlImportance.olImportanceLow : OlImportance.olImportanceNormal;
            }
            set
            {
                message.Importance = value == OlImportance.olImportanceHigh ? MessageImportance.High
                    : value == OlImportance.olImportanceLow ? MessageImportance.Low : MessageImportance.Normal;
                message.XPriority = value == OlImportance.olImportanceHigh ? XMessagePriority.High
                    : value == OlImportance.olImportanceLow ? XMessagePriority.Low : XMessagePriority.Normal;
            }
        }

        public bool UnRead
        {
            get { return !message.Headers.Contains(ReadHeader); }
            set
            {
                if (value)
                {
                    message.Headers.Remove(ReadHeader);
                }
                else
                {
                    message.Headers[ReadHeader] = "true";
                }
                if (path != null)
                {
                    Write(path);
                }
            }
        }

        public Recipients Recipients
        {
            get { return new Recipients(message.To, message.Cc, message.Bcc); }
        }

        public Recipients ReplyRecipients
        {
            get { return new Recipients(message.ReplyTo); }
        }

        public Attachments Attachments
        {
            get { return attachments; }
        }

        /// <summary>Kept for the caller; Sent receives every sent mail regardless, as the record of what left.</summary>
        public bool DeleteAfterSubmit { get; set; }

        public Account SendUsingAccount { get; set; }

        public Inspector GetInspector
        {
            get { return new Inspector(session.Application); }
        }

        /// <summary>Sends from SendUsingAccount, else the profile's first account.</summary>
        public void Send()
        {
            if (!session.Application.OnItemSend(this))
            {
                return;
            }
            Account account = SendUsingAccount ?? session.Accounts.list.FirstOrDefault();
            if (account == null)
            {
                throw new COMException("The profile has no e-mail account to send from.");
            }
            List<string> recipients = message.To.Mailboxes.Concat(message.Cc.Mailboxes).Concat(message.Bcc.Mailboxes).Select(m => m.Address).ToList();
            if (recipients.Count == 0)
            {
                throw new COMException("There must be at least one name or contact group in the To, Cc, or Bcc box.");
            }
            message.From.Clear();
            message.From.Add(new MailboxAddress(account.DisplayName, account.SmtpAddress));
            message.Date = DateTimeOffset.Now;
            message.Headers[ReadHeader] = "true";
            Write(NewPath(session.GetDefaultFolder(OlDefaultFolders.olFolderSentMail)));
            message.Headers.Remove(ReadHeader);
            // Delivery stays inside the store: only recipients that match an account of this
            // profile get a copy, in that account's inbox. Nothing leaves, unlike Outlook, which
            // hands the message to its transport.
            foreach (string inbox in session.Accounts.list.Where(a => recipients.Contains(a.SmtpAddress, StringComparer.OrdinalIgnoreCase)).Select(a => session.InboxPath(a)).Distinct())
            {
                Write(Path.Combine(inbox, Guid.NewGuid().ToString("N") + ".eml"));
            }
            Delete();
        }

        public void Delete()
        {
            if (path != null)
            {
                // The file is removed for good, whereas Outlook's Delete moves an item that is
                // outside Deleted Items into that folder.
                File.Delete(path);
                path = null;
            }
        }

        /// <summary>A copy in the same folder (unsaved if this item is).</summary>
        public object Copy()
        {
            MemoryStream stream = new MemoryStream();
            Build().WriteTo(stream);
            stream.Position = 0;
            MailItem copy = new MailItem(session, MimeMessage.Load(stream), null);
            if (path != null)
            {
                copy.path = Path.Combine(Path.GetDirectoryName(path), Guid.NewGuid().ToString("N") + ".eml");
                copy.Write(copy.path);
            }
            return copy;
        }

        public object Move(MAPIFolder DestFldr)
        {
            string target = NewPath(DestFldr);
            Write(target);
            Delete();
            path = target;
            return this;
        }

        /// <summary>Always writes the message as MIME (.eml), whatever the type asked for.</summary>
        public void SaveAs(string Path, object Type)
        {
            Build().WriteTo(Path);
        }

        static string NewPath(MAPIFolder folder)
        {
            return Path.Combine(folder.FullPath, Guid.NewGuid().ToString("N") + ".eml");
        }

        MimeMessage Build()
        {
            if (bodyChanged)
            {
                BodyBuilder builder = new BodyBuilder();
                if (htmlBody.Length > 0)
                {
                    builder.HtmlBody = htmlBody;
                }
                if (body.Length > 0)
                {
                    builder.TextBody = body;
                }
                foreach (Attachment attachment in attachments.list)
                {
                    builder.Attachments.Add(attachment.FileName, attachment.Data);
                }
                message.Body = builder.ToMessageBody();
                bodyChanged = false;
            }
            return message;
        }

        /// <summary>Writes through a temporary file so that a folder never lists a half-written message.</summary>
        void Write(string file)
        {
            string temp = file + ".tmp";
            Build().WriteTo(temp);
            if (File.Exists(file))
            {
                File.Delete(file);
            }
            File.Move(temp, file);
        }

        static string Join(InternetAddressList list)
        {
            return String.Join("; ", list.Mailboxes.Select(m => m.Address));
        }

        static void Split(InternetAddressList list, string value)
        {
            list.Clear();
            foreach (string name in (value ?? "").Split(';', ','))
            {
                if (name.Trim().Length > 0)
                {
                    list.Add(Recipients.Parse(name.Trim()));
                }
            }
        }
    }

    public class Recipients : IEnumerable
    {
        readonly InternetAddressList[] lists;

        internal Recipients(params InternetAddressList[] lists)
        {
            this.lists = lists;
        }

        List<MailboxAddress> All
        {
            get { return lists.SelectMany(l => l.Mailboxes).ToList(); }
        }

        public int Count
        {
            get { return All.Count; }
        }

        public Recipient this[object Index]
        {
            get { return new Recipient(All[Convert.ToInt32(Index) - 1].Address); }
        }

        public Recipient Add(string Name)
        {
            lists[0].Add(Parse(Name));
            return new Recipient(Name);
        }

        public void Remove(int Index)
        {
            MailboxAddress mailbox = All[Index - 1];
            lists.First(l => l.Contains(mailbox)).Remove(mailbox);
        }

        public bool ResolveAll()
        {
            return All.All(m => new Recipient(m.Address).Resolve());
        }

        public IEnumerator GetEnumerator()
        {
            return All.Select(m => new Recipient(m.Address)).GetEnumerator();
        }

        /// <summary>An address, or a name kept as it is (it then does not resolve).</summary>
        internal static MailboxAddress Parse(string name)
        {
            MailboxAddress mailbox;
            return MailboxAddress.TryParse(name, out mailbox) ? mailbox : new MailboxAddress("", name);
        }
    }

    public class Recipient
    {
        internal Recipient(string address)
        {
            Address = address;
        }

        public string Address { get; private set; }

        /// <summary>A recipient resolves when it is an e-mail address; the profile has no address book.</summary>
        public bool Resolve()
        {
            MailboxAddress mailbox;
            return MailboxAddress.TryParse(Address, out mailbox) && mailbox.Address.Contains("@");
        }

        public AddressEntry AddressEntry
        {
            get { return new AddressEntry(Address); }
        }
    }

    public class AddressEntry
    {
        internal AddressEntry(string address)
        {
            Address = address;
        }

        public string Address { get; private set; }

        /// <summary>Null, as for every entry that is not an Exchange user: the store holds SMTP addresses only.</summary>
        public ExchangeUser GetExchangeUser()
        {
            return null;
        }
    }

    public class ExchangeUser
    {
        public string PrimarySmtpAddress { get; private set; }
    }

    public class Attachments : IEnumerable
    {
        readonly MailItem item;
        internal readonly List<Attachment> list = new List<Attachment>();

        internal Attachments(MailItem item)
        {
            this.item = item;
        }

        public int Count
        {
            get { return list.Count; }
        }

        /// <summary>Attaches a copy of the file's content (by value), under the file's name.</summary>
        public Attachment Add(object Source, object Type, object Position, object DisplayName)
        {
            string file = (string)Source;
            // Type and Position are ignored, and Source must be a path string, whereas Outlook
            // also accepts an Outlook item as Source.
            Attachment attachment = new Attachment(Path.GetFileName(file), File.ReadAllBytes(file));
            if (DisplayName is string && ((string)DisplayName).Length > 0)
            {
                attachment.DisplayName = (string)DisplayName;
            }
            list.Add(attachment);
            item.bodyChanged = true;
            return attachment;
        }

        public void Remove(int Index)
        {
            list.RemoveAt(Index - 1);
            item.bodyChanged = true;
        }

        public IEnumerator GetEnumerator()
        {
            return list.GetEnumerator();
        }
    }

    public class Attachment
    {
        internal readonly byte[] Data;

        internal Attachment(string fileName, byte[] data)
        {
            FileName = fileName;
            DisplayName = fileName;
            Data = data;
        }

        internal static Attachment FromEntity(MimeEntity entity)
        {
            MemoryStream stream = new MemoryStream();
            MessagePart attached = entity as MessagePart;
            if (attached != null)
            {
                attached.Message.WriteTo(stream);
                string name = entity.ContentDisposition != null ? entity.ContentDisposition.FileName : null;
                return new Attachment(name ?? (attached.Message.Subject ?? "message") + ".eml", stream.ToArray());
            }
            MimePart part = (MimePart)entity;
            part.Content.DecodeTo(stream);
            return new Attachment(part.FileName ?? "attachment", stream.ToArray());
        }

        public string FileName { get; private set; }
        public string DisplayName { get; internal set; }

        public int Size
        {
            get { return Data.Length; }
        }

        public void SaveAsFile(string Path)
        {
            File.WriteAllBytes(Path, Data);
        }
    }
}
