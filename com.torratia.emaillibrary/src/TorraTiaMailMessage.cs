using System;
using System.Collections.Generic;
using System.Net;

namespace com.torratia.emaillibrary
{
    /// <summary>
    /// A mail message with the program's own data: HeaderData (the file-transfer marker or the
    /// multipart header), RequestTypes and ClientID. WriteBodyToBase stores them as meta tags in the
    /// HTML body, the "TorraTia" tag holding HeaderData, so they travel with the message through any
    /// mail server or Outlook; BodyToProperties reads them back.
    /// </summary>
    public class TorraTiaMailMessage : Chilkat.Email
    {
        const string HeaderDataMetaTag = "TorraTia";
        const string RequestTypesMetaTag = "TorraTiaRequestTypes";
        const string ClientIDMetaTag = "TorraTiaClientID";

        public bool EmailFullyRetrieved = false;
        public int MessageNum = -1;
        public string HeaderData = "";
        public string RequestTypes = "";
        public string ClientID = "";
        /// <summary>Attachments kept in files on disk, with their real names.</summary>
        public List<AttachmentFilePathObject> AttachmentFilePathList = new List<AttachmentFilePathObject>();

        public TorraTiaMailMessage()
        {
        }

        public TorraTiaMailMessage(Chilkat.Email email)
        {
            SetFromMimeText(email.GetMime());
        }

        public TorraTiaMailMessage(string from, string to, string subject, string textBody, string htmlBody)
        {
            From = from;
            AddTo(to, to);
            Subject = subject;
            Body = textBody;
            SetHtmlBody(htmlBody);
        }

        /// <summary>
        /// Writes HeaderData, RequestTypes and ClientID into the HTML body as meta tags; a message
        /// with only a text body gets an HTML body made from it.
        /// </summary>
        public void WriteBodyToBase()
        {
            if (HeaderData.Length == 0 && RequestTypes.Length == 0 && ClientID.Length == 0)
                return;
            string html = GetHtmlBody();
            if (string.IsNullOrEmpty(html))
                html = "<html><head></head><body>" + WebUtility.HtmlEncode(Body).Replace("\n", "<br>") + "</body></html>";
            EmailBodyHelper emailBodyHelper = new EmailBodyHelper();
            string errorMessage;
            emailBodyHelper.Dissassemble(html, out errorMessage);
            if (errorMessage.Length > 0)
                throw new Exception(errorMessage);
            emailBodyHelper.SetMetaTagValue(HeaderDataMetaTag, WebUtility.HtmlEncode(HeaderData));
            emailBodyHelper.SetMetaTagValue(RequestTypesMetaTag, WebUtility.HtmlEncode(RequestTypes));
            emailBodyHelper.SetMetaTagValue(ClientIDMetaTag, WebUtility.HtmlEncode(ClientID));
            SetHtmlBody(emailBodyHelper.ToString());
        }

        /// <summary>Reads the properties back from the message's own body.</summary>
        public void BodyToProperties(out string errorMessage)
        {
            BodyToProperties(Body, out errorMessage);
        }

        /// <summary>
        /// Reads HeaderData, RequestTypes and ClientID from the meta tags WriteBodyToBase left in
        /// body. A body without them leaves the properties as they are.
        /// </summary>
        public void BodyToProperties(string body, out string errorMessage)
        {
            errorMessage = "";
            if (body == null || body.IndexOf("<html", StringComparison.OrdinalIgnoreCase) == -1)
                return;
            EmailBodyHelper emailBodyHelper = new EmailBodyHelper();
            emailBodyHelper.Dissassemble(body, out errorMessage);
            if (errorMessage.Length > 0 || !emailBodyHelper.HasMetaTag(HeaderDataMetaTag))
                return;
            HeaderData = WebUtility.HtmlDecode(emailBodyHelper.GetMetaTagValue(HeaderDataMetaTag));
            RequestTypes = WebUtility.HtmlDecode(emailBodyHelper.GetMetaTagValue(RequestTypesMetaTag));
            ClientID = WebUtility.HtmlDecode(emailBodyHelper.GetMetaTagValue(ClientIDMetaTag));
        }
    }
}
