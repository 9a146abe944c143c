using System;
using System.Collections.Concurrent;
using System.Windows;
using System.Windows.Controls;
using DanteUtilities;
using GalnoTor;
using WpfApp2;

namespace WpfApp3
{
    public partial class MainWindow : Window
    {
        public enum device_flags : ulong
        {
            isDante = 0x1,
            isRNDevice = 0x2,
            isRN9KAMP = 0x200000,
        }

        public ConcurrentDictionary<string, RemoteUnit> units = new ConcurrentDictionary<string, RemoteUnit>();
        public danteUtils DU = new danteUtils();
        public PICUtils pic;
        public PacketBridge cmdQ;
        public mdnsListener rnl;
        public bool factoryMode;
        public string wait4upgradeMAC;

        public MainWindow()
        {
            LorlaRix.Datamanager.ConsoleInitialize();
            InitializeComponent();
        }

        public void sendBytes2Remote(RemoteUnit r, byte[] data, int port) { }
        public void sendBytes2Unit(string ip, int port, byte[] data) { }
        public void sendBytes2Unit(string ip, int port, string hex) { }
        public RemoteUnit GetUnitByName(string hostName) { return null; }
        public RemoteUnit GetUnitByAssignedName(string name) { return null; }
        public void set_combo_box(ComboBox cb, string text) { }
        public void set_combo_box_val(ComboBox cb, string val) { }
        public bool byteCompare(byte[] a, byte[] b, int len) { return DU.byteCompare(a, b, len); }
        public void updateDisplay(RemoteUnit rn) { }
        public void updateDisplay_Controls(RemoteUnit rn) { }
        public void updateDisplay_Controllable(RemoteUnit rn) { }
        public void updateDisplay_Dante(RemoteUnit rn) { }
    }
}
