/*
 * Loads and saves the login, proxy and DDE-format settings in one per-user registry key,
 * HKCU\Software\Vellanex\TelneRia. Get and Set are symmetric: booleans are stored as the strings
 * "true"/"false", and both passwords pass through Protect on save and Unprotect on load. Both
 * methods swallow every exception, so a caller gets no sign of a failed read or write.
 */
using Microsoft.Win32;
using System;
using System.Security.Cryptography;
using System.Text;

namespace TelneRia
{
    public class Configurations {
        public string Login { get; set; }
        public string Pwd { get; set; }
        public string Timezone { get; set; }
        public bool UseProxy { get; set; }
        public string ProxyUrl { get; set; }
        public string ProxyLogin { get; set; }
        public string ProxyPwd { get; set; }
        public bool ADVFN { get; set; }
        public bool Apligraf { get; set; }
        public bool Enfoque { get; set; }
        public bool ProfitChart { get; set; }
        public bool TZMetaSolution { get; set; }
        public string Provider { get; set; }

        /// <summary>
        /// Opens the key read-only. If the key is absent, every string stays null and every flag
        /// stays false. An exception partway through leaves the fields already read in place and
        /// the rest at their defaults.
        /// </summary>
        public static Configurations Get() {
            Configurations ret = new Configurations();
            try {
                using (var regkey = Registry.CurrentUser.OpenSubKey("Software\\Vellanex\\TelneRia", false)) {
                    if (regkey != null) {
                        ret.Login = regkey.GetValue("Login", "").ToString();
                        ret.Pwd = Unprotect(regkey.GetValue("Pwd", "").ToString());
                        ret.Timezone = regkey.GetValue("Timezone", "").ToString();
                        // Only the exact lowercase string "true" reads as true; any other stored
                        // value, or a missing one, reads as false.
                        ret.UseProxy = regkey.GetValue("UseProxy", "").ToString() == "true";
                        ret.ProxyLogin = regkey.GetValue("ProxyLogin", "").ToString();
                        ret.ProxyPwd = Unprotect(regkey.GetValue("ProxyPwd", "").ToString());
                        ret.ProxyUrl = regkey.GetValue("ProxyUrl", "").ToString();
                        ret.ADVFN = regkey.GetValue("ADVFN", "").ToString() == "true";
                        ret.Apligraf = regkey.GetValue("Apligraf", "").ToString() == "true";
                        ret.Enfoque = regkey.GetValue("Enfoque", "").ToString() == "true";
                        ret.ProfitChart = regkey.GetValue("ProfitChart", "").ToString() == "true";
                        ret.TZMetaSolution = regkey.GetValue("TZMetaSolution", "").ToString() == "true";
                        ret.Provider = regkey.GetValue("PROVIDER", "")?.ToString() ?? "";
                    }
                }
            }
            catch { }
            return ret;
        }

        /// <summary>
        /// Opens the key for writing and creates it when it does not exist yet. Values are written
        /// in order, so an exception leaves the earlier ones saved and the later ones unchanged.
        /// </summary>
        public static void Set(Configurations c) {
            try {
                RegistryKey regkey = Registry.CurrentUser.OpenSubKey("Software\\Vellanex\\TelneRia", true);
                if (regkey == null) {
                    regkey = Registry.CurrentUser.CreateSubKey("Software\\Vellanex\\TelneRia");
                }
                using (regkey)
                if (regkey != null) {
                    regkey.SetValue("Login", c.Login ?? "");
                    // Protect turns a null password into an empty string before encrypting, so a
                    // stored value is always written.
                    regkey.SetValue("Pwd", Protect(c.Pwd));
                    regkey.SetValue("Timezone", c.Timezone ?? "");
                    regkey.SetValue("UseProxy", c.UseProxy ? "true" : "false");
                    regkey.SetValue("ProxyUrl", c.ProxyUrl ?? "");
                    regkey.SetValue("ProxyLogin", c.ProxyLogin ?? "");
                    regkey.SetValue("ProxyPwd", Protect(c.ProxyPwd));
                    regkey.SetValue("ADVFN", c.ADVFN ? "true" : "false");
                    regkey.SetValue("Apligraf", c.Apligraf ? "true" : "false");
                    regkey.SetValue("Enfoque", c.Enfoque ? "true" : "false");
                    regkey.SetValue("ProfitChart", c.ProfitChart ? "true" : "false");
                    regkey.SetValue("TZMetaSolution", c.TZMetaSolution ? "true" : "false");
                    regkey.SetValue("PROVIDER", c.Provider);
               }
            }
            catch { }
        }

        /// <summary>
        /// Passwords are saved encrypted for the Windows user (DPAPI), in base64.
        /// </summary>
        static string Protect(string s) {
            // UTF-8 bytes are encrypted with DPAPI in CurrentUser scope and then base64-encoded.
            // Only the same Windows user can decrypt the result.
            return Convert.ToBase64String(ProtectedData.Protect(Encoding.UTF8.GetBytes(s ?? ""), null, DataProtectionScope.CurrentUser));
        }

        /// <summary>
        /// A password saved in plain base64 by an earlier version is read as it is.
        /// </summary>
        static string Unprotect(string s) {
            // A stored value that is not valid base64 throws FormatException here. That exception
            // is not caught in this method and reaches the caller's catch.
            byte[] data = Convert.FromBase64String(s);
            try {
                // When decryption fails with CryptographicException, the decoded bytes are kept as
                // they are and read as UTF-8 text.
                data = ProtectedData.Unprotect(data, null, DataProtectionScope.CurrentUser);
            }
            catch (CryptographicException) { }
            return Encoding.UTF8.GetString(data);
        }
    }
}
