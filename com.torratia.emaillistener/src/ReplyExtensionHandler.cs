using System;
using System.Collections.Generic;
using System.Reflection;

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

            LoadExtensions("*reply.dll", LoadExtension);
            WatchExtensions("*reply.dll", LoadExtension);
        }

        /// <summary>
        /// Every reply template in the assembly is loaded; a failed Subscribe is recorded as
        /// Failed and retried on the next file event.
        /// </summary>
        private void LoadExtension(string fullName)
        {
            try
            {
                Assembly assembly = LoadAssembly(fullName);
                if (assembly == null)
                {
                    return;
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
                    }

                    foreach (PlugInAttribute p in t.GetCustomAttributes(typeof(PlugInAttribute), false))
                    {
                        AddExtensionLoaded(processEmailHandler, assembly, p, subscribed);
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
        }
    }
}
