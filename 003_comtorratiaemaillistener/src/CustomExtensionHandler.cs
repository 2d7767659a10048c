using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using com.torratia.logginghandler;

namespace com.torratia.emaillistener
{
    /// <summary>
    /// Loads the custom plug-ins from "*custom.dll" files: public classes marked [PlugIn] with a
    /// public Subscribe(object) method, which is given the ProcessEmail so the plug-in can attach
    /// to its events (e.g. CustomActionHandling). CheckForExtensions loads files added since.
    /// </summary>
    public class CustomExtensionHandler : ExtensionHandlerBase
    {
        ProcessEmail processEmailHandler;
        List<Type> loadedExtensionTypes;
        string fileMask;

        public CustomExtensionHandler(ProcessEmail processEmail)
            : this(processEmail, "*custom.dll")
        {
        }

        protected CustomExtensionHandler(ProcessEmail processEmail, string mask)
        {
            loadedExtensionTypes = new List<Type>();
            processEmailHandler = processEmail;
            fileMask = mask;

            CheckForExtensions();

            if (Directory.Exists(PlugInFolderPath))
            {
                FileSystemWatcher watcher = new FileSystemWatcher(PlugInFolderPath, fileMask);
                watcher.Changed += new FileSystemEventHandler(OnPlugInChanged);
                watcher.Created += new FileSystemEventHandler(OnPlugInChanged);
                watcher.Renamed += new RenamedEventHandler(OnPlugInRenamed);
                watcher.EnableRaisingEvents = true;
            }
        }

        public void CheckForExtensions()
        {
            DirectoryInfo plugInDirectoryInfo = new DirectoryInfo(PlugInFolderPath);

            if (plugInDirectoryInfo.Exists)
            {
                foreach (FileInfo file in plugInDirectoryInfo.GetFiles(fileMask))
                {
                    LoadExtension(file.FullName);
                }
            }
        }

        private void LoadExtension(string fullName)
        {
            try
            {
                Assembly assembly;
                try
                {
                    assembly = Assembly.LoadFile(fullName);
                }
                catch (Exception)
                {
                    return;
                }

                foreach (Type t in assembly.GetExportedTypes())
                {
                    object[] attributes = t.GetCustomAttributes(typeof(PlugInAttribute), false);
                    MethodInfo subscribeMethod = t.GetMethod("Subscribe", new Type[] { typeof(object) });
                    if (attributes.Length == 0 || subscribeMethod == null || t.IsAbstract || loadedExtensionTypes.Contains(t))
                    {
                        continue;
                    }

                    loadedExtensionTypes.Add(t);
                    object result = subscribeMethod.Invoke(Activator.CreateInstance(t), new object[] { processEmailHandler });
                    bool subscribed = !(result is bool) || (bool)result;

                    foreach (PlugInAttribute p in attributes)
                    {
                        p.Assembly = new FileInfo(assembly.Location).Name;
                        p.Version = assembly.GetName().Version.ToString();
                        p.PlugInRequirements = subscribed ? PluginRequirementsType.Succeeded : PluginRequirementsType.Failed;
                        processEmailHandler.AddExtensionsLoaded(p);
                        processEmailHandler.WriteToLog(String.Format("Extension Loaded:{0}", p.Name), Categories.EXTENSION_CATEGORY, System.Diagnostics.EventLogEntryType.Information);
                    }
                }
            }
            catch (Exception ex)
            {
                processEmailHandler.WriteToLog(ex.ToString(), System.Diagnostics.EventLogEntryType.Error);
            }
        }

        private void OnPlugInRenamed(object sender, RenamedEventArgs e)
        {
            LoadExtension(e.FullPath);
        }

        private void OnPlugInChanged(object sender, FileSystemEventArgs e)
        {
            LoadExtension(e.FullPath);
        }
    }
}
