/*
 * Finds plug-in types in matching assemblies, creates one instance of each and calls its Subscribe
 * with the ProcessEmail, then records the result through AddExtensionLoaded. The protected
 * constructor loads the files already present before starting the watch, and LoadExtension serves
 * both paths.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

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
        /// <summary>
        /// Types already subscribed; a type seen again is skipped, so a repeated load does not
        /// subscribe it twice.
        /// </summary>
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
            WatchExtensions(fileMask, LoadExtension);
        }

        public void CheckForExtensions()
        {
            LoadExtensions(fileMask, LoadExtension);
        }

        private void LoadExtension(string fullName)
        {
            try
            {
                Assembly assembly = LoadAssembly(fullName);
                if (assembly == null)
                {
                    return;
                }

                foreach (Type t in assembly.GetExportedTypes())
                {
                    object[] attributes = t.GetCustomAttributes(typeof(PlugInAttribute), false);
                    MethodInfo subscribeMethod = t.GetMethod("Subscribe", new Type[] { typeof(object) });
                    // Attributes are read without inheritance, and Subscribe must take exactly one
                    // object parameter.
                    if (attributes.Length == 0 || subscribeMethod == null || t.IsAbstract || loadedExtensionTypes.Contains(t))
                    {
                        continue;
                    }

                    // Recorded before Invoke, so a type whose constructor or Subscribe throws is
                    // not tried again.
                    loadedExtensionTypes.Add(t);
                    // Activator.CreateInstance needs a public parameterless constructor. An
                    // exception from either call ends the loop, so later types in the same
                    // assembly are not loaded, and the catch below logs it.
                    object result = subscribeMethod.Invoke(Activator.CreateInstance(t), new object[] { processEmailHandler });
                    // A void or non-bool return counts as subscribed; only a returned false does
                    // not.
                    bool subscribed = !(result is bool) || (bool)result;

                    foreach (PlugInAttribute p in attributes)
                    {
                        AddExtensionLoaded(processEmailHandler, assembly, p, subscribed);
                    }
                }
            }
            catch (Exception ex)
            {
                processEmailHandler.WriteToLog(ex.ToString(), System.Diagnostics.EventLogEntryType.Error);
            }
        }
    }
}
