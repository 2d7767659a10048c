using System.Collections.Generic;

namespace com.torratia.emaillistener
{
    /// <summary>
    /// Base of the action plug-ins ("*action.dll"), e.g. printing. Subscribe returns false with
    /// a message to refuse loading; SupportedMIMETypes lists the attachment types it handles.
    /// </summary>
    public abstract class ActionExtensionBase
    {
        public event ActionExtensionReplyEvent ActionExtensionReply;

        public abstract bool Subscribe(object host, ref string message);

        public abstract List<string> SupportedMIMETypes();

        protected void OnActionExtensionReply(ExtensionReplyArgs args)
        {
            if (ActionExtensionReply != null)
            {
                ActionExtensionReply(this, args);
            }
        }
    }
}
