/*
 * A settings panel. It adds a version row built from the executing assembly's version, then one
 * info row for each unicast address of each network adapter. Its menu buttons show one tab panel
 * and collapse the others.
 */
using System;
using System.Net.NetworkInformation;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using WpfApp1;
using Renci.SshNet;
using System.Net.Sockets;

namespace WpfApp3
{
    /// <summary>
    /// Interaction logic for Settings.xaml
    /// </summary>
    public partial class Settings : UserControl
    {

        public Settings()
        {
            InitializeComponent();
            // populate the label with data;            

            infoLabel x = new infoLabel("appVer", "Version", (System.Reflection.Assembly.GetExecutingAssembly().GetName().Version).ToString(),"xx");
            x.rData.Background = Brushes.White;
            SettingsOpts.Children.Add(x);

            ListNetworkAdapters();
        }

        private void LaunchHelp(object sender, RoutedEventArgs e)
        {
        }

        private void ListNetworkAdapters()
        {
            // Every address, IPv6 included, gets its own row, so one adapter can give several rows
            // with the same name. Only IPv4 addresses are also written to the console.
            foreach (NetworkInterface f in NetworkInterface.GetAllNetworkInterfaces())
            {
                IPInterfaceProperties p = f.GetIPProperties();                
                Console.WriteLine(f.Name + "-" + f.OperationalStatus + "-" + f.NetworkInterfaceType + "-");
                foreach (UnicastIPAddressInformation ip in f.GetIPProperties().UnicastAddresses)
                {
                    infoLabel x = new infoLabel(f.Name, f.Name, f.OperationalStatus + "-" + f.NetworkInterfaceType + "-" + ip.Address.ToString(), "xx");
                    x.rData.Background = Brushes.White;
                    SettingsNetwork.Children.Add(x);

                    if (ip.Address.AddressFamily == AddressFamily.InterNetwork)
                    {                        
                        Console.WriteLine("   " + ip.Address.ToString());
                    }
                }
            }
        }
        /// <summary>
        /// Shows the panel whose Name equals the button's Tag. Every child of tabPanels must be a
        /// StackPanel, or the foreach cast throws.
        /// </summary>
        private void menu(object sender, RoutedEventArgs e)
        {
            string m = (sender as Button).Tag.ToString();

            foreach (StackPanel p in tabPanels.Children)
            {
                if (p.Name.ToString() == m)
                {
                    p.Visibility = Visibility.Visible;
                }
                else
                {
                    p.Visibility = Visibility.Collapsed;
                }
            }

        }
    }
}
