/*
 * Holds the firmware-update panel for one unit: the constructor keeps the unit and finds the main
 * window, and choosing a file asks the main window's PIC utilities for a file name and shows it in
 * currentFile.
 */
using Microsoft.Win32;
using GalnoTor;
using GarroTro;
using System;
using System.Linq;
using System.Net.Sockets;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Threading;

namespace WpfApp3
{
    public partial class FancyPantsUpdater : UserControl
    {
        MainWindow _m;
        RemoteUnit _r;
        string strFileName = null;
        public Boot_flash_utility_st bl_st;
        public FancyPantsUpdater(RemoteUnit r)
        {
            this.InitializeComponent();
            // Dispatcher.Invoke runs the lookup on the UI thread and waits for it, so _m is set
            // before the constructor returns, even when the panel is built off the UI thread.
            Application.Current.Dispatcher.Invoke(() => {
                _m = Application.Current.Windows.OfType<MainWindow>().FirstOrDefault();
            });
            _r = r;
        }
        private void sendRNV2Command(byte[] rn_v2_cmd)
        {
        }
        private void sendRNCommand(String rn_v2_cmd)
        {
        }
        
        private void SelectFile(object sender, RoutedEventArgs e)
        {
            // strFileName takes whatever openFile returns, and currentFile shows that same value,
            // so the two stay in step.
            strFileName = _m.pic.openFile();
            currentFile.Text = strFileName;
        }
        private void doUpdate(object sender, RoutedEventArgs e)
        {
        }
        private void send_next_line()
        {
        }
        public void parseInputFile()
        {
        }
        public ulong fnv_hash(int addr, int len)
        {
            return 0;
        }
        public void localProcessHexLine(String hexline)
        {
        }
        public void localProcessHexFile()
        {
        }
        private void restart(object sender, RoutedEventArgs e)
        {
        }
        private void HelpMe_bt_fw_update(object sender, RoutedEventArgs e)
        {
        }
    }
}
