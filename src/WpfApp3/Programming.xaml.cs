/*
 * Fills a product picker with the host names of the main window's remote units and shows one label
 * for each address of each local network interface. Menu buttons switch between tab panels, and
 * the bootloader button queues a command for the chosen unit. The constructor reads the units
 * straight away, so a MainWindow must already be open. The picker's text is a host name, which
 * GetUnitByName resolves when the bootloader command is queued.
 */
using System.Linq;
using System.Windows;

using MahApps.Metro.IconPacks;

using System.Net.NetworkInformation;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Text.RegularExpressions;
using System.Net.Sockets;
using System;

using Renci.SshNet;
using Renci.SshNet.Sftp;
using Microsoft.Web.WebView2.Core;
using Microsoft.Web.WebView2.Wpf;
using System.Windows.Markup;

namespace WpfApp3
{
    /// <summary>
    /// Interaction logic for Programming.xaml
    /// </summary>
    public partial class Programming : UserControl
    {
        private MainWindow _m;
        ComboBox FirmwareSets = new ComboBox();
        public Programming()
        {
            InitializeComponent();

            _m = Application.Current.Windows.OfType<MainWindow>().FirstOrDefault();

            foreach (KeyValuePair<string, RemoteUnit> entry in _m.units)
            {
                // Inserting at index 0 lists the units in reverse of the dictionary's enumeration
                // order.
                FirmwareSets.Items.Insert(0, entry.Value.hostName);
            }
            infoLabel t = new infoLabel("sel", "Select A Product", FirmwareSets, "xx");
            t.rData.Background = System.Windows.Media.Brushes.White;
            SettingsOpts.Children.Add(t);

            ListNetworkAdapters();
        }

        private void LaunchHelp(object sender, RoutedEventArgs e)
        {

        }
        private void ListNetworkAdapters()
        {
            foreach (var item in NetworkInterface.GetAllNetworkInterfaces())
            {
                IPInterfaceProperties ipProps = item.GetIPProperties();
                Console.WriteLine(item.Name + "-" + item.OperationalStatus + "-" + item.NetworkInterfaceType + "-");
                foreach (var addr in item.GetIPProperties().UnicastAddresses)
                {
                    // Strips every non-alphanumeric character to build the control name, e.g.
                    // 'Wi-Fi 2' gives 'nic_WiFi2'. An adapter with several addresses yields one
                    // label per address, and all of those labels share that name.
                    string p = Regex.Replace(item.Name, "[^0-9a-zA-Z]+", "");

                    infoLabel t = new infoLabel("nic_" + p, item.Name, item.OperationalStatus + "-" + item.NetworkInterfaceType + "-" + addr.Address.ToString(), "xx");
                    t.rData.Background = System.Windows.Media.Brushes.White;
                    SettingsNetwork.Children.Add(t);

                    if (addr.Address.AddressFamily == AddressFamily.InterNetwork)
                    {
                        // Only IPv4 addresses are echoed to the console, but labels are built for
                        // every family.
                        Console.WriteLine("   " + addr.Address.ToString());
                    }
                }
            }
        }

        private void menu(object sender, RoutedEventArgs e)
        {
            string menu_item = (sender as Button).Tag.ToString();
            // Every child of tabPanels must be a StackPanel because the typed foreach casts each
            // one. The panel whose Name equals the button's Tag is shown and all others are
            // collapsed.
            foreach (StackPanel t in tabPanels.Children)
            {
                if (t.Name.ToString() == menu_item)
                {
                    t.Visibility = Visibility.Visible;
                }
                else
                {
                    t.Visibility = Visibility.Collapsed;
                }

            }

        }

        private void Seek(object sender, RoutedEventArgs e)
        {
        }

        private void Fancy(object sender, RoutedEventArgs e)
        {
        }

        private void Fancy_Init_Bootloader(object sender, RoutedEventArgs e)
        {
            // With no product chosen the click does nothing.
            if (FirmwareSets.SelectedItem == null)
            {
                return;
            }

            string model = FirmwareSets.SelectedItem.ToString();
            RemoteUnit rn = _m.GetUnitByName(model);
            _m.cmdQ.add2Q(rn, "BL1", 1, 0);



        }


    }
}
