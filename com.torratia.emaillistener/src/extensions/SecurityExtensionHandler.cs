/*
 * Loads security plug-ins from the shared plug-in folder and subscribes each one to the
 * ProcessEmail passed in. Files matching "*security.dll" are scanned when the handler is built. A
 * FileSystemWatcher on the folder then reloads any file that is changed, created, deleted or
 * renamed, under the base class's PlugInLoadLock. loadedExtensionTypes records each subscribed
 * type so that repeat events for the same type are rejected. Each plug-in's PlugInAttribute is
 * stamped with its assembly file name and version and reported to ProcessEmail.
 */
using System;
using System.Collections.Generic;
using com.torratia.emaillibrary;
using com.torratia.emaillibrary.ActionResponses;

namespace com.torratia.emaillistener.extensions
{
    public class SecurityExtensionHandler : ExtensionHandlerBase
    {
        ProcessEmail processEmailHandler;
        /// <summary>
        /// Types already subscribed. A match makes LoadExtension return false before any new
        /// instance is made.
        /// </summary>
        List<Type> loadedExtensionTypes;

        public SecurityExtensionHandler(ProcessEmail processEmail)
        {
            loadedExtensionTypes = new List<Type>();
            
            processEmailHandler = processEmail;

            // Runs before the watcher is set up, so files already in the folder are loaded here.
            LoadExtensions();

            // If the folder doesn't exist at construction, no watcher is created and this handler
            // does not load files added later.
            if (System.IO.Directory.Exists(PlugInFolderPath))
            {
                System.IO.FileSystemWatcher watcher = new System.IO.FileSystemWatcher(PlugInFolderPath, "*security.dll");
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
                System.IO.FileInfo[] files = plugInDirectoryInfo.GetFiles("*security.dll");

                foreach (System.IO.FileInfo file in files)
                {
                    LoadExtension(file.FullName);
                }
            }
        }

        /// <summary>
        /// Returns true only after subscribing a type whose immediate base class is
        /// EmailExtensionBase; indirect subclasses fail the BaseType test. Scanning stops at the
        /// first such type, so each call loads one plug-in per file at most.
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
                    // Missing or unreadable files return false without logging. This includes the
                    // path from a Deleted event.
                    return false;
                }

                foreach (Type t in MyAssembly.GetTypes())
                {
                    if (t.BaseType == typeof(EmailExtensionBase))
                    {
                        foreach (Type t1 in loadedExtensionTypes)
                        {
                            // Because this returns rather than moving on, no later qualifying type
                            // in the same assembly is examined either.
                            if (t1 == t)
                            {
                                return false;
                            }
                        }

                        loadedExtensionTypes.Add(t);
                        System.Reflection.MethodInfo Method = t.GetMethod("Subscribe", new Type[] { typeof(Object) });
                        object MyExtension = Activator.CreateInstance(t);
                        object[] SubscribeParameters = new object[] { processEmailHandler };
                        // Subscribe is looked up with a single object parameter and is handed
                        // the shared ProcessEmail.
                        Method.Invoke(MyExtension, SubscribeParameters);

                        object[] CurrentAttribute = t.GetCustomAttributes(typeof(PlugInAttribute), false);

                        // Each PlugInAttribute on the type gets the assembly's file name and
                        // version, is passed to AddExtensionsLoaded and is logged under its Name.
                        foreach (PlugInAttribute p in CurrentAttribute)
                        {
                            string Name = p.Name;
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
                // GetTypes raises this when some types can't load. Every loader exception is
                // logged and false is returned. Other exceptions, such as one thrown by Subscribe,
                // propagate.
                foreach (Exception ex in e.LoaderExceptions)
                {
                    processEmailHandler.WriteToLog(ex.ToString(), System.Diagnostics.EventLogEntryType.Error);
                }
            }

            
            return false;
        }

        private void OnPlugInRenamed(object sender, System.IO.RenamedEventArgs e)
        {
            // Watcher callbacks run on other threads. The lock serializes them with any other
            // plug-in load that uses PlugInLoadLock.
            lock (PlugInLoadLock)
            {
                LoadExtension(e.FullPath);
            }
        }

        private void OnPlugInChanged(object sender, System.IO.FileSystemEventArgs e)
        {
            lock (PlugInLoadLock)
            {
                // A change, creation or deletion reloads from the reported path, which fails
                // quietly if the file is gone.
                LoadExtension(e.FullPath);
            }
        }
    }
}
