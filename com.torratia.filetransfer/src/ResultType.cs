/*
 * Three outcomes an operation can report: success, failure or cancellation.
 */
namespace com.torratia.filetransfer
{
    public enum ResultType
    {
        Success,
        Failed,
        Canceled
    }
}
