namespace com.torratia.emaillistener
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Reflection;
    using com.torratia.emaillibrary;

    /// <summary>
    /// Load extension assemblies and process reply events to allow extensions to participate in the email process.
    /// </summary>
    public partial class ActionExtensionHandler : ExtensionHandlerBase
    {
        /// <summary>
        /// The ProcessEmail passed to the constructor; it is handed to each extension's Subscribe
        /// and collects every load result and log entry.
        /// </summary>
        private ProcessEmail mEmailHandler;

        /// <summary>
        /// Types already loaded with success, checked by identity so that a watcher event for the
        /// same type does not subscribe or register it a second time.
        /// </summary>
        private List<Type> mPluginActions = new List<Type>();
        public ActionExtensionHandler(ProcessEmail processEmail)
        {
            // Attach to process email event and get a reply back from extensions.
            this.mEmailHandler = processEmail;

            // An empty PluginPath keeps the folder already held in
            // ExtensionHandlerBase.PlugInFolderPath. That value is static, so a non-empty path
            // here changes it for every handler.
            if (processEmail.PluginPath.Length > 0)
            {
                ExtensionHandlerBase.PlugInFolderPath = processEmail.PluginPath;
            }

            // Existing files load before the watcher starts, so a file already in the folder is
            // handled by this scan and not by a watcher event.
            LoadExtensions();

            // With no folder at startup there is no watcher, so a folder created later is never
            // watched.
            if (Directory.Exists(ExtensionHandlerBase.PlugInFolderPath))
            {
                // The filter matches only names ending in "action.dll", the same pattern
                // LoadExtensions uses.
                FileSystemWatcher folderChange = new FileSystemWatcher(ExtensionHandlerBase.PlugInFolderPath, "*action.dll");
                folderChange.Changed += new FileSystemEventHandler(this.OnPlugInChanged);
                folderChange.Created += new FileSystemEventHandler(this.OnPlugInChanged);
                // Deleted also calls ExtensionFromFile. Loading a missing file fails and returns
                // false, and loaded types are never removed.
                folderChange.Deleted += new FileSystemEventHandler(this.OnPlugInChanged);
                folderChange.Renamed += new RenamedEventHandler(this.OnPlugInRenamed);
                folderChange.EnableRaisingEvents = true;
            }
        }

        /// <summary>
        /// Loads every matching file in the plug-in folder; a missing folder loads nothing.
        /// </summary>
        private void LoadExtensions()
        {
            // We need to load our libraries that contain our actions and save up our Action delegates.
            DirectoryInfo info = new DirectoryInfo(ExtensionHandlerBase.PlugInFolderPath);
            if (info.Exists)
            {
                FileInfo[] files = info.GetFiles("*action.dll");
                foreach (FileInfo dll in files)
                {
                    ExtensionFromFile(dll.FullName);
                }
            }
        }

        /// <summary>
        /// Bound by reflection to each loaded extension's ActionExtensionReply event, so it must
        /// stay public and keep this exact name.
        /// </summary>
        public void Extension_ActionExtensionReply(object source, ExtensionReplyArgs args)
        {
            //raise up to our batch processor
            if (ActionExtensionReply != null)
            {
                ActionExtensionReply(source, args);
            }
        }

        /// <summary>
        /// Always returns false, even after a successful load. The result comes from the log and
        /// AddExtensionsLoaded.
        /// </summary>
        private bool ExtensionFromFile(string fileName)
        {
            //throws ReflectionTypeLoadException
            try
            {
                Assembly asm;
                try
                {
                    // A file that cannot be loaded, including one still being copied when the
                    // watcher fires, is skipped silently with no log.
                    asm = Assembly.LoadFile(fileName);
                }
                catch (Exception)
                {
                    return false;
                }

                //custom extensions
                foreach (Type type in asm.GetTypes())
                {
                    //Check if this customextension or an Actionextension is already loaded, no reason to reload either or both. Depends on your location for your file.
                    //At the moment it is just once we have loaded this extension, don't need to again - even if it unloads this lets try and recycle the extension
                    bool alreadyLoaded = false;
                    string resultmessage = "";
                    // Only direct subclasses are matched, so a type that derives from
                    // ActionExtensionBase through another class is ignored.
                    if (type.BaseType == typeof(ActionExtensionBase)) //is it a actionextension
                    {
                        //have we already loaded this type
                        foreach (Type pluginAction in mPluginActions)
                        {
                            if (pluginAction == type)
                            {
                                alreadyLoaded = true;
                            }
                        }
                        //if not go ahead and load it in
                        if (!alreadyLoaded)
                        {
                            // Only the PlugInAttribute entries are read; other attributes on the
                            // type are left out.
                            object[] attributeList = type.GetCustomAttributes(typeof(PlugInAttribute), false);

                            MethodInfo subscribeMethod = type.GetMethod("Subscribe");
                            object extensionInstance = Activator.CreateInstance(type);
                            object[] subscribeArgs = new object[2];
                            subscribeArgs[0] = this.mEmailHandler;
                            // Second Subscribe argument; the extension may set it to a failure
                            // message, which is read back from this array.
                            subscribeArgs[1] = "";
                            object subscribedResult = subscribeMethod.Invoke(extensionInstance, subscribeArgs);

                            // Subscribe's result is parsed from its string form, so it must give
                            // "True" or "False". A failed type is not added to mPluginActions, so
                            // each later file event retries it.
                            if (!(bool.Parse(subscribedResult.ToString())))
                            {
                                resultmessage = subscribeArgs[1].ToString();

                                foreach (PlugInAttribute attribute in attributeList)
                                {
                                    string name = attribute.Name;
                                    attribute.Assembly = new FileInfo(asm.Location).Name;
                                    attribute.Version = asm.GetName().Version.ToString();
                                    attribute.SubscribeReturnMessage = resultmessage;
                                    attribute.PlugInRequirements = PluginRequirementsType.Failed;
                                    this.mEmailHandler.AddExtensionsLoaded(attribute);

                                    this.mEmailHandler.WriteToLog(string.Format("Extension Not Loaded:{0}-{1}", name, resultmessage), com.torratia.logginghandler.Categories.EXTENSION_CATEGORY, System.Diagnostics.EventLogEntryType.Error);
                                }
                            }
                            else //we continue load this extension
                            {
                                //add to our loaded extensions
                                mPluginActions.Add(type);

                                //hook the extension's reply event to our handler
                                EventInfo actionExtensionReply = type.GetEvent("ActionExtensionReply");
                                Type thisType = this.GetType();
                                MethodInfo extensionMethod = thisType.GetMethod("Extension_ActionExtensionReply");
                                // Passing true throws if the event's delegate type does not fit
                                // Extension_ActionExtensionReply.
                                Delegate eHandler = Delegate.CreateDelegate(actionExtensionReply.EventHandlerType, this, extensionMethod, true);
                                actionExtensionReply.AddEventHandler(extensionInstance, eHandler);

                                //grab our supportedmimetypes
                                subscribeMethod = type.GetMethod("SupportedMIMETypes", new Type[] { });
                                // Null arguments match the parameterless SupportedMIMETypes
                                // overload looked up above.
                                subscribeArgs = null;
                                List<string> mimeTypes = (List<string>)subscribeMethod.Invoke(extensionInstance, subscribeArgs);
                                foreach (string mimeType in mimeTypes)
                                {
                                    // Types are appended with no duplicate check, so two
                                    // extensions listing the same type add it twice.
                                    FilterValues.SupportedPrintAttachmentContentTypeList.Add(mimeType);
                                }

                                foreach (PlugInAttribute attribute in attributeList)
                                {
                                    string name = attribute.Name;
                                    attribute.Assembly = new FileInfo(asm.Location).Name;
                                    attribute.Version = asm.GetName().Version.ToString();
                                    attribute.PlugInRequirements = PluginRequirementsType.Succeeded;
                                    this.mEmailHandler.AddExtensionsLoaded(attribute);

                                    this.mEmailHandler.WriteToLog(string.Format("Extension Loaded:{0}", name), com.torratia.logginghandler.Categories.EXTENSION_CATEGORY, System.Diagnostics.EventLogEntryType.Information);
                                }
                            }
                        }
                    }
                    else if (type.BaseType == typeof(PropertiesWindowBase))
                    {
                        //have we already loaded this type
                        foreach (Type pluginAction in mPluginActions)
                        {
                            if (pluginAction == type)
                            {
                                alreadyLoaded = true;
                            }
                        }

                        //if not go ahead and load it in
                        if (!alreadyLoaded)
                        {
                            try
                            {
                                // Here Subscribe takes one object parameter, the ProcessEmail,
                                // unlike the two-argument form used for action extensions.
                                MethodInfo subscribeMethod = type.GetMethod("Subscribe", new Type[] { typeof(object) });
                                object extensionInstance = Activator.CreateInstance(type);
                                object[] subscribeArgs = new object[1];
                                subscribeArgs[0] = this.mEmailHandler;
                                bool subscribedResult = (Boolean)subscribeMethod.Invoke(extensionInstance, subscribeArgs);

                                // A false result adds nothing and writes no log, and the type is
                                // retried on the next file event.
                                if (subscribedResult)
                                {
                                    mPluginActions.Add(type);

                                    object[] attributeList = type.GetCustomAttributes(typeof(PlugInAttribute), false);

                                    foreach (PlugInAttribute attribute in attributeList)
                                    {
                                        string name = attribute.Name;
                                        attribute.Assembly = new FileInfo(asm.Location).Name;
                                        attribute.Version = asm.GetName().Version.ToString();
                                        attribute.FullPath = fileName;
                                        attribute.BaseType = type;
                                        attribute.PlugInRequirements = PluginRequirementsType.Succeeded;
                                        this.mEmailHandler.AddExtensionsLoaded(attribute);

                                        this.mEmailHandler.WriteToLog(string.Format("Extension Loaded:{0}", name), com.torratia.logginghandler.Categories.EXTENSION_CATEGORY, System.Diagnostics.EventLogEntryType.Information);
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                // Failures in a properties window type are logged here, and the
                                // loop goes on to the remaining types in the assembly.
                                this.mEmailHandler.WriteToLog("CustomExtensionBase-File:" + fileName + "-" + ex.ToString(), System.Diagnostics.EventLogEntryType.Error);
                            }
                        }
                    }
                }
            }
            catch (ReflectionTypeLoadException ex)
            {
                //Its ok, dont care there to many dlls
                foreach (Exception lex in ex.LoaderExceptions)
                {
                    // Thrown by GetTypes when some types cannot load. All of them are logged and
                    // none of the assembly's types are processed.
                    this.mEmailHandler.WriteToLog(lex.ToString(), System.Diagnostics.EventLogEntryType.Error);
                }
            }
            catch (Exception ex)
            {
                this.mEmailHandler.WriteToLog(ex.ToString(), System.Diagnostics.EventLogEntryType.Error);
            }
            return false;
        }

        /// <summary>
        /// Listener for Extension Events.
        /// </summary>
        public event ActionExtensionReplyEvent ActionExtensionReply;

        /// <summary>
        /// For when someone drops a new extension into the folder to go ahead and setup the extension at runtime.
        /// </summary>
        /// <param name="source">File System Watcher.</param>
        /// <param name="e">Events Args</param>
        private void OnPlugInChanged(object source, FileSystemEventArgs e)
        {
            // Changed often fires more than once for one write, and Created with it on another
            // thread; under the lock the mPluginActions check keeps a second load from
            // duplicating a type that loaded successfully.
            lock (PlugInLoadLock)
            {
                ExtensionFromFile(e.FullPath);
            }
        }

    }
}
