using System;
using System.Windows.Forms;
using com.torratia.emaillistener;
using com.torratia.filetransfer;
using com.torratia.filetransfer.custom.data;
using com.torratia.filetransfer.custom.windows;

namespace SecurityPropertiesExample
{
    /// <summary>
    /// Shows the file-transfer permissions window for the accounts in the service's data file,
    /// with the plug-ins loaded the way the service loads them, then prints what Permissions
    /// answers from the saved files. Arguments: [data file] [plug-in folder], by default the
    /// service's data file and the PlugIns folder beside the built service.
    /// </summary>
    static class Example
    {
        [STAThread]
        static void Main(string[] args)
        {
            string dataFile = args.Length > 0 && args[0].Length > 0 ? args[0] : com.torratia.emaillistener.Program.DataFilePath;
            string plugIns = System.IO.Path.GetFullPath(args.Length > 1 ? args[1] : System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory,
                "..", "..", "..", "..", "com.torratia.emaillistener", "bin", "Debug", "PlugIns"));
            // The plug-ins' own references (OutlookProvider for the Outlook plug-in) lie beside the service, one folder up.
            AppDomain.CurrentDomain.AssemblyResolve += (sender, e) =>
            {
                string path = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(plugIns), new System.Reflection.AssemblyName(e.Name).Name + ".dll");
                return System.IO.File.Exists(path) ? System.Reflection.Assembly.LoadFrom(path) : null;
            };
            ProcessEmail host = new ProcessEmail();
            host.Initialize("Email Service", plugIns);

            PropertiesWindowBase window = host.PropertiesWindows[0];
            window.EmailData = com.torratia.emaillistener.Program.LoadManagerDataSet(dataFile);
            Console.WriteLine(window.Text + ": " + window.ShowDialog());
            window.Dispose();

            Permissions.LoadData();
            Licensing licensing = FileTransfer.ValidateLicense(host.ApplicationName, SecurityProperties.ID);
            foreach (PropertyData.EmailAddressRow row in Permissions.FileTransferData.EmailAddress.Rows)
            {
                string home = Permissions.GetHomeDirectory(row.EmailAddress, row.EmailAccountID);
                Console.WriteLine("account {0} sender {1}: home '{2}', get allowed ({3}): {4}", row.EmailAccountID, row.EmailAddress, home,
                    licensing.LicenseState, Permissions.HavePermission("get", FileDirectoryType.File, row.EmailAddress, row.EmailAccountID, home, licensing.LicenseState));
            }
        }
    }
}
