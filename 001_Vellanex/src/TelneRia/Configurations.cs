using Microsoft.Win32;
using System;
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

        public static Configurations Get() {
            Configurations ret = new Configurations();
            try {
                using (var regkey = Registry.CurrentUser.OpenSubKey("Software\\Vellanex\\TelneRia", false)) {
                    if (regkey != null) {
                        ret.Login = regkey.GetValue("Login", "").ToString();
                        string tmp = regkey.GetValue("Pwd", "").ToString();
                        ret.Pwd = System.Text.Encoding.UTF8.GetString(Convert.FromBase64String(tmp));
                        ret.Timezone = regkey.GetValue("Timezone", "").ToString();
                        ret.UseProxy = regkey.GetValue("UseProxy", "").ToString() == "true";
                        ret.ProxyLogin = regkey.GetValue("ProxyLogin", "").ToString();
                        tmp = regkey.GetValue("ProxyPwd", "").ToString();
                        ret.ProxyPwd = System.Text.Encoding.UTF8.GetString(Convert.FromBase64String(tmp));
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

        public static void Set(Configurations c) {
            try {
                RegistryKey regkey = null;
                regkey = Registry.CurrentUser.OpenSubKey("Software\\Vellanex\\TelneRia", true);
                if (regkey == null) {
                    regkey = Registry.CurrentUser.CreateSubKey("Software\\Vellanex\\TelneRia");
                }
                if (regkey != null) {
                    regkey.SetValue("Login", c.Login ?? "");
                    string tmp = Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(c.Pwd ?? ""));
                    regkey.SetValue("Pwd", tmp ?? "");
                    regkey.SetValue("Timezone", c.Timezone ?? "");
                    regkey.SetValue("UseProxy", c.UseProxy ? "true" : "false");
                    regkey.SetValue("ProxyUrl", c.ProxyUrl ?? "");
                    regkey.SetValue("ProxyLogin", c.ProxyLogin ?? "");
                    tmp = Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(c.ProxyPwd ?? ""));
                    regkey.SetValue("ProxyPwd", tmp ?? "");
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
    }
}
