using System;
using System.Drawing;
using System.Windows.Forms;

namespace com.torratia.outlookattachmenthandler
{
    /// <summary>
    /// Shown while a mail from a compose-only window is processed and sent; Cancel asks the
    /// add-in to stop waiting for the send.
    /// </summary>
    internal class ProcessingAndSending : Form
    {
        private static ProcessingAndSending _form;

        private ProcessingAndSending(ThisAddIn addIn)
        {
            Text = "TorraTia Attachment Handler";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            // Without a close box, the dialog goes away only through CloseForm; Cancel just
            // notifies the add-in.
            ControlBox = false;
            StartPosition = FormStartPosition.CenterScreen;
            ClientSize = new Size(320, 90);
            Controls.Add(new Label { Text = "Processing and sending your attachments...", Location = new Point(12, 15), AutoSize = true });
            Button cmdCancel = new Button { Text = "Cancel", Location = new Point(233, 55) };
            cmdCancel.Click += delegate { addIn.CancelProcessing(); };
            Controls.Add(cmdCancel);
        }

        public static void ShowProcessingScreen(ThisAddIn addIn)
        {
            // Only one dialog is tracked; closing the previous one first keeps it from being left
            // open once _form is replaced.
            CloseForm();
            _form = new ProcessingAndSending(addIn);
            _form.Show();
        }

        public static void CloseForm()
        {
            if (_form != null)
            {
                _form.Close();
                _form = null;
            }
        }
    }
}
