/*
 * A firmware update panel for a remote unit that shares its file and command state with the main
 * window's pic object. SelectFile picks the file. doUpdate requires a file, marks an update in
 * progress, stores the unit's MAC in wait4upgradeMAC, registers this panel with pic for trace
 * output and queues "BOOTLOAD". restart resends pic's command sequence from the start, but only
 * while an update is in progress.
 */
using MahApps.Metro.Controls;
using Renci.SshNet;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;


namespace WpfApp3
{
    /// <summary>
    /// Interaction logic for controlUpdate.xaml
    /// </summary>
    public partial class ControlUpdate : UserControl
    {
        private MainWindow _m = null;
        public RemoteUnit _r;
        public bool updateinprogress = false;


        public ControlUpdate()
        {
            this.InitializeComponent();
            // Invoke runs synchronously, so _m is set before it is read below; if no MainWindow is
            // open, _m stays null and reading _m.pic throws.
            Application.Current.Dispatcher.Invoke(() =>
            {
                _m = Application.Current.Windows.OfType<MainWindow>().FirstOrDefault();
            });


            currentFile.Content = _m.pic.strFileName;


        }
        private void SelectFile(object sender, RoutedEventArgs e)
        {
            _m.pic.strFileName = _m.pic.openFile();
            currentFile.Content = _m.pic.strFileName;
        }
        private void doUpdate(object sender, RoutedEventArgs e)
        {
            string cmd = "BOOTLOAD";
            if (string.IsNullOrEmpty(_m.pic.strFileName))
            {
                System.Windows.MessageBox.Show("Please Select A Firmware File");
                return;
            }


            flashTrace.Text = "";
            // restart checks this flag, so it has no effect until doUpdate has got past the file
            // check.
            updateinprogress = true;
            _m.wait4upgradeMAC = _r.mac;
            _m.pic._controlUpdate = this;
            _m.pic.appendFlashTrace("Waiting for Boot Loader...", true);

            _m.cmdQ.add2Q(_r, cmd, 8, 0);



        }
        private void restart(Object sender, RoutedEventArgs e)
        {
            if (updateinprogress)
            {
                // Setting the index to 0 replays the sequence from its first command.
                _m.pic.commandIndex = 0;
                _m.pic.sendCommand(_m.pic.commandSequence[_m.pic.commandIndex]);
            }
        }
    }
}
