/*
 * Builds the settings panel: a version row, an editable unit timeout, a list of wired and wireless
 * network adapters, a debug checkbox and buttons that check for software, help and model updates.
 * Each value is read from LorlaRix.Datamanager's system settings when the panel is built and
 * written back by the matching event handler. The keys DefaultNic, Form1RetryTimeout and DebugMode
 * must therefore match between the reading and the saving code. doOptions switches which of the
 * four option panels is visible, and the help button reuses an open help window when it finds one.
 */
using MahApps.Metro.Controls;
using GarroTro;
using System;
using System.Linq;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using WpfApp3;

namespace GarroTro
{
    /// <summary>
    /// Interaction logic for SettingsForm.xaml
    /// </summary>
    public partial class SettingsForm : UserControl
    {
        public NetworkInterface[] nics;
        public MainWindow _m;
        /// <summary>
        /// Stored value that means debug mode is on; setDebug writes the same literal.
        /// </summary>
        private String debugOn = "ON";

        public SettingsForm(MainWindow m)
        {
            InitializeComponent();
            _m = m;
            getNics();

            infoLabel sa1 = new infoLabel("appVer2", "Version", Assembly.GetExecutingAssembly().GetName().Version.ToString(), "xx");
            sa1.rData.Background = Brushes.White;
            optionsSettings.Children.Add(sa1);

            String retryTimeout = LorlaRix.Datamanager.GetSystemSetting("Form1RetryTimeout");
            TextBox rt = new TextBox();
            rt.Name = "retryTimeoutSetting";
            // The timeout is saved when the box loses focus, not on each keystroke, so an edit is
            // stored only once the user leaves the field.
            rt.LostFocus += new RoutedEventHandler(SaveRetry);
            // A missing or empty setting shows "2500" in the box; that default is not saved until
            // the box loses focus.
            if (String.IsNullOrEmpty(retryTimeout))
            {
                retryTimeout = "2500";
            }
            rt.Text = retryTimeout;

            sa1 = new infoLabel("appTO", "Unit Timeout (s)", rt, "xx");
            optionsSettings.Children.Add(sa1);

            optionSubTitle.Content = optionButton.ToolTip.ToString();
            // The box is checked only when the stored value equals "ON"; a missing value or any
            // other value leaves it unchecked.
            debugCheck.IsChecked = LorlaRix.Datamanager.GetSystemSetting("DebugMode") == debugOn;
        }

        private void getNics()
        {
            nics = NetworkInterface.GetAllNetworkInterfaces();
            // counter counts only the adapters added to the list, so selectedIndex matches list
            // positions rather than positions in nics. Example: with a loopback adapter at nics[0]
            // and the saved Ethernet adapter at nics[1], selectedIndex is 0.
            int counter = 0;
            // Stays -1 when no listed adapter has the saved name, which leaves the list with no
            // selection.
            int selectedIndex = -1;
            String defaultNic = LorlaRix.Datamanager.GetSystemSetting("DefaultNic");
            String _ourIP = "";

            foreach (NetworkInterface adapter in nics)
            {
                if (adapter.NetworkInterfaceType == NetworkInterfaceType.Ethernet || adapter.NetworkInterfaceType == NetworkInterfaceType.GigabitEthernet || adapter.NetworkInterfaceType == NetworkInterfaceType.Wireless80211)
                {
                    // The saved name is trimmed, but the adapter name is compared as is.
                    if (adapter.Name == defaultNic.Trim())
                    {
                        selectedIndex = counter;
                    }
                    var IPprops = adapter.GetIPProperties();
                    _ourIP = "";
                    // When an adapter has several IPv4 addresses the last one wins; with none, the
                    // IP column stays empty.
                    foreach (var ipAddr in IPprops.UnicastAddresses)
                    {
                        if (ipAddr.Address.AddressFamily == AddressFamily.InterNetwork)
                        {
                            _ourIP = ipAddr.Address.ToString();
                        }
                    }

                    NicRowItem nri = new NicRowItem();
                    nri.NicName.Content = adapter.Name;
                    nri.NicState.Content = adapter.OperationalStatus;
                    nri.NicIP.Content = _ourIP;
                    // Any status other than Up, such as Down or Dormant, shows the down marker.
                    if (adapter.OperationalStatus.ToString().ToLower() != "up")
                    {
                        nri.NicDown.Visibility = Visibility.Visible;
                    }
                    counter++;
                    NicsAvailable.Items.Add(nri);
                }
            }
            NicsAvailable.SelectedIndex = selectedIndex;
        }

        /// <summary>
        /// The chosen adapter gets the NicSelected mark and its name is saved as "DefaultNic".
        /// </summary>
        private void SaveNic(object sender, SelectionChangedEventArgs e)
        {
            // Removed items lose the mark before added ones gain it, so only the current choice
            // shows it.
            foreach (NicRowItem nri in e.RemovedItems)
            {
                nri.NicSelected.Visibility = Visibility.Hidden;
            }
            foreach (NicRowItem nri in e.AddedItems)
            {
                nri.NicSelected.Visibility = Visibility.Visible;
                LorlaRix.Datamanager.SaveSystemSetting("DefaultNic", nri.NicName.Content.ToString());
            }
        }

        private void SaveRetry(object sender, RoutedEventArgs e)
        {
            LorlaRix.Datamanager.SaveSystemSetting("Form1RetryTimeout", (sender as TextBox).Text);
        }

        /// <summary>
        /// The three availability labels are cleared before the check, so results from an earlier
        /// check are not left showing. A failed download shows its error instead.
        /// </summary>
        private void Check4Btn_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                DatabaseRefresh d = new DatabaseRefresh(this);

                swAvailable.Content = "";
                helpAvailable.Content = "";
                modelAvailable.Content = "";

                d.CheckVersion();
            }
            catch (Exception ex)
            {
                swAvailable.Content = ex.Message;
                swParent.Visibility = Visibility.Visible;
            }
        }

        private void helpGetBtn_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                new DatabaseRefresh(this).CheckhelpVersion();
            }
            catch (Exception ex)
            {
                helpAvailable.Content = ex.Message;
            }
        }

        private void modelGetBtn_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                new DatabaseRefresh(this).CheckmodelVersion();
            }
            catch (Exception ex)
            {
                modelAvailable.Content = ex.Message;
            }
        }

        private void HelpMe(object sender, RoutedEventArgs e)
        {
            // Only a help window whose Name is "HelpMe" is reused; otherwise a new one opens on
            // the Options topic.
            HelpForm w = Application.Current.Windows.OfType<HelpForm>().Where(w => w.Name.Equals("HelpMe")).FirstOrDefault();
            if (w == null)
            {
                var HelpForm = new HelpForm(_m, "Options");
                HelpForm.Show();
            }
            else
            {
                // An open window is brought forward and switched to the Options topic instead of a
                // second window being opened.
                w.Activate();
                w.ProcessHelpMenu("Options");
                w.HelpTopic("Options");
                w.WindowState = WindowState.Normal;
            }
        }

        private void doOptions(object sender, RoutedEventArgs e)
        {
            // All four panels are collapsed first, so at most one is visible. A tag outside the
            // four cases leaves all of them hidden while the subtitle still changes.
            optionsSettings.Visibility = Visibility.Collapsed;
            optionsDatabase.Visibility = Visibility.Collapsed;
            optionsNetwork.Visibility = Visibility.Collapsed;
            optionsUpdates.Visibility = Visibility.Collapsed;
            var btn = (Button)sender;
            var thisTag = btn.Tag.ToString();

            optionSubTitle.Content = (sender as Button).ToolTip.ToString();
            switch (thisTag)
            {
                case "OPTIONS":
                    optionsSettings.Visibility = Visibility.Visible;
                    break;
                case "DATABASE":
                    optionsDatabase.Visibility = Visibility.Visible;
                    break;
                case "NETWORK":
                    optionsNetwork.Visibility = Visibility.Visible;
                    break;
                case "UPDATES":
                    optionsUpdates.Visibility = Visibility.Visible;
                    break;

                default:
                    break;
            }
        }

        private void setDebug(object sender, RoutedEventArgs e)
        {
            // Stores "ON" or "OFF", the values the constructor compares against debugOn.
            if ((sender as CheckBox).IsChecked == true)
            {
                LorlaRix.Datamanager.SaveSystemSetting("DebugMode", "ON");
            }
            else
            {
                LorlaRix.Datamanager.SaveSystemSetting("DebugMode", "OFF");
            }
        }
    }
}
