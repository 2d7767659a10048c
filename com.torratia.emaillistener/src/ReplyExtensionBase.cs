namespace com.torratia.emaillistener
{
    /// <summary>
    /// Base of the reply-template plug-ins ("*reply.dll"). Name is the template name that
    /// filters' Template actions and ReplyArgs.ReplyTemplateName refer to.
    /// </summary>
    public abstract class ReplyExtensionBase
    {
        public abstract string Name { get; }

        public abstract string Description { get; }

        public abstract bool Subscribe(object host);
    }
}
