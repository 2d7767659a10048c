/*
 * Two protection levels; Simple is the default, as the member with value zero.
 */
namespace com.torratia.filetransfer.requestobjects
{
    public enum ProtectionTypeEnum
    {
        Simple,
        Enhanced
    }
}
