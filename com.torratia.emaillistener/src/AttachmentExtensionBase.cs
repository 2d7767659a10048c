namespace com.torratia.emaillistener
{
    /// <summary>
    /// Base of the attachment plug-ins ("*attachment.dll"), e.g. encryption; Subscribe attaches
    /// to ProcessEmail.AttachmentHandling.
    /// </summary>
    public abstract class AttachmentExtensionBase
    {
        public string Name { get; private set; } = "";

        public void Initialize(string name)
        {
            Name = name;
        }

        public abstract void Subscribe(object host);
    }
}
