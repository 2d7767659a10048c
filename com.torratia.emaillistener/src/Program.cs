using System;
using System.IO;
using System.ServiceProcess;
using com.torratia.emaillibrary;

namespace com.torratia.emaillistener
{
    /// <summary>
    /// Starts the Email Service. Its accounts and filters (ManagerDataSet) are read from
    /// ManagerData.xml, a plain DataSet XML file in the service's settings folder; with no file
    /// the service runs without accounts.
    /// </summary>
    public static class Program
    {
        public static string DataFilePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "TorraTia.com", "EmailListener", "ManagerData.xml");

        public static Persist ManagerDataSet = new Persist();

        public static Persist LoadManagerDataSet(string dataFilePath)
        {
            Persist persist = new Persist();
            if (File.Exists(dataFilePath))
            {
                persist.ReadXml(dataFilePath);
            }
            return persist;
        }

        static void Main()
        {
            ManagerDataSet = LoadManagerDataSet(DataFilePath);
            ServiceBase.Run(new emailService());
        }
    }
}
