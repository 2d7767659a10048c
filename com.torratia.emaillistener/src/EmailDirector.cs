using System;
using System.Collections.Generic;
using System.Reflection;

namespace com.torratia.emaillistener
{
    public enum EmailServerType
    {
        POP,
        IMAP,
        OUTLOOK,
        OTHER
    }

    /// <summary>
    /// A mail-server type such as "POP" or "OUTLOOK". Two instances are equal when their
    /// ServerID matches, ignoring case.
    /// </summary>
    public class ServerType
    {
        public string ServerID;
        public string ServerDescription;

        public ServerType(string serverID, string serverDescription)
        {
            ServerID = serverID;
            ServerDescription = serverDescription;
        }

        public override bool Equals(object obj)
        {
            ServerType other = obj as ServerType;
            return other != null && string.Compare(ServerID, other.ServerID, true) == 0;
        }

        public override int GetHashCode()
        {
            return (ServerID ?? "").ToUpperInvariant().GetHashCode();
        }

        public override string ToString()
        {
            return ServerDescription;
        }
    }

    /// <summary>
    /// The server types of the mail plug-ins loaded so far (filled by EmailExtensionHandler).
    /// </summary>
    public static class EmailServerTypes
    {
        public static List<ServerType> SupportedServerTypes = new List<ServerType>();
    }

    /// <summary>
    /// The assembly of the mail plug-in loaded for each server type.
    /// </summary>
    public static class EmailServerAssemblyTypes
    {
        public static Dictionary<ServerType, Assembly> EmailServerAssemblies = new Dictionary<ServerType, Assembly>();

        public static Assembly GetAssembly(ServerType serverType)
        {
            Assembly assembly;
            EmailServerAssemblies.TryGetValue(serverType, out assembly);
            return assembly;
        }
    }

    /// <summary>
    /// Connects a ProcessEmail to the mail plug-in registered for a server type.
    /// </summary>
    public static class EmailDirector
    {
        public static bool PlugInInstalled()
        {
            return EmailServerAssemblyTypes.EmailServerAssemblies.Count > 0;
        }

        public static bool PlugInInstalled(ServerType serverType)
        {
            return EmailServerAssemblyTypes.GetAssembly(serverType) != null;
        }

        /// <summary>
        /// Subscribes the plug-in of serverType to processEmail, after removing the mail events
        /// of any other plug-in. A plug-in already subscribed is kept unless forceSubscribe is set.
        /// Returns false when no plug-in is registered for the type.
        /// </summary>
        public static bool Subscribe(ServerType serverType, ProcessEmail processEmail, bool forceSubscribe)
        {
            Assembly assembly = EmailServerAssemblyTypes.GetAssembly(serverType);
            if (assembly == null)
            {
                return false;
            }

            foreach (Type type in assembly.GetTypes())
            {
                bool servesType = false;
                foreach (PlugInAttribute plugInAttribute in type.GetCustomAttributes(typeof(PlugInAttribute), false))
                {
                    servesType |= serverType.Equals(new ServerType(plugInAttribute.Type, plugInAttribute.Type));
                }

                if (type.BaseType != typeof(EmailExtensionBase) || !servesType)
                {
                    continue;
                }

                if (processEmail.CurrentEmailAssembly == type && !forceSubscribe)
                {
                    return true;
                }

                UnSubscribe(processEmail);
                EmailExtensionBase extension = (EmailExtensionBase)Activator.CreateInstance(type);
                extension.Subscribe(processEmail);
                processEmail.CurrentEmailAssembly = type;
                processEmail.LoadedEmailAssemblies.Add(type);
                return true;
            }

            return false;
        }

        public static void UnSubscribe(ProcessEmail processEmail)
        {
            processEmail.UnSubscribeEmailEvents();
        }
    }
}
