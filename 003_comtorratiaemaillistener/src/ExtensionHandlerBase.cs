using System;
using System.IO;

namespace com.torratia.emaillistener
{
    /// <summary>
    /// Base of the extension handlers. PlugInFolderPath is the folder they scan and watch: the
    /// "PlugIns" folder beside the program, unless ProcessEmail.PluginPath replaces it.
    /// </summary>
    public class ExtensionHandlerBase
    {
        public static string PlugInFolderPath = Path.Combine(Path.GetDirectoryName(typeof(ExtensionHandlerBase).Assembly.Location), "PlugIns");
    }
}
