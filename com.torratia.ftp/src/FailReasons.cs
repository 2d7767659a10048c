using System.Linq;

namespace com.torratia.ftp
{
    /// <summary>
    /// Holds only the nested Codes enum, so callers refer to values as FailReasons.Codes.
    /// </summary>
    public class FailReasons
    {
        public enum Codes
        {
            /// <summary>
            /// Success
            /// </summary>
            SUCCESS = 0,
            /// <summary>
            /// Returned by FtpConnect if an empty string was passed for the hostname argument.
            /// </summary>
            EMPTY_HOSTNAME,
            /// <summary>
            /// Takes the value 2 implicitly, one past EMPTY_HOSTNAME, so reordering members above
            /// changes it.
            /// </summary>
            DNS_LOOKUP_FAILED,
            /// <summary>
            /// Returned by if the Chilkat DNS lookup timeout aborts waiting for the DNS response. The DNS timeout property can be set from 0 to 60 seconds and is initially 10.
            /// </summary>
            DNS_TIMEOUT,
            /// <summary>
            /// If the application called the AbortCurrent method to abort the current read/write/idle timeout.
            /// </summary>
            ABORTED,
            /// <summary>
            /// Internal failure.
            /// </summary>
            INTERNAL_FAILURE,
            /// <summary>
            /// This failure is due to a connect timeout.
            /// </summary>
            CONNECT_TIMEOUT,
            /// <summary>
            /// The connection either failed or was rejected. Possibly there is a firewall that is preventing the connection, or an Internet connectivity
            /// problem. The LastErrorText property should indicate the reason.
            /// </summary>
            CONNECT_REJECTED_OR_FAILED,
            /// <summary>
            /// Explicit 100 starts a separate block for secure-channel failures; the members after
            /// it count up implicitly to 104. Adding a member inside this block shifts every later
            /// value.
            /// </summary>
            INTERNAL_SCHANNERL_ERROR = 100,
            FAILED_TO_CREATE_CREDENTIALS,
            FAILED_TO_SEND_INITIAL_MESSAGE_TO_PROXY,
            HANDSHAKE_FAILED,
            FAILED_TO_OBTAIN_REMOTE_CERTIFICATE,
            /// <summary>
            /// Explicit 300 keeps this code fixed even if members are added above it.
            /// </summary>
            ASYNC_OP_IN_PROGRESS = 300,
            LOGIN_FAILURE = 301
        }
    }
}
