using System;
using System.Data;
using System.IO;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using com.torratia.emaillistener.schema;

namespace com.torratia.emaillistener
{
    /// <summary>
    /// The network test and the provider-settings lookup of the account set-up.
    /// </summary>
    public static class NetworkHelper
    {
        /// <summary>
        /// The provider list, EmailProviders.xml beside the program.
        /// </summary>
        public static string EmailProvidersPath = Path.Combine(Path.GetDirectoryName(typeof(NetworkHelper).Assembly.Location), "EmailProviders.xml");

        /// <summary>
        /// Passes when a network interface is up. When TORRATIA_NETWORK_TEST_HOST names a
        /// "host:port", a TCP connection to it must also open within 5 seconds.
        /// </summary>
        public static void TestNetwork(TestNetworkEventArgs testNetworkEventArgs)
        {
            string testHost = Environment.GetEnvironmentVariable("TORRATIA_NETWORK_TEST_HOST");
            if (string.IsNullOrEmpty(testHost))
            {
                testNetworkEventArgs.Passed = NetworkInterface.GetIsNetworkAvailable();
                return;
            }

            string[] hostPort = testHost.Split(':');
            using (TcpClient client = new TcpClient())
            {
                try
                {
                    testNetworkEventArgs.Passed = client.ConnectAsync(hostPort[0], int.Parse(hostPort[1])).Wait(5000) && client.Connected;
                }
                catch (AggregateException)
                {
                    testNetworkEventArgs.Passed = false;
                }
            }
        }

        /// <summary>
        /// Puts the providers known for the address's domain into EmailSettingOptions and, when
        /// there is one, sets Found and the server settings of the first in SortOrder.
        /// </summary>
        public static void SearchEmailSettings(EmailSettingsEventArgs emailSettingsEventArgs)
        {
            string address = emailSettingsEventArgs.EmailAddress ?? "";
            string domain = address.Substring(address.IndexOf('@') + 1);

            EmailSettings providers = new EmailSettings();
            providers.ReadXml(EmailProvidersPath);

            foreach (EmailSettings.EmailProviderRow row in providers.EmailProvider.Rows)
            {
                if (string.Compare(row.Domain, domain, true) == 0)
                {
                    emailSettingsEventArgs.EmailSettingOptions.ImportRow(row);
                }
            }

            if (emailSettingsEventArgs.EmailSettingOptions.Rows.Count > 0)
            {
                DataView options = emailSettingsEventArgs.EmailSettingOptions.DefaultView;
                options.Sort = "SortOrder";
                EmailSettings.EmailProviderRow first = (EmailSettings.EmailProviderRow)options[0].Row;
                emailSettingsEventArgs.ServerIncomingAddress = first.ServerIncomingAddress;
                emailSettingsEventArgs.ServerIncomingPort = first.ServerIncomingPort;
                emailSettingsEventArgs.ServerOutgoingAddress = first.ServerOutgoingAddress;
                emailSettingsEventArgs.ServerOutgoingPort = first.ServerOutgoingPort;
                emailSettingsEventArgs.EmailServerType = new ServerType(first.ServerIncomingType, first.ServerIncomingType);
                emailSettingsEventArgs.UserNameIsFullEmailAddress = first.UserNameIsFullEmailAddress;
                emailSettingsEventArgs.UseSSL = first.OutgoingUseSSL;
                emailSettingsEventArgs.OutgoingRequiresAuthentification = first.OutgoingRequiresAuthentication;
                emailSettingsEventArgs.OutgoingUseSSL = first.OutgoingUseSSL;
                emailSettingsEventArgs.Found = true;
            }
        }
    }
}
