/*
 * Hooks an assembly resolver, initializes ProcessEmail with the plug-in folder, then shows the
 * wizard and writes each returned setting to the console. The resolver must be attached before
 * Initialize so that references needed while loading plug-ins can be found.
 */
using System;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using com.torratia.common.controls;
using com.torratia.emaillistener;

namespace EmailWizardExample
{
    /// <summary>
    /// Loads the listener service's mail plug-ins, shows the account wizard and prints the
    /// settings it returns. The plug-in folder is the first argument, by default the service's.
    /// </summary>
    static class Program
    {
        [STAThread]
        static void Main(string[] args)
        {
            // With no argument, the four ".." steps climb from this program's base directory to
            // the listener project's Debug PlugIns folder.
            string plugIns = args.Length > 0 ? args[0] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory,
                "..", "..", "..", "..", "com.torratia.emaillistener", "bin", "Debug", "PlugIns");
            // Normalising here gives an absolute folder without ".." segments, so the parent
            // lookup below is independent of how the path was given.
            plugIns = Path.GetFullPath(plugIns);
            // The plug-ins' own references lie beside the service, one folder up.
            AppDomain.CurrentDomain.AssemblyResolve += (sender, e) =>
            {
                string path = Path.Combine(Path.GetDirectoryName(plugIns), new AssemblyName(e.Name).Name + ".dll");
                // Returning null leaves the failure to the runtime's normal resolution.
                return File.Exists(path) ? Assembly.LoadFrom(path) : null;
            };
            new ProcessEmail(false).Initialize("EmailWizardExample", plugIns);

            EmailWizard wizard = new EmailWizard(ApplicationTypeEnum.Desktop);
            DialogResult result = wizard.ShowDialog();
            Console.WriteLine("Result: " + result);
            EmailSettingsEventArgs settings = wizard.EmailSettings;
            Console.WriteLine("Name: " + settings.Name);
            Console.WriteLine("Address: " + settings.EmailAddress);
            // EmailServerType can be null, in which case an empty server ID is printed.
            Console.WriteLine("Server type: " + (settings.EmailServerType == null ? "" : settings.EmailServerType.ServerID));
            Console.WriteLine("Incoming: {0}:{1} SSL={2} user={3}", settings.ServerIncomingAddress, settings.ServerIncomingPort, settings.UseSSL, settings.UserID);
            Console.WriteLine("Outgoing: {0}:{1} SSL={2} auth={3} user={4}", settings.ServerOutgoingAddress, settings.ServerOutgoingPort, settings.OutgoingUseSSL, settings.OutgoingRequiresAuthentification, settings.OutgoingUserID);
            Console.WriteLine("Days back: {0}, read status: {1}", settings.EmailRetrievalNumberOfDaysBack, settings.EmailReadStatus);
        }
    }
}
