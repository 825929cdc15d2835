/*
 * Dialog that loads the stored settings into its controls, lets the user edit them and saves them
 * back. The constructor fills the timezone list before the window loads, so Window_Loaded_1 can
 * select the saved timezone from items that already exist. The OK handler needs a broker to be
 * chosen, then builds a new Configurations from every control, passes it to Configurations.Set and
 * closes the dialog with DialogResult true. Broker indexes and provider strings are mapped both
 * ways (0 VELLANEX, 1 CLEAR, 2 RICO, 3 XPI), so the combo box order and both if-chains must stay
 * in step.
 */
using System.Windows;
using Vellanex.Timezone;

namespace TelneRia
{
    /// <summary>
    /// Interaction logic for setupwindow.xaml
    /// </summary>
    public partial class SetupWindow : Window
    {
        public SetupWindow()
        {
            InitializeComponent();

            SetupTimezone();

        }

        private void OKButton_Click_1(object sender, RoutedEventArgs e)
        {

            // SelectedIndex is -1 when no broker is selected, so the dialog stays open and nothing
            // is saved.
            if (BrokerComboBox.SelectedIndex < 0)
            {
                MessageBox.Show("Selecione um servidor!");
                return;
            }

            Configurations c = new Configurations();
            c.Login = LoginTextBox.Text;
            c.Pwd = PwdTextBox.Password;

            // Index 0 is the text entry for the Windows setting, not a WindowsTimeZoneInfo, so
            // choosing it leaves Timezone unset on the new object.
            if (TimezoneComboBox.SelectedIndex > 0)
            {
                WindowsTimeZoneInfo newTimezone = TimezoneComboBox.SelectedItem as WindowsTimeZoneInfo;
                if (newTimezone != null)
                {
                    c.Timezone = newTimezone.Key;
                }
            }

            // GetValueOrDefault turns an indeterminate (null) checkbox into false.
            c.UseProxy = ProxyCheckBox.IsChecked.GetValueOrDefault();
            c.ProxyUrl = UrlProxyTextBox.Text;
            c.ProxyLogin = LoginProxyTextBox.Text;
            c.ProxyPwd = PwdProxyTextBox.Password;

            c.ADVFN = ADVFNCheckBox.IsChecked.GetValueOrDefault();
            c.Apligraf = ApligrafCheckBox.IsChecked.GetValueOrDefault();
            c.Enfoque = EnfoqueCheckBox.IsChecked.GetValueOrDefault();
            c.ProfitChart = ProfitChartCheckBox.IsChecked.GetValueOrDefault();
            c.TZMetaSolution = TZMSCheckBox.IsChecked.GetValueOrDefault();

            // An index above 3 matches no branch and leaves Provider unset.
            if (BrokerComboBox.SelectedIndex == 0)
            {
                c.Provider = "VELLANEX";
            }
            else if (BrokerComboBox.SelectedIndex == 1) //CLEAR
            {
                c.Provider = "CLEAR";
            }
            else if (BrokerComboBox.SelectedIndex == 2)
            {
                c.Provider = "RICO";
            }
            else if (BrokerComboBox.SelectedIndex == 3)
            {
                c.Provider = "XPI";
            }

            Configurations.Set(c);

            DialogResult = true;
        }

        private void Window_Loaded_1(object sender, RoutedEventArgs e)
        {
            // Fields are copied from the loaded settings; the proxy checkbox assignment raises
            // Checked or Unchecked when it changes the value, and those handlers update the proxy
            // fields.
            Configurations c = Configurations.Get();
            LoginTextBox.Text = c.Login;
            PwdTextBox.Password = c.Pwd;

            ProxyCheckBox.IsChecked = c.UseProxy;
            UrlProxyTextBox.Text = c.ProxyUrl;
            LoginProxyTextBox.Text = c.ProxyLogin;
            PwdProxyTextBox.Password = c.ProxyPwd;

            ADVFNCheckBox.IsChecked = c.ADVFN;
            ApligrafCheckBox.IsChecked = c.Apligraf;
            EnfoqueCheckBox.IsChecked = c.Enfoque;
            ProfitChartCheckBox.IsChecked = c.ProfitChart;
            TZMSCheckBox.IsChecked = c.TZMetaSolution;


            // A provider string that matches none of the four values leaves the broker selection
            // unchanged.
            if (!string.IsNullOrEmpty(c.Provider))
            {
                if (c.Provider == "VELLANEX")
                {
                    BrokerComboBox.SelectedIndex = 0;
                }
                else if (c.Provider == "CLEAR")
                {
                    BrokerComboBox.SelectedIndex = 1;
                }
                else if (c.Provider == "RICO")
                {
                    BrokerComboBox.SelectedIndex = 2;
                }
                else if (c.Provider == "XPI")
                {
                    BrokerComboBox.SelectedIndex = 3;
                }
            }


            if (!string.IsNullOrEmpty(c.Timezone))
            {
                // Linear search by Key; the string entry at index 0 fails the type test and is
                // skipped.
                foreach (var item in TimezoneComboBox.Items)
                {
                    if (item != null && item is WindowsTimeZoneInfo)
                    {
                        WindowsTimeZoneInfo wtz = item as WindowsTimeZoneInfo;
                        if (wtz.Key == c.Timezone)
                        {
                            TimezoneComboBox.SelectedItem = wtz;
                            // Stops at the first match; if nothing matches, the index 0 default
                            // set in SetupTimezone stays selected.
                            return;

                        }
                    }
                }
            }

        }

        /// <summary>
        /// The list is rebuilt with the Windows-setting string at index 0, and the OK handler
        /// depends on that position.
        /// </summary>
        private void SetupTimezone()
        {
            var timezones = WindowsTimeZoneInfo.GetTimeZonesFromRegistry();

            TimezoneComboBox.Items.Clear();

            TimezoneComboBox.Items.Add("Usar configuração do Windows");
            foreach (var t in timezones)
            {
                TimezoneComboBox.Items.Add(t);
            }

            TimezoneComboBox.SelectedIndex = 0; //Padrão

        }

        private void ProxyCheckBox_Checked(object sender, RoutedEventArgs e)
        {
            UpdateProxyControls();
        }

        /// <summary>
        /// All three proxy fields follow the checkbox, and a null state counts as unchecked.
        /// </summary>
        private void UpdateProxyControls()
        {
            UrlProxyTextBox.IsEnabled = ProxyCheckBox.IsChecked.GetValueOrDefault();
            LoginProxyTextBox.IsEnabled = ProxyCheckBox.IsChecked.GetValueOrDefault();
            PwdProxyTextBox.IsEnabled = ProxyCheckBox.IsChecked.GetValueOrDefault();
        }

        private void ProxyCheckBox_Unchecked(object sender, RoutedEventArgs e)
        {
            UpdateProxyControls();
        }
    }

    
}
