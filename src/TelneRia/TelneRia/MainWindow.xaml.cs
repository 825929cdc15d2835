/*
 * Connects the market data feed to the main window. On load it pushes saved settings into
 * Marketdata, the timezone handler and the global web proxy, subscribes to trades, and starts the
 * realtime feed and the DDE loader. It also starts a background check that reschedules itself
 * every second to update the connection indicators. That check stops the feed when remote data
 * goes stale. When login or provider is missing, the setup dialog is queued. Accepting it repeats
 * the settings propagation and restarts the feed.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using TelneRia.Properties;
using SydaZo;
using Vellanex.DDEServer;
using System.Threading.Tasks;
using System.Threading;
using System.Net;
using System.Windows.Threading;
using Microsoft.Win32;

namespace TelneRia
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Created on the first qualifying tick and then reused for every later dispatch.
        /// </summary>
        private TradeDelegate OnTrade;

        public MainWindow()
        {
            InitializeComponent();
        }

        void SydaZo_TradeArrived(TradeEventArgs e)
        {
            // Only ticks whose Type is not Trade update the display; Trade ticks are ignored here.
            if (e.TradeObject.Type != TickType.Trade)
            {
                if (OnTrade == null)
                    OnTrade = new TradeDelegate(DisplayTrade);

                // BeginInvoke queues DisplayTrade on the UI thread, which owns the text boxes,
                // without blocking the event source.
                this.Dispatcher.BeginInvoke(OnTrade, e);
            }

        }

        private void DisplayTrade(TradeEventArgs e)
        {
            LastSymbolTextBox.Text = e.TradeObject.Stock;
            // "HH" gives a 24-hour clock, so 2:05:09 PM shows as 14:05:09.
            LastTimeTextBox.Text = e.TradeObject.Timestamp.ToString("HH:mm:ss");
        }

        private void SairMenuItem_Click_1(object sender, RoutedEventArgs e)
        {
            Application.Current.Shutdown();
        }

        private void LimparCacheMenuItem_Click_1(object sender, RoutedEventArgs e)
        {
            Marketdata.DeleteAllFromCache();
            MessageBox.Show("Cache Inicializado!");
        }


        
        private void ConfiguracoesMenuItem_Click_1(object sender, RoutedEventArgs e)
        {
            DisplaySetupWindow();
        }

        /// <summary>
        /// Lets DisplaySetupWindow be queued through Dispatcher.BeginInvoke from Window_Loaded_1.
        /// </summary>
        private delegate void DisplaySetupWindowDelegate();

        private static void DisplaySetupWindow()
        {
            SetupWindow SetupWindow = new SetupWindow();
            // ShowDialog blocks until the window closes; only a true result restarts the feed,
            // while false or null leave everything unchanged.
            bool? SetupWindowResult = SetupWindow.ShowDialog();

            if (SetupWindowResult == true)
            {
                // Settings are pushed before the restart, so the new provider and credentials are
                // the ones used.
                PropagateConfig();
                if (Marketdata.State != SydaZoRealtimeState.Disconnected)
                {
                    Marketdata.RequestStop();
                }

                // Waits three seconds between the stop request and the restart on the calling
                // thread, so the window does not respond during that time.
                System.Threading.Thread.Sleep(3000);

                Marketdata.StartRealtime();
                DDELoader.Start();
            }
        }

        private static void PropagateConfig()
        {
            Configurations Config = Configurations.Get();

            Marketdata.SelectProvider(Config.Provider);
            Marketdata.UserId = Config.Login;
            Marketdata.Pwd = Config.Pwd;
            Marketdata.Product = "00000000-0000-0000-0000-000000000000";

            // An empty timezone setting falls back to the local Windows timezone key.
            if (!string.IsNullOrEmpty(Config.Timezone)) 
            { 
                TimezoneHandler.CurrentZone = Config.Timezone; 
            }
            else
            {
                TimezoneHandler.CurrentZone = Vellanex.Timezone.WindowsTimeZoneInfo.GetLocalTimezoneKey();
            }

            if (Config.UseProxy)
            {
                WebProxy proxy = new WebProxy(Config.ProxyUrl);
                // Credentials are attached only when a proxy login is set; a password without a
                // login is ignored.
                if (!string.IsNullOrEmpty(Config.ProxyLogin))
                    proxy.Credentials = new NetworkCredential(Config.ProxyLogin, Config.ProxyPwd);

                WebRequest.DefaultWebProxy = proxy;
            }
            else
            {
                // A null default proxy makes WebRequest connect directly and clears any proxy set
                // earlier.
                WebRequest.DefaultWebProxy = null;
            }
        }


        private void Window_Loaded_1(object sender, RoutedEventArgs e)
        {
            try
            {
                // The dispatcher is given to LogProvider before anything below can write log
                // entries.
                LogProvider.Dispatcher = Dispatcher;
                TimezoneHandler.Setup(TimezoneHandler.TimezoneURI);
                PropagateConfig();
                // The subscription is made before StartRealtime so the first ticks are not missed.
                Marketdata.TradeArrived += new TradeDelegate(SydaZo_TradeArrived);
                Task.Factory.StartNew(() => { ConnDisplayCheckcbk(); });

                Marketdata.StartRealtime();

                DDELoader.Start();
            }
            catch (Exception ex)
            {
                // Any startup failure is shown with its stack trace, and the method continues, so
                // the setup dialog can still open.
                MessageBox.Show(ex.Message + Environment.NewLine + ex.StackTrace);
            }

            if (string.IsNullOrEmpty(Configurations.Get().Login) || string.IsNullOrEmpty(Configurations.Get().Provider))
            {
                DisplaySetupWindowDelegate DisplaySetupWindowHandler = DisplaySetupWindow;
                // Queued rather than called, so the modal dialog opens after the Loaded handler
                // has returned.
                Dispatcher.BeginInvoke(DisplaySetupWindowHandler, null);
            }

            LogView.ItemsSource = LogProvider.LogEntries;

        }


        /// <summary>
        /// Each pass queues an indicator refresh, checks for stale data, sleeps one second and then
        /// starts a new task running this method again, giving a polling loop that runs for as long
        /// as the window is open.
        /// </summary>
        private  void ConnDisplayCheckcbk()
        {

            Dispatcher.BeginInvoke((Action)(() =>
            {
                // Connected shows the online image, Disconnected shows the offline image, and
                // every other state shows the connecting image.
                if (Marketdata.State == SydaZoRealtimeState.Connected)
                {
                    OnlineImage.Visibility = System.Windows.Visibility.Visible;
                    OfflineImage.Visibility = System.Windows.Visibility.Collapsed;
                    ConnectingImage.Visibility = System.Windows.Visibility.Collapsed;
                    ConnectionStatusTextBox.Text = "Online.";
                    return;
                }

                if (Marketdata.State == SydaZoRealtimeState.Disconnected)
                {
                    OnlineImage.Visibility = System.Windows.Visibility.Collapsed;
                    OfflineImage.Visibility = System.Windows.Visibility.Visible;
                    ConnectingImage.Visibility = System.Windows.Visibility.Collapsed;
                    ConnectionStatusTextBox.Text = "Offline!";
                    return;
                }

                OnlineImage.Visibility = System.Windows.Visibility.Collapsed;
                OfflineImage.Visibility = System.Windows.Visibility.Collapsed;
                ConnectingImage.Visibility = System.Windows.Visibility.Visible;
                ConnectionStatusTextBox.Text = "Conectando...";
                return;
            }));

            try
            {
                if (Marketdata.State == SydaZoRealtimeState.Connected)
                {
                    // Data counts as stale when the last remote time is more than 7 s old; for
                    // example, with now at 10:00:10 and the last time at 10:00:02, the gap is 8 s,
                    // so a stop is requested. MinValue means nothing has arrived yet and is never
                    // treated as stale.
                    if (Marketdata.LastRemoteDate < DateTime.Now.AddSeconds(-7) && Marketdata.LastRemoteDate != DateTime.MinValue)
                    {
                        Marketdata.RequestStop();
                    }
                }

                System.Threading.Thread.Sleep(1000);

                Task.Factory.StartNew(() => { ConnDisplayCheckcbk(); });
            }
            catch
            {
                // An exception here ends the loop silently, and the indicators stop updating.
                return;
            }

            return;
        }

        private void AboutWindow_Click_1(object sender, RoutedEventArgs e)
        {
            AboutWindow AboutWindow = new AboutWindow();
            AboutWindow.ShowDialog();
        }
    }

}
