namespace com.torratia.emaillistener
{
    using System.IO;

    public partial class ActionExtensionHandler
    {
        /// <summary>
        /// A file renamed to fit "*action.dll" is loaded like a new one.
        /// </summary>
        private void OnPlugInRenamed(object source, RenamedEventArgs e)
        {
            lock (PlugInLoadLock)
            {
                ExtensionFromFile(e.FullPath);
            }
        }
    }
}
