using System;
using System.IO;
using System.Reflection;
using com.torratia.logginghandler;

namespace com.torratia.emaillistener
{
    /// <summary>
    /// Base of the extension handlers. PlugInFolderPath is the folder they scan and watch: the
    /// "PlugIns" folder beside the program, unless ProcessEmail.PluginPath replaces it.
    /// </summary>
    public class ExtensionHandlerBase
    {
        public static string PlugInFolderPath = Path.Combine(Path.GetDirectoryName(typeof(ExtensionHandlerBase).Assembly.Location), "PlugIns");

        /// <summary>
        /// Held while a plug-in file is loaded: a copy raises Created and Changed on two threads at
        /// once, and the check for a loaded type and its registration must be one step.
        /// </summary>
        protected static readonly object PlugInLoadLock = new object();

        /// <summary>
        /// Loads each file in the plug-in folder that fits the mask; a missing folder loads nothing.
        /// </summary>
        protected static void LoadExtensions(string fileMask, Action<string> loadExtension)
        {
            DirectoryInfo plugInDirectoryInfo = new DirectoryInfo(PlugInFolderPath);

            if (plugInDirectoryInfo.Exists)
            {
                foreach (FileInfo file in plugInDirectoryInfo.GetFiles(fileMask))
                {
                    lock (PlugInLoadLock)
                    {
                        loadExtension(file.FullName);
                    }
                }
            }
        }

        /// <summary>
        /// The plug-in file's assembly, or null when it can't be loaded (e.g. still being copied).
        /// </summary>
        protected static Assembly LoadAssembly(string fullName)
        {
            try
            {
                return Assembly.LoadFile(fullName);
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Notes the plug-in's file, version and load result on its attribute, hands it to
        /// processEmail and logs it.
        /// </summary>
        protected static void AddExtensionLoaded(ProcessEmail processEmail, Assembly assembly, PlugInAttribute p, bool subscribed)
        {
            p.Assembly = new FileInfo(assembly.Location).Name;
            p.Version = assembly.GetName().Version.ToString();
            p.PlugInRequirements = subscribed ? PluginRequirementsType.Succeeded : PluginRequirementsType.Failed;
            processEmail.AddExtensionsLoaded(p);
            processEmail.WriteToLog(String.Format(subscribed ? "Extension Loaded:{0}" : "Extension Not Loaded:{0}", p.Name), Categories.EXTENSION_CATEGORY, subscribed ? System.Diagnostics.EventLogEntryType.Information : System.Diagnostics.EventLogEntryType.Error);
        }

        /// <summary>
        /// Loads the files later added, changed or renamed to fit the mask in the plug-in folder.
        /// </summary>
        protected static void WatchExtensions(string fileMask, Action<string> loadExtension)
        {
            if (Directory.Exists(PlugInFolderPath))
            {
                FileSystemWatcher watcher = new FileSystemWatcher(PlugInFolderPath, fileMask);
                watcher.Changed += delegate(object sender, FileSystemEventArgs e) { lock (PlugInLoadLock) { loadExtension(e.FullPath); } };
                watcher.Created += delegate(object sender, FileSystemEventArgs e) { lock (PlugInLoadLock) { loadExtension(e.FullPath); } };
                watcher.Renamed += delegate(object sender, RenamedEventArgs e) { lock (PlugInLoadLock) { loadExtension(e.FullPath); } };
                watcher.EnableRaisingEvents = true;
            }
        }
    }
}
