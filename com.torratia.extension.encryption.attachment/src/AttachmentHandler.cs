/*
 * Hooks into the email host's attachment-handling event and encrypts or decrypts every attachment
 * the event carries, using the key supplied with the event. Subscribe stores the host and attaches
 * the handler; the handler then uses that host for all logging. Each item is read either from its
 * file (when it has no content stream) or from its stream. The bytes are transformed in memory by
 * EncryptionHelper's byte-array Encrypt or Decrypt, and the result is written back the way it
 * came, as a new file or a fresh MemoryStream. A failure is stored on the item's
 * AttachmentException and logged, and the loop goes on with the next item.
 */
using System;
using com.torratia.emaillistener;
using com.torratia.emaillibrary;
using System.Diagnostics;
using System.IO;

namespace com.torratia.extension.encryption.attachment
{
    [PlugIn(Author = "TorraTia.com", Name = "Encryption Handler", Description = "Handles Encrypting/Decryping of Attachments")]
    public class AttachmentHandler : AttachmentExtensionBase
    {
        /// <summary>
        /// Set in Subscribe; the event handler logs through it.
        /// </summary>
        ProcessEmail _host;
        public AttachmentHandler()
            : base()
        {
            Initialize("Encryption Handler");
        }

        public override void Subscribe(object host)
        {
            // The cast throws if host is not a ProcessEmail, and then no handler gets attached.
            _host = (ProcessEmail)host;
            _host.AttachmentHandling += new EventDelegates.AttachmentHandlingEvent(_host_AttachmentHandling);
        }

        void _host_AttachmentHandling(object sender, AttachmentEventArgs e)
        {
            // One key serves every item in this event.
            string key = e.EncryptionKey;
            byte[] buffer, newBuffer;
            MemoryStream ms;

            foreach (AttachmentItem item in e.AttachmentItems)
            {
                try
                {
                    // A new stream is made for each item, so stream-based items never share
                    // output; it is only used on the stream path.
                    ms = new MemoryStream();
                    if (item.ContentStream == null)
                    {
                        string error;
                        // File path: if the file cannot be loaded, the item is marked failed and
                        // skipped before any transform.
                        if (ZipHelper.FileToBuffer(item.AttachmentFileLocation, out buffer, out error) == false)
                        {
                            string msg1 = string.Format("Error in Encrypting/Decrypting {0}", EmailHelper.RemoveTempPortionFromAttachmentName(item.RawName));
                            item.AttachmentException = new Exception(msg1);
                            _host.WriteToLog(error + ":" + msg1, EventLogEntryType.Error);
                            continue;
                        }
                        newBuffer = buffer;
                    }
                    else
                    {
                        Stream s = item.ContentStream;
                        // The whole stream is read in one call into an array sized to its Length.
                        // The source stream is then closed, because the item receives a new stream
                        // below.
                        buffer = new byte[s.Length];
                        newBuffer = new byte[s.Length];
                        s.Read(buffer, 0, int.Parse(s.Length.ToString()));
                        s.Close();
                    }

                    // Any direction other than Encrypt takes the decrypt path.
                    if (e.AttachmentDirection == AttachmentEventArgs.AttachmentAction.Encrypt)
                    {
                        try
                        {
                            _host.WriteToLog(string.Format("Encrypting: {0}", EmailHelper.RemoveTempPortionFromAttachmentName(item.RawName)));
                            string file;
                            string error;
                            // With hashing on, the key string is MD5-hashed into a 16-byte
                            // TripleDES key, so a key of any length works. Decrypt must be given
                            // the same string.
                            newBuffer = EncryptionHelper.Encrypt(buffer, key, true);
                            if (item.ContentStream == null)
                            {
                                file = "";
                                error = "";
                                // BufferToFile supplies a new file path, and the item is pointed
                                // at it. The old location is not reused.
                                if (ZipHelper.BufferToFile(newBuffer, out file, out error) == false)
                                {
                                    string msg1 = string.Format("Error in Encrypting {0}", EmailHelper.RemoveTempPortionFromAttachmentName(item.RawName));
                                    item.AttachmentException = new Exception(msg1);
                                    _host.WriteToLog(error + ":" + msg1, EventLogEntryType.Error);
                                    // Skipping here leaves IsEncrypted unchanged, so the flag only
                                    // flips after a successful write.
                                    continue;
                                }
                                item.AttachmentFileLocation = file;
                            }
                            else
                            {
                                ms.Write(newBuffer, 0, newBuffer.Length);
                                item.ContentStream = ms;
                                // Rewinds the stream so later readers start at the first byte, not
                                // at the end left by Write.
                                item.ContentStream.Position = 0;
                            }
                            item.IsEncrypted = true;
                        }
                        catch (Exception newE)
                        {
                            string msg1 = string.Format("Error in Encrypting {0}", EmailHelper.RemoveTempPortionFromAttachmentName(item.RawName));
                            item.AttachmentException = new Exception(msg1, newE);
                            _host.WriteToLog(msg1 + ":" + newE.ToString(), EventLogEntryType.Error);
                        }
                    }
                    else
                    {
                        try
                        {
                            _host.WriteToLog(string.Format("Decrypting: {0}", EmailHelper.RemoveTempPortionFromAttachmentName(item.RawName)));
                            // With the wrong key or damaged data, the padding check can throw
                            // here. The catch below turns that into the item's exception.
                            newBuffer = EncryptionHelper.Decrypt(buffer, key, true);
                            if (item.ContentStream == null)
                            {
                                string file = "";
                                string error = "";
                                if (ZipHelper.BufferToFile(newBuffer, out file, out error) == false)
                                {
                                    string msg1 = string.Format("Error in Decrypting {0}", EmailHelper.RemoveTempPortionFromAttachmentName(item.RawName));
                                    item.AttachmentException = new Exception(msg1);
                                    _host.WriteToLog(error + ":" + msg1, EventLogEntryType.Error);
                                    continue;
                                }
                                item.AttachmentFileLocation = file;
                            }
                            else
                            {
                                ms.Write(newBuffer, 0, newBuffer.Length);
                                item.ContentStream = ms;
                                item.ContentStream.Position = 0;
                            }
                            // Cleared only once the decrypted bytes have been stored back on the
                            // item.
                            item.IsEncrypted = false;
                        }
                        catch (Exception newE)
                        {
                            string msg1 = string.Format("Error in Decrypting {0}", EmailHelper.RemoveTempPortionFromAttachmentName(item.RawName));
                            item.AttachmentException = new Exception(msg1, newE);
                            _host.WriteToLog(msg1 + ":" + newE.ToString(), EventLogEntryType.Error);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Catches failures outside the inner try blocks, such as reading the content
                    // stream, so one bad item does not end the loop.
                    string msg2 = string.Format("Error in Encrypting/Decrypting {0}", EmailHelper.RemoveTempPortionFromAttachmentName(item.RawName));
                    item.AttachmentException = new Exception(msg2, ex);
                    _host.WriteToLog(msg2 + ":" + ex.ToString(), EventLogEntryType.Error);
                }
            }
        }
    }
}
