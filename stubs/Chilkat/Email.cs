// Stand-in for the Chilkat library's Email: an e-mail message with sender, recipients, subject,
// plain-text and HTML bodies, attachments, date, id and priority, read from and written to MIME
// (.eml) by handing on to MimeKit.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Mail;
using MimeKit;

namespace Chilkat
{
    public class Email
    {
        class Attachment
        {
            public string FileName;
            public string ContentType;
            public byte[] Data;
        }

        MailboxAddress _from;
        readonly List<MailboxAddress> _to = new List<MailboxAddress>();
        readonly List<MailboxAddress> _cc = new List<MailboxAddress>();
        readonly List<MailboxAddress> _bcc = new List<MailboxAddress>();
        MailboxAddress _replyTo;
        string _textBody;
        string _htmlBody;
        readonly List<Attachment> _attachments = new List<Attachment>();

        public Email()
        {
            Subject = "";
            EmailDate = DateTime.Now;
            Priority = MailPriority.Normal;
        }

        public string Subject { get; set; }
        public DateTime EmailDate { get; set; }
        public string MessageId { get; set; }
        public MailPriority Priority { get; set; }

        public string From
        {
            get { return Format(_from); }
            set { _from = Parse("", value); }
        }

        public string ReplyTo
        {
            get { return Format(_replyTo); }
            set { _replyTo = Parse("", value); }
        }

        /// <summary>The HTML body when there is one, else the plain-text body. Setting it sets the plain-text body.</summary>
        public string Body
        {
            get { return string.IsNullOrEmpty(_htmlBody) ? (_textBody ?? "") : _htmlBody; }
            set { _textBody = value; }
        }

        public void SetHtmlBody(string html)
        {
            _htmlBody = html;
        }

        public string GetHtmlBody()
        {
            return _htmlBody;
        }

        public bool AddTo(string friendlyName, string emailAddress) { return Add(_to, friendlyName, emailAddress); }
        public bool AddCC(string friendlyName, string emailAddress) { return Add(_cc, friendlyName, emailAddress); }
        public bool AddBcc(string friendlyName, string emailAddress) { return Add(_bcc, friendlyName, emailAddress); }
        public void ClearTo() { _to.Clear(); }
        public int NumTo { get { return _to.Count; } }
        public int NumCC { get { return _cc.Count; } }
        public int NumBcc { get { return _bcc.Count; } }
        public string GetTo(int index) { return Format(_to[index]); }
        public string GetCC(int index) { return Format(_cc[index]); }
        public string GetBcc(int index) { return Format(_bcc[index]); }

        public int NumAttachments { get { return _attachments.Count; } }
        public string GetAttachmentFilename(int index) { return _attachments[index].FileName; }
        public string GetAttachmentContentType(int index) { return _attachments[index].ContentType; }
        public byte[] GetAttachmentData(int index) { return _attachments[index].Data; }

        public bool SetAttachmentFilename(int index, string fileName)
        {
            _attachments[index].FileName = fileName;
            return true;
        }

        public bool AddDataAttachment(string fileName, byte[] data)
        {
            _attachments.Add(new Attachment { FileName = fileName, ContentType = MimeTypes.GetMimeType(fileName), Data = data });
            return true;
        }

        public bool AddFileAttachment(string path)
        {
            // A path that can't be read throws here, whereas Chilkat's AddFileAttachment returns
            // false and does not throw.
            return AddDataAttachment(Path.GetFileName(path), File.ReadAllBytes(path));
        }

        /// <summary>Writes attachment index into dirPath under its file name.</summary>
        public bool SaveAttachedFile(int index, string dirPath)
        {
            // A folder or file that can't be written throws here, whereas Chilkat's
            // SaveAttachedFile returns false for it.
            File.WriteAllBytes(Path.Combine(dirPath, _attachments[index].FileName), _attachments[index].Data);
            return true;
        }

        public void DropAttachments()
        {
            _attachments.Clear();
        }

        /// <summary>A reply to the sender (or the Reply-To address), with the subject prefixed "RE: " and the body kept.</summary>
        public Email CreateReply()
        {
            Email reply = new Email();
            MailboxAddress to = _replyTo ?? _from;
            if (to != null)
                reply._to.Add(to);
            reply.Subject = "RE: " + Subject;
            reply._textBody = _textBody;
            reply._htmlBody = _htmlBody;
            return reply;
        }

        /// <summary>A copy with no recipients, the subject prefixed "FW: ", and the body and attachments kept.</summary>
        public Email CreateForward()
        {
            Email forward = new Email();
            forward.SetFromMimeText(GetMime());
            forward._to.Clear();
            forward._cc.Clear();
            forward._bcc.Clear();
            forward.Subject = "FW: " + Subject;
            forward.EmailDate = DateTime.Now;
            forward.MessageId = null;
            return forward;
        }

        public bool SaveEml(string path)
        {
            // Write failures throw in this stub, unlike Chilkat's SaveEml, which returns false.
            using (FileStream stream = File.Create(path))
                ToMime().WriteTo(stream);
            return true;
        }

        public bool LoadEml(string path)
        {
            // A missing file or one MimeKit can't parse throws here rather than giving false as
            // Chilkat's LoadEml does.
            Load(MimeMessage.Load(path));
            return true;
        }

        public string GetMime()
        {
            return ToMime().ToString();
        }

        public bool SetFromMimeText(string mimeText)
        {
            // Text MimeKit can't parse throws here, whereas Chilkat's SetFromMimeText returns
            // false for it.
            using (MemoryStream stream = new MemoryStream(System.Text.Encoding.UTF8.GetBytes(mimeText)))
                Load(MimeMessage.Load(stream));
            return true;
        }

        MimeMessage ToMime()
        {
            MimeMessage message = new MimeMessage();
            if (_from != null)
                message.From.Add(_from);
            message.To.AddRange(_to);
            message.Cc.AddRange(_cc);
            message.Bcc.AddRange(_bcc);
            if (_replyTo != null)
                message.ReplyTo.Add(_replyTo);
            message.Subject = Subject;
            message.Date = EmailDate;
            if (!string.IsNullOrEmpty(MessageId))
                message.MessageId = MessageId;
            message.XPriority = Priority == MailPriority.High ? XMessagePriority.High
                : Priority == MailPriority.Low ? XMessagePriority.Low : XMessagePriority.Normal;

            BodyBuilder builder = new BodyBuilder { TextBody = _textBody, HtmlBody = _htmlBody };
            foreach (Attachment attachment in _attachments)
                builder.Attachments.Add(attachment.FileName, attachment.Data, ContentType.Parse(attachment.ContentType));
            message.Body = builder.ToMessageBody();
            return message;
        }

        void Load(MimeMessage message)
        {
            _from = message.From.Mailboxes.FirstOrDefault();
            _replyTo = message.ReplyTo.Mailboxes.FirstOrDefault();
            _to.Clear(); _to.AddRange(message.To.Mailboxes);
            _cc.Clear(); _cc.AddRange(message.Cc.Mailboxes);
            _bcc.Clear(); _bcc.AddRange(message.Bcc.Mailboxes);
            Subject = message.Subject ?? "";
            EmailDate = message.Date.LocalDateTime;
            MessageId = message.MessageId;
            Priority = message.XPriority < XMessagePriority.Normal ? MailPriority.High
                : message.XPriority > XMessagePriority.Normal ? MailPriority.Low : MailPriority.Normal;
            _textBody = message.TextBody;
            _htmlBody = message.HtmlBody;
            _attachments.Clear();
            foreach (MimePart part in message.Attachments.OfType<MimePart>())
            {
                MemoryStream data = new MemoryStream();
                part.Content.DecodeTo(data);
                _attachments.Add(new Attachment { FileName = part.FileName ?? "", ContentType = part.ContentType.MimeType, Data = data.ToArray() });
            }
        }

        static bool Add(List<MailboxAddress> list, string friendlyName, string emailAddress)
        {
            list.Add(Parse(friendlyName, emailAddress));
            return true;
        }

        /// <summary>A name equal to the address is dropped, so "a@b.c" reads back as "a@b.c".</summary>
        static MailboxAddress Parse(string friendlyName, string emailAddress)
        {
            if (string.IsNullOrEmpty(emailAddress))
                return null;
            emailAddress = emailAddress.Trim();
            MailboxAddress parsed;
            if (MailboxAddress.TryParse(emailAddress, out parsed))
            {
                if (!string.IsNullOrEmpty(friendlyName) && friendlyName.Trim() != emailAddress)
                    parsed.Name = friendlyName;
                return parsed;
            }
            return new MailboxAddress(friendlyName == emailAddress ? "" : friendlyName, emailAddress);
        }

        static string Format(MailboxAddress address)
        {
            if (address == null)
                return "";
            return string.IsNullOrEmpty(address.Name) ? address.Address : address.Name + " <" + address.Address + ">";
        }
    }
}
