/*
 * Loads email extension plug-ins from a folder of assemblies named *email.dll and keeps loading
 * them as files change. For each class directly derived from EmailExtensionBase, it records the
 * type in the static Types list, creates an instance and calls its Subscribe(object) with the
 * ProcessEmail. It then registers the server types named by the class's PlugInAttribute and
 * reports them to ProcessEmail. PlugInLoadLock serializes loads started from the constructor and
 * from the watcher's callbacks.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.IO;
using System.Diagnostics;
using com.torratia.logginghandler;
using com.torratia.emaillibrary;

namespace com.torratia.emaillistener.extensions
{
    public class EmailExtensionHandler: ExtensionHandlerBase
    {
        ProcessEmail m_processEmail;
        public static List<Type> Types = new List<Type>();
       
        public EmailExtensionHandler(ProcessEmail processEmail)
        {
            m_processEmail = processEmail;

            // A non-empty PluginPath overrides the folder set by the base class; an empty one
            // keeps that folder.
            if (processEmail.PluginPath.Length > 0)
            {
                PlugInFolderPath = processEmail.PluginPath;
            }

            LoadPlugIns();

            // The watcher is created only if the folder exists now; a folder created later is
            // never watched.
            if (Directory.Exists(PlugInFolderPath))
            {
                // The filter matches names ending in email.dll, such as popemail.dll but not
                // emailpop.dll.
                FileSystemWatcher plugInWatcher = new FileSystemWatcher(PlugInFolderPath, "*email.dll");
                plugInWatcher.Changed += PlugInFolderWatcherChanged;
                plugInWatcher.Created += PlugInFolderWatcherChanged;
                // On Deleted the file is gone, so Assembly.LoadFile throws, LoadPlugIn returns
                // false, and nothing already loaded is removed.
                plugInWatcher.Deleted += PlugInFolderWatcherChanged;
                plugInWatcher.Renamed += PlugInFolderWatcherRenamed;
                plugInWatcher.EnableRaisingEvents = true;
            }
        }
        
        private void LoadPlugIns()
        {
            DirectoryInfo plugInFolder = new DirectoryInfo(PlugInFolderPath);
            
            if (plugInFolder.Exists)
            {
                FileInfo[] plugInAssemblies = plugInFolder.GetFiles("*email.dll");

                foreach (FileInfo plugInAssembly in plugInAssemblies)
                {
                    // Types is shared by every handler, and another's watcher may be loading.
                    lock (PlugInLoadLock)
                    {
                        LoadPlugIn(plugInAssembly.FullName);
                    }
                }
            }
        }

        /// <summary>
        /// Returns false if the file cannot be loaded, if GetTypes throws
        /// ReflectionTypeLoadException (each loader error is logged), or when it reaches an
        /// already-registered type; exceptions from Subscribe or the registration calls are not
        /// caught here.
        /// </summary>
        private bool LoadPlugIn(string assemblyPath)
        {
            try
            {
               Assembly asm;
               
                try
                {
                    asm = Assembly.LoadFile(assemblyPath);
                }
                catch (Exception)
                {
                    return false;
                }

                Type[] types = asm.GetTypes();

                foreach (Type type in types)
                {
                    // Only a direct subclass counts; a class that derives from EmailExtensionBase
                    // through another class is skipped.
                    if (type.BaseType == typeof(EmailExtensionBase))
                    {
                        foreach (Type loadedType in Types)
                        {
                            if (loadedType == type){
                                // Returns at the first type already in Types, so later types in
                                // the same assembly are not examined.
                                return false;
                            }
                        }
                        
                        // The type is recorded before Subscribe runs, so a type whose Subscribe
                        // throws stays in Types and is not retried.
                        Types.Add(type);
                        MethodInfo method = type.GetMethod("Subscribe", new Type[] { typeof(Object) });
                        // Activator.CreateInstance needs a public parameterless constructor, and
                        // GetMethod only finds a public Subscribe taking exactly one object.
                        object obj = Activator.CreateInstance(type);
                        object[] parameters = new object[] { m_processEmail };
                        method.Invoke(obj, parameters);
                        // Only attributes declared on the type itself are read; a type without one
                        // is subscribed but adds no server type.
                        Object[] customAttributes = type.GetCustomAttributes(typeof(PlugInAttribute), false);

                        foreach (PlugInAttribute pluginAttribute in customAttributes)
                        {
                            String name = pluginAttribute.Name;
                            String stype = pluginAttribute.Type;
                            ServerType serverType = new ServerType(stype,stype);
                            EmailServerTypes.SupportedServerTypes.Add(serverType);
                            EmailServerAssemblyTypes.EmailServerAssemblies.Add(serverType,asm);
                            // Stores only the file name; for example, a Location of
                            // plugins\popemail.dll becomes popemail.dll.
                            pluginAttribute.Assembly = new FileInfo(asm.Location).Name;
                            pluginAttribute.Version = asm.GetName().Version.ToString();
                            m_processEmail.AddExtensionsLoaded(pluginAttribute);
                            m_processEmail.WriteToLog(String.Format("Extension Loaded:{0}",name),Categories.EXTENSION_CATEGORY,EventLogEntryType.Information);
                        }
                    }
                }
                // Types is static, so this is true whenever any handler has registered any
                // plug-in, even if this assembly added none.
                return Types.Count>0;
            }
          catch (ReflectionTypeLoadException ex)
          {
              foreach (Exception loaderException in ex.LoaderExceptions)
              {
                  m_processEmail.WriteToLog(loaderException.ToString(), EventLogEntryType.Error);
              }
          }
            return false;
        }

        private void PlugInFolderWatcherRenamed(object sender, RenamedEventArgs e)
        {
            lock (PlugInLoadLock)
            {
                LoadPlugIn(e.FullPath);
            }
        }

        private void PlugInFolderWatcherChanged(object sender, FileSystemEventArgs e)
        {
            lock (PlugInLoadLock)
            {
                LoadPlugIn(e.FullPath);
            }
        }
    }
}
