/*
 * An about window whose version line changes on each left click, cycling through three texts: the
 * executing assembly's version, Marketdata.UserId, and the current session's RTServers value, or
 * "Offline" when there is no session.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Reflection;
using SydaZo;
using System.Windows.Controls;

namespace TelneRia
{
    /// <summary>
    /// Interaction logic for AboutWindow.xaml
    /// </summary>
    public partial class AboutWindow : Window
    {
        int currentinfo = 0;

        public AboutWindow() {
            InitializeComponent();
            VersionTextBlock.Text = "Versão: " + Assembly.GetExecutingAssembly().GetName().Version.ToString();
        }

        private void VersionTextBlock_MouseLeftButtonDown(object sender, MouseButtonEventArgs e) {
            currentinfo++;
            // currentinfo stays in 0..2. A click while it is 2 wraps it back to 0, so the fourth
            // click shows the version again.
            if (currentinfo > 2) currentinfo = 0;
            if (currentinfo == 0)
                VersionTextBlock.Text = "Versão: " + Assembly.GetExecutingAssembly().GetName().Version.ToString();
            else if (currentinfo == 1)
                VersionTextBlock.Text = Marketdata.UserId;
            else
                VersionTextBlock.Text = Marketdata.CurrentIdSession?.RTServers ?? "Offline";
        }
    }
}
