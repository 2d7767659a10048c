/*
 * Request type adding no members of its own beyond RequestBase.
 */
namespace com.torratia.filetransfer.requestobjects
{
    public class EncryptionKeyRequest : RequestBase
    {
        public EncryptionKeyRequest()
        {
        }
    }
}
