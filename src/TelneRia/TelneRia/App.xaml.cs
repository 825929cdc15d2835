/*
 * Reads configuration from the current user's registry and, at startup, allows only one running
 * instance before handing the server address and SSE flag to SydaZo.Marketdata. Server and isSSE
 * both read through StringConfigFromRegistry, which returns an empty string when the key or value
 * is absent, so each caller falls back to its own default.
 */
using System.Data;
using System.Windows;
using Microsoft.Win32;

namespace TelneRia
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        public static bool isSSE()
        {
            string disableSSE = StringConfigFromRegistry("DisableSSE");

            // SSE stays enabled unless the value is exactly "True"; the comparison is
            // case-sensitive, so "true" or "False" both leave it enabled.
            return (string.IsNullOrEmpty(disableSSE) || disableSSE != "True");
        }

        public static string Server()
        {
            string serverstring = StringConfigFromRegistry("URL");

            // An absent or empty URL value falls back to the built-in default address.
            if (!string.IsNullOrEmpty(serverstring))
                return serverstring;

            return "http://history.example";
        }

        /// <summary>
        /// retorna uma string de chave no registry
        /// </summary>
        private static string StringConfigFromRegistry(string akey)
        {
            string result = "";

            RegistryKey HKCU = Registry.CurrentUser;
            // OpenSubKey returns null when the subkey does not exist, leaving the result empty.
            using (RegistryKey VellaNexkey = HKCU.OpenSubKey(@"Software\VellaNex\TelneRia\Config"))
            if (VellaNexkey != null)
            {
                if (VellaNexkey.GetValue(akey) != null)
                    result = VellaNexkey.GetValue(akey).ToString();
            }

            return result;
        }

        private void Application_Startup_1(object sender, StartupEventArgs e)
        {
            // A second instance shuts down before touching Marketdata; the return is needed
            // because Shutdown does not end this handler.
            if (!SingleInstance.SingleApplication.Run())
            {
                Shutdown();
                return;
            }
            SydaZo.Marketdata.Server = Server();
            SydaZo.Marketdata.IsSSE = isSSE();
        }
    }
}
