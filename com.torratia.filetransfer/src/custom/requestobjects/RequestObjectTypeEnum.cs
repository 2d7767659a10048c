/*
 * Identifies the kind of request object; each member is a distinct power of two from 0x1 to 0x800,
 * one bit per kind.
 */
namespace com.torratia.filetransfer.custom.requestobjects
{
    public enum RequestObjectTypeEnum
    {
        DirectoryRequest = 0x1,
        DriveRequest = 0x2,
        EncryptionKeyRequest = 0x4,
        FileCopyRequest = 0x8,
        FileDeleteRequest = 0x10,
        FileFindRequest = 0x20,
        FileMoveRequest = 0x40,
        FilePutRequest = 0x080,
        FileRequest = 0x100,
        MakeDirectoryRequest = 0x200,
        RemoveDirectoryRequest = 0x400,
        RenameRequest = 0x800
    }
}
