using System;

namespace com.torratia.emaillistener
{
    public enum PluginRequirementsType
    {
        Succeeded,
        Failed
    }

    /// <summary>
    /// Marks a plug-in class. The extension handlers fill in Assembly, Version and the load
    /// result, then hand it to ProcessEmail.AddExtensionsLoaded.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class PlugInAttribute : Attribute
    {
        public string Author = "";
        public string Name = "";
        public string Type = "";
        public string Description = "";
        public string ID = "";
        public string Assembly = "";
        public string Version = "";
        public string FullPath = "";
        public Type BaseType;
        public string SubscribeReturnMessage = "";
        public PluginRequirementsType PlugInRequirements;
        public Licensing.LicenseStateEnum LicenseState = Licensing.LicenseStateEnum.Unlicensed;
        public string LicenseKey = "";
        public string UpdatePath = "";
        public string NewVersion = "";
    }
}
