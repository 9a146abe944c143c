/*
 * Adds public version, model, SettingsForm and MainWindow fields to DatabaseRefresh; CS8618 is
 * suppressed because they start uninitialized.
 */
#pragma warning disable CS8618

using MahApps.Metro.Controls;
using System.Windows;
using System.Windows.Controls;

using Renci.SshNet;
using Renci.SshNet.Sftp;
using WpfApp3;


namespace GarroTro
{
    partial class DatabaseRefresh
    {
        public string myversion;
        public string mymodel;
        public SettingsForm _p;
        public MainWindow _m;

    }

}
