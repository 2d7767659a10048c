using System;
using Microsoft.Office.Interop.Outlook;
using Microsoft.Office.Tools.Outlook;
using System.Windows.Forms;
using com.torratia.logginghandler;

namespace com.torratia.outlookattachmenthandler
{
    internal partial class AttachmentRegion
    {
        [FormRegionNameAttribute("OutlookAttachmentHandler.AttachmentRegion")]
        [FormRegionMessageClassAttribute("IPM.Note")]
        public class AttachmentRegionFactory : Microsoft.Office.Tools.Outlook.IFormRegionFactory
        {
            public event System.EventHandler<FormRegionInitializingEventArgs> FormRegionInitializing;
            private Microsoft.Office.Tools.Outlook.FormRegionManifest FormRegionManifest;

            [System.Diagnostics.DebuggerNonUserCode()]
            public AttachmentRegionFactory() {
                this.FormRegionManifest = new Microsoft.Office.Tools.Outlook.FormRegionManifest();
                InitializeManifest(this.FormRegionManifest);
                this.FormRegionInitializing += new System.EventHandler<Microsoft.Office.Tools.Outlook.FormRegionInitializingEventArgs>(this.AttachmentRegionFactory_FormRegionInitializing);
            }

            [System.Diagnostics.DebuggerNonUserCode()]
            public Microsoft.Office.Tools.Outlook.FormRegionManifest Manifest {
                get {
                    return this.FormRegionManifest;
                }
            }

            [System.Diagnostics.DebuggerNonUserCode()]
            Microsoft.Office.Tools.Outlook.IFormRegion Microsoft.Office.Tools.Outlook.IFormRegionFactory.CreateFormRegion(Microsoft.Office.Interop.Outlook.FormRegion formRegion)
            {
                AttachmentRegion form = new AttachmentRegion(formRegion);
                form.Factory = this;
                return form;
            }


            [System.Diagnostics.DebuggerNonUserCode()]
            byte[] Microsoft.Office.Tools.Outlook.IFormRegionFactory.GetFormRegionStorage(object item, Microsoft.Office.Interop.Outlook.OlFormRegionMode formRegionMode, Microsoft.Office.Interop.Outlook.OlFormRegionSize formRegionSize)
            {
                throw new System.NotSupportedException();
            }

            [System.Diagnostics.DebuggerNonUserCode()]
            bool Microsoft.Office.Tools.Outlook.IFormRegionFactory.IsDisplayedForItem(object item, OlFormRegionMode formRegionMode, OlFormRegionSize formRegionSize) 
            {
                if (this.FormRegionInitializing != null) {
                    Microsoft.Office.Tools.Outlook.FormRegionInitializingEventArgs cancelArgs = new Microsoft.Office.Tools.Outlook.FormRegionInitializingEventArgs(item, formRegionMode, formRegionSize, false);
                    this.FormRegionInitializing(this, cancelArgs);
                    return !cancelArgs.Cancel;
                }
                else {
                    return true;
                }
            }
            [System.Diagnostics.DebuggerNonUserCode()]
            string Microsoft.Office.Tools.Outlook.IFormRegionFactory.Kind
            {
                get
                {
                    return "FormRegion.WindowsForms";
                }
            }

            private void AttachmentRegionFactory_FormRegionInitializing(object sender, Microsoft.Office.Tools.Outlook.FormRegionInitializingEventArgs e)
            {
                if (!ThisAddIn.ClassLoaded) {
                    AttachmentRegion._bLoadedFromFormRegion = true;
                    ThisAddIn addIn = new ThisAddIn();
                    Microsoft.Office.Interop.Outlook.MailItem mailItem = e.OutlookItem as Microsoft.Office.Interop.Outlook.MailItem;
                    addIn.InternalInitialize(mailItem.Application);
                }

                if (!OutlookAttachmentHandler.Properties.Settings.Default.EnableComposing) {
                    e.Cancel = true;
                    return;
                }

                com.torratia.emaillistener.Licensing license = ThisAddIn.ValidateLicense();

                if (license.LicenseState == com.torratia.emaillistener.Licensing.LicenseStateEnum.Expired) {
                    e.Cancel = true;
                    return;
                }

                if (e.FormRegionMode != OlFormRegionMode.olFormRegionCompose) {
                    e.Cancel = true;
                    return;
                }

                if (e.FormRegionMode == OlFormRegionMode.olFormRegionCompose && !OutlookAttachmentHandler.Properties.Settings.Default.EnableComposing) {
                    e.Cancel = true;
                }
            }
        }
    }
}
