namespace com.torratia.emaillistener
{
    using System;

    /// <summary>
    /// Success and ExtensionException are public fields set by the extension that raises the reply.
    /// </summary>
    public class ExtensionReplyArgs : EventArgs
    {
        public bool Success;
        public Exception ExtensionException;
    }

    public class ProcessExceptionArgs : EventArgs
    {
        public string Message;
        public bool ShowMessageBox;


        /// <summary>
        /// Our Process Exception Args.
        /// </summary>
        /// <param name="message">Message to process</param>
        public ProcessExceptionArgs(string message) 
        {
            Message = "";
            // Message holds the value passed in, including null; the empty default is overwritten
            // at once.
            Message = message;
        }

        /// <summary>
        /// Process Exception Args
        /// </summary>
        /// <param name="message">Message to process</param>
        /// <param name="showMessageBox">Show Message Box - if default settings.</param>
        public ProcessExceptionArgs(string message, bool showMessageBox)
        {
            Message = "";
            Message = message;
            // ShowMessageBox is false unless this overload is used.
            ShowMessageBox = showMessageBox;
        }
    }
}
