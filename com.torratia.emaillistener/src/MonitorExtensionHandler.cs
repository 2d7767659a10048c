namespace com.torratia.emaillistener
{
    /// <summary>
    /// Loads the monitor plug-ins from "*monitor.dll" files, the same way custom plug-ins are
    /// loaded; a monitor attaches to the ProcessEmail events it watches.
    /// </summary>
    public class MonitorExtensionHandler : CustomExtensionHandler
    {
        public MonitorExtensionHandler(ProcessEmail processEmail)
            : base(processEmail, "*monitor.dll")
        {
        }
    }
}
