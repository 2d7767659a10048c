using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using com.torratia.logginghandler;

namespace com.torratia.emaillistener
{
    /// <summary>
    /// Loads the reply-template plug-ins: types deriving directly from ReplyExtensionBase in
    /// "*reply.dll" files, at construction and when the folder changes. Names holds the template
    /// name of each plug-in whose Subscribe succeeded.
    /// </summary>
    public class ReplyExtensionHandler : ExtensionHandlerBase
    {
        ProcessEmail processEmailHandler;
        List<Type> loadedExtensionTypes;

        public List<string> Names;

        public ReplyExtensionHandler(ProcessEmail processEmail)
        {
            loadedExtensionTypes = new List<Type>();
            Names = new List<string>();

            processEmailHandler = processEmail;

            LoadExtensions();

            if (Directory.Exists(PlugInFolderPath))
            {
                FileSystemWatcher watcher = new FileSystemWatcher(PlugInFolderPath, "*reply.dll");
                watcher.Changed += new FileSystemEventHandler(OnPlugInChanged);
                watcher.Created += new FileSystemEventHandler(OnPlugInChanged);
                watcher.Renamed += new RenamedEventHandler(OnPlugInRenamed);
                watcher.EnableRaisingEvents = true;
            }
        }

        private void LoadExtensions()
        {
            DirectoryInfo plugInDirectoryInfo = new DirectoryInfo(PlugInFolderPath);

            if (plugInDirectoryInfo.Exists)
            {
                foreach (FileInfo file in plugInDirectoryInfo.GetFiles("*reply.dll"))
                {
                    LoadExtension(file.FullName);
                }
            }
        }

        /// <summary>
        /// Every reply template in the assembly is loaded; a failed Subscribe is recorded as
        /// Failed and retried on the next file event.
        /// </summary>
        private bool LoadExtension(string fullName)
        {
            bool loaded = false;
            try
            {
                Assembly assembly;
                try
                {
                    assembly = Assembly.LoadFile(fullName);
                }
                catch (Exception)
                {
                    return false;
                }

                foreach (Type t in assembly.GetTypes())
                {
                    if (t.BaseType != typeof(ReplyExtensionBase) || loadedExtensionTypes.Contains(t))
                    {
                        continue;
                    }

                    ReplyExtensionBase extension = (ReplyExtensionBase)Activator.CreateInstance(t);
                    bool subscribed = extension.Subscribe(processEmailHandler);
                    if (subscribed)
                    {
                        loadedExtensionTypes.Add(t);
                        Names.Add(extension.Name);
                        loaded = true;
                    }

                    foreach (PlugInAttribute p in t.GetCustomAttributes(typeof(PlugInAttribute), false))
                    {
                        p.Assembly = new FileInfo(assembly.Location).Name;
                        p.Version = assembly.GetName().Version.ToString();
                        p.PlugInRequirements = subscribed ? PluginRequirementsType.Succeeded : PluginRequirementsType.Failed;
                        processEmailHandler.AddExtensionsLoaded(p);
                        processEmailHandler.WriteToLog(String.Format(subscribed ? "Extension Loaded:{0}" : "Extension Not Loaded:{0}", p.Name), Categories.EXTENSION_CATEGORY, subscribed ? System.Diagnostics.EventLogEntryType.Information : System.Diagnostics.EventLogEntryType.Error);
                    }
                }
            }
            catch (ReflectionTypeLoadException e)
            {
                foreach (Exception ex in e.LoaderExceptions)
                {
                    processEmailHandler.WriteToLog(ex.ToString(), System.Diagnostics.EventLogEntryType.Error);
                }
            }
            catch (Exception ex)
            {
                processEmailHandler.WriteToLog(ex.ToString(), System.Diagnostics.EventLogEntryType.Error);
            }
            return loaded;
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
