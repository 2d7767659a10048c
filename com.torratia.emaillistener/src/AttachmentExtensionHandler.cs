/*
 * Finds attachment plug-ins in the shared plug-in folder, loads their assemblies by reflection and
 * subscribes each plug-in type to the ProcessEmail passed in. The constructor scans files matching
 * "*attachment.dll" once, then starts a FileSystemWatcher whose change, create, delete and rename
 * events reload the affected file under the base class's PlugInLoadLock. Each loaded type is
 * remembered so that a later event for the same type is rejected. Its attribute metadata and name
 * are recorded for the host.
 */
using System;
using System.Collections.Generic;


using com.torratia.emaillibrary;
using static com.torratia.emaillibrary.Persist;

namespace com.torratia.emaillistener
{
    public class AttachmentExtensionHandler : ExtensionHandlerBase
    {
        /// <summary>
        /// Shared ProcessEmail that every plug-in subscribes to. It also receives the load records
        /// and log entries.
        /// </summary>
        ProcessEmail processEmailHandler;
        /// <summary>
        /// Plug-in types already subscribed. Each new type is checked against this list so that it
        /// is not hooked to ProcessEmail twice.
        /// </summary>
        List<Type> loadedExtensionTypes;

        /// <summary>
        /// Values of the Name property read from each loaded plug-in type, one per successful load,
        /// in load order.
        /// </summary>
        public List<string> Names;

        public AttachmentExtensionHandler(ProcessEmail processEmail)
        {
            loadedExtensionTypes = new List<Type>();
            Names = new List<string>();
            
            processEmailHandler = processEmail;

            // The initial scan runs before the watcher exists, so this call loads the files
            // present at start-up and the watcher events load later changes.
            LoadExtensions();

            // Without the folder no watcher is created, so plug-ins added later are not picked up
            // by this handler.
            if (System.IO.Directory.Exists(PlugInFolderPath))
            {
                System.IO.FileSystemWatcher watcher = new System.IO.FileSystemWatcher(PlugInFolderPath, "*attachment.dll");
                watcher.Changed += new System.IO.FileSystemEventHandler(OnPlugInChanged);
                watcher.Created += new System.IO.FileSystemEventHandler(OnPlugInChanged);
                watcher.Deleted += new System.IO.FileSystemEventHandler(OnPlugInChanged);
                watcher.Renamed += new System.IO.RenamedEventHandler(OnPlugInRenamed);
                watcher.EnableRaisingEvents = true;
            }
        }
               
        private void LoadExtensions()
        {
            System.IO.DirectoryInfo plugInDirectoryInfo = new System.IO.DirectoryInfo(PlugInFolderPath);

            if (plugInDirectoryInfo.Exists)
            {
                // Matches file names ending in "attachment.dll". Each file is loaded on its own,
                // and a false result for one does not stop the others.
                System.IO.FileInfo[] files = plugInDirectoryInfo.GetFiles("*attachment.dll");

                foreach (System.IO.FileInfo file in files)
                {
                    LoadExtension(file.FullName);

                }
            }
        }

        /// <summary>
        /// Returns true only when a type was subscribed. Only types whose immediate base class is
        /// AttachmentExtensionBase qualify, so a type deriving through an intermediate class is
        /// skipped. The method stops at the first qualifying type in the assembly, so each call
        /// loads at most one plug-in per file.
        /// </summary>
        private bool LoadExtension(string FullName)
        {
            try
            {
                System.Reflection.Assembly MyAssembly;
                try
                {
                    MyAssembly = System.Reflection.Assembly.LoadFile(FullName);
                }
                catch (Exception)
                {
                    // Unreadable or missing files end here with false and no log entry. This
                    // includes the path reported by a Deleted event.
                    return false;
                }

                foreach (Type t in MyAssembly.GetTypes())
                {
                    if (t.BaseType == typeof(AttachmentExtensionBase))
                    {
                        foreach (Type t1 in loadedExtensionTypes)
                        {
                            // A type already loaded returns false at once, without scanning the
                            // assembly's remaining types.
                            if (t1 == t)
                                return false;
                        }

                        loadedExtensionTypes.Add(t);
                        // Subscribe is found by its single object parameter and is called with the
                        // shared ProcessEmail, so the plug-in can attach its handlers.
                        System.Reflection.MethodInfo Method = t.GetMethod("Subscribe", new Type[] { typeof(Object) });
                        object MyExtension = Activator.CreateInstance(t);
                        object[] SubscribeParameters = new object[] { processEmailHandler };
                        Method.Invoke(MyExtension, SubscribeParameters);

                        var property = t.GetProperty("Name", new Type[0]);
                        // A second, separate instance is created here to read Name; it is not the
                        // instance subscribed above.
                        var instance = Activator.CreateInstance(t);
                        Names.Add((string)property.GetValue(instance, null));

                        object[] CurrentAttribute = t.GetCustomAttributes(typeof(PlugInAttribute), false);

                        foreach (PlugInAttribute p in CurrentAttribute)
                        {
                            string Name = p.Name;
                            // The attribute is filled with the assembly's file name and version
                            // before it is handed to AddExtensionsLoaded.
                            p.Assembly = new System.IO.FileInfo(MyAssembly.Location).Name;
                            p.Version = MyAssembly.GetName().Version.ToString();

                            processEmailHandler.AddExtensionsLoaded(p);
                            processEmailHandler.WriteToLog(String.Format("Extension Loaded:{0}", Name), logginghandler.Categories.EXTENSION_CATEGORY, System.Diagnostics.EventLogEntryType.Information);
                        }

                        return true;
                    }
                   
                }
               
            }
            catch (System.Reflection.ReflectionTypeLoadException e)
            {
                // GetTypes fails as a whole when some types can't be loaded. Each loader exception
                // is logged and the method falls through to return false. Other exceptions are not
                // caught here.
                foreach (Exception ex in e.LoaderExceptions)
                {
                    processEmailHandler.WriteToLog(ex.ToString(), System.Diagnostics.EventLogEntryType.Error);
                }
            }
            return false;
        }

        private void OnPlugInRenamed(object sender, System.IO.RenamedEventArgs e)
        {
            // Watcher events arrive on other threads, and the shared lock keeps two loads from
            // changing loadedExtensionTypes and Names at once. A rename loads the file under its
            // new path.
            lock (PlugInLoadLock)
            {
                LoadExtension(e.FullPath);
            }
        }

        private void OnPlugInChanged(object sender, System.IO.FileSystemEventArgs e)
        {
            lock (PlugInLoadLock)
            {
                LoadExtension(e.FullPath);
            }
        }
    }
}
