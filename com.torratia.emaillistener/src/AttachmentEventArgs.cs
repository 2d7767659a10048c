/*
 * Event data for attachment handling: a list of attachment items, a key string, and whether
 * handlers should encrypt or decrypt those items.
 */
using System;
using com.torratia.emaillibrary;
namespace com.torratia.emaillistener
{
    public class AttachmentEventArgs:EventArgs
    {
        public String EncryptionKey;
        public AttachmentItemList AttachmentItems;
        public AttachmentAction AttachmentDirection;

        public enum AttachmentAction
        { 
            Encrypt,
            Decrypt
        }

        public AttachmentEventArgs(AttachmentAction attachmentDirection):base()
        {
            EncryptionKey = "ENCRYPTION_KEY16";/*16 Bytes*/
            // Starts empty so handlers can add items without a null check.
            AttachmentItems = new AttachmentItemList();
            AttachmentDirection = attachmentDirection;
        }
    }
   
}
