/*
 * Marks whether a process was started by the user or the system.
 */
namespace com.torratia.outlookattachmenthandler {
    public enum ProcessInitiatedTypeEnum {
        User,
        System
    }
}
