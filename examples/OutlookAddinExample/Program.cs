// Example host for the Outlook add-in. It does Outlook's part on the Outlook stand-in: it
// starts ThisAddIn, opens a new mail in a compose window with the add-in's compose region, and
// opens the newest Inbox mail carrying a .torratia attachment with the add-in's read region;
// its small main window stays open while mail goes out in the background.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Net;
using System.Windows.Forms;
using Microsoft.Office.Tools.Outlook;
using com.torratia.outlookattachmenthandler;
using Outlook = Microsoft.Office.Interop.Outlook;

static class Program
{
    [STAThread]
    static void Main()
    {
        // Outlook's main window, made before the add-in starts so that its answers (the update
        // check) come on the window's thread; it stays open while mail is sent in the background.
        // It sits below the compose window, low enough that the scan window centred on it is on screen.
        Form main = new Form { Text = "Outlook", ClientSize = new Size(390, 44), StartPosition = FormStartPosition.Manual, Location = new Point(710, 560) };
        Outlook.ApplicationClass outlook = new Outlook.ApplicationClass();
        ThisAddIn addIn = new ThisAddIn();
        addIn.InternalInitialize(outlook);

        Button newMail = new Button { Text = "New Mail", Location = new Point(10, 10), Width = 110 };
        Button openReceived = new Button { Text = "Open .torratia", Location = new Point(130, 10), Width = 120 };
        newMail.Click += delegate { new InspectorWindow(outlook, addIn, (Outlook.MailItem)outlook.CreateItem(Outlook.OlItemType.olMailItem), Outlook.OlFormRegionMode.olFormRegionCompose).Show(); };
        openReceived.Click += delegate
        {
            Outlook.MailItem received = NewestTorraTiaMail(outlook);
            if (received != null)
                new InspectorWindow(outlook, addIn, received, Outlook.OlFormRegionMode.olFormRegionRead).Show();
        };
        // The add-in's scan of the Inbox for multipart mail.
        Button multiParts = new Button { Text = "Multipart mail", Location = new Point(260, 10), Width = 120 };
        multiParts.Click += delegate
        {
            IncomingMultiParts dialog = new IncomingMultiParts(addIn);
            dialog.Shown += delegate { dialog.InitiateCheckingForMultiParts(outlook.GetNamespace("MAPI").GetDefaultFolder(Outlook.OlDefaultFolders.olFolderInbox).Items, ProcessInitiatedTypeEnum.User); };
            dialog.ShowDialog(main);
        };
        main.Controls.Add(newMail);
        main.Controls.Add(openReceived);
        main.Controls.Add(multiParts);
        main.Shown += delegate { newMail.PerformClick(); openReceived.PerformClick(); };
        Application.Run(main);
        addIn.InternalShutdown();
    }

    /// <summary>The newest Inbox mail that carries a .torratia attachment, or null.</summary>
    static Outlook.MailItem NewestTorraTiaMail(Outlook.Application outlook)
    {
        Outlook.MailItem received = null;
        foreach (Outlook.MailItem item in outlook.GetNamespace("MAPI").GetDefaultFolder(Outlook.OlDefaultFolders.olFolderInbox).Items)
        {
            foreach (Outlook.Attachment attachment in item.Attachments)
            {
                if (attachment.FileName.Contains(".torratia") && (received == null || item.ReceivedTime > received.ReceivedTime))
                    received = item;
            }
        }
        return received;
    }
}

/// <summary>An inspector window: the mail's fields and, below them, the regions the add-in shows for it.</summary>
class InspectorWindow : Form
{
    readonly Outlook.Application outlook;
    readonly ThisAddIn addIn;
    readonly Outlook.MailItem mail;
    readonly Outlook.Inspector inspector;
    readonly TextBox to = new TextBox(), subject = new TextBox(), body = new TextBox();
    bool sent;

    public InspectorWindow(Outlook.Application outlook, ThisAddIn addIn, Outlook.MailItem mail, Outlook.OlFormRegionMode mode)
    {
        this.outlook = outlook;
        this.addIn = addIn;
        this.mail = mail;
        inspector = mail.GetInspector;
        bool compose = mode == Outlook.OlFormRegionMode.olFormRegionCompose;
        Text = (mail.Subject.Length > 0 ? mail.Subject : "Untitled") + (compose ? " - Message" : " - Message (read)");
        ClientSize = new Size(800, 520);

        Panel fields = new Panel { Dock = DockStyle.Fill };
        string[] labels = { compose ? "To:" : "From:", "Subject:" };
        TextBox[] boxes = { to, subject };
        to.Text = compose ? mail.To : mail.SenderEmailAddress;
        subject.Text = mail.Subject;
        for (int i = 0; i < 2; i++)
        {
            fields.Controls.Add(new Label { Text = labels[i], Location = new Point(8, 12 + i * 28), AutoSize = true });
            boxes[i].SetBounds(80, 9 + i * 28, 700, 20);
            boxes[i].ReadOnly = !compose;
            fields.Controls.Add(boxes[i]);
        }
        body.Multiline = true;
        body.ReadOnly = !compose;
        body.ScrollBars = ScrollBars.Vertical;
        body.Text = mail.Body;
        body.SetBounds(8, 68, 772, 120);
        fields.Controls.Add(body);
        if (compose)
        {
            Button send = new Button { Text = "Send", Location = new Point(8, 194) };
            send.Click += Send_Click;
            fields.Controls.Add(send);
            // Outlook tells the window whether the send went ahead once the add-in has seen it.
            outlook.ItemSend += delegate(object item, ref bool cancel) { if (item == mail) sent = !cancel; };
        }

        IList<IFormRegion> regions = addIn.OpenFormRegions(inspector, mail, mode);
        foreach (IFormRegion region in regions)
        {
            Control control = (Control)region;
            control.Dock = DockStyle.Bottom;
            Controls.Add(control);
        }
        Controls.Add(fields);
        fields.BringToFront();
        Activated += delegate { inspector.Activate(); };
        FormClosed += delegate { addIn.CloseFormRegions(inspector); };
    }

    void Send_Click(object sender, EventArgs e)
    {
        mail.To = to.Text;
        mail.Subject = subject.Text;
        mail.HTMLBody = "<html><head></head><body><p>" + WebUtility.HtmlEncode(body.Text) + "</p></body></html>";
        sent = false;
        try
        {
            mail.Send();
        }
        catch (Exception ex)
        {
            MessageBox.Show(this, ex.Message, "Send", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            return;
        }
        if (sent || outlook.ActiveInspector() != inspector)
            Close();
    }
}
