/*
 * Properties window for a Dante-equipped remote unit. The constructor fills the status panel with
 * info labels built from the unit's fields, and in the main window's factory mode it also reveals
 * the factory-only controls. Each menu button restyles itself and shows the DockPanel whose Name
 * matches its Tag. Other buttons send the Tag text to the unit on port 18700, open an SSH session,
 * upload a chosen file over SCP, send an identify packet, print a MAC/model label, or run factory
 * programming.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using System.Diagnostics;
using Renci.SshNet;

namespace WpfApp3 {
    /// <summary>
    /// Interaction logic for DanteAudioProperties.xaml
    /// </summary>
    public partial class DanteAudioProperties : Window {
        public DanteUtilities.danteUtils DU = new DanteUtilities.danteUtils();
        public RemoteUnit _r;
        MainWindow _m;
        public string strFileName;

        public DanteAudioProperties(RemoteUnit r) {
            InitializeComponent();
            var w = Application.Current.Windows.OfType<MainWindow>().FirstOrDefault();
            _m = w;
            // The lookup key is the host name with '-' replaced by '_', so "unit-1" is looked up
            // as "unit_1".
            var t = r.hostName;
            t = t.Replace('-', '_');
            w.units.TryGetValue(t, out _r);
            _r = r;
            infoLabel l;
            // Each label is appended to the first StackPanel inside status, so the order of these
            // calls sets the display order.
            l = new infoLabel("rnName", "Name", _r.hostName, "hn");
            status.Children.OfType<StackPanel>().FirstOrDefault().Children.Add(l);
            l = new infoLabel("rnModel", "Model", _r.model, "model");
            status.Children.OfType<StackPanel>().FirstOrDefault().Children.Add(l);
            l = new infoLabel("deviceAddress", "Address", _r.ip, "ip");
            status.Children.OfType<StackPanel>().FirstOrDefault().Children.Add(l);
            l = new infoLabel("danteModel", "Dante Model", _r.dantemodel, "dante");
            status.Children.OfType<StackPanel>().FirstOrDefault().Children.Add(l);
            l = new infoLabel("danteFW", "Dante FW", _r.dantefw, "dfw");
            status.Children.OfType<StackPanel>().FirstOrDefault().Children.Add(l);
            l = new infoLabel("danteHW", "Dante Hw", _r.dantehw, "dhw");
            status.Children.OfType<StackPanel>().FirstOrDefault().Children.Add(l);
            l = new infoLabel("danteBoot", "Dante Boot", _r.danteboot, "dboot");
            status.Children.OfType<StackPanel>().FirstOrDefault().Children.Add(l);

            if (_m.factoryMode) {
                factory_printLabel.Visibility = Visibility.Visible;
                // Every Button in PropertyMenu needs a non-null Tag here, or ToString throws.
                foreach (var t1 in PropertyMenu.Children.OfType<Button>()) {
                    if (t1.Tag.ToString() == "rnfactopts") {
                        t1.Visibility = Visibility.Visible;
                    }
                }
            }
        }

        /// <summary>
        /// Takes the style from the main window's resources and refreshes _m. Every child of
        /// PropertyMenu must be a Button, or the cast in the loop throws.
        /// </summary>
        private void ResetDashboardButtons() {
            var wind = Application.Current.Windows.OfType<MainWindow>().FirstOrDefault();
            _m = wind;
            var bStyle = wind.FindResource("ButtonStyle99") as Style;
            foreach (Button c in PropertyMenu.Children) {
                c.Style = bStyle;
            }
        }

        /// <summary>
        /// Every child of tabPanel must be a DockPanel. If no Name matches the tag, all panels end
        /// up collapsed.
        /// </summary>
        private void setTabPanel(string tag) {
            foreach (DockPanel c in tabPanel.Children) {
                if (c.Name.ToString() == tag) {
                    c.Visibility = Visibility.Visible;
                } else {
                    c.Visibility = Visibility.Collapsed;
                }
            }
        }

        /// <summary>
        /// The reset runs first so it does not overwrite the highlight given to the clicked button.
        /// </summary>
        private void menu(object sender, RoutedEventArgs e) {
            ResetDashboardButtons();
            var bStyle = this.FindResource("ButtonStyle3") as Style;
            (sender as Button).Style = bStyle;
            setTabPanel((sender as Button).Tag.ToString());
        }

        private void updateUnit(object sender, RoutedEventArgs e) {            
            sendRNCommand(sender, e);
        }

        private byte[] VirtualFlash = new byte[5242880];  //5242880 = 5 MB
        public const UInt32 BOOT_SECTOR_BEGIN = 2680160256;
        public const UInt32 APPLICATION_START = 2634022912;

        /// <summary>
        /// The button's Tag text is sent as is, through a listener that is created for this one
        /// send and then disposed.
        /// </summary>
        private void sendRNCommand(object sender, RoutedEventArgs e) {
            string x = (sender as Button).Tag.ToString();
            GalnoTor.mdnsListener y = new GalnoTor.mdnsListener(_r.ip, 18700, false, "");
            y.mdnsSender(x, _r.ip, 18700);
            y.Dispose();
        }

        /// <summary>
        /// FilterIndex is 1-based, so 2 preselects "All files". If the dialog is cancelled,
        /// FileName stays an empty string.
        /// </summary>
        private string openFile() {

            Microsoft.Win32.OpenFileDialog dlg = new Microsoft.Win32.OpenFileDialog();
            dlg.InitialDirectory = @"c:\";
            dlg.Filter = "txt files (*.txt)|*.txt|All files (*.*)|*.*";
            dlg.FilterIndex = 2;
            dlg.RestoreDirectory = true;
            _ = dlg.ShowDialog();

            return dlg.FileName;// should give back the whole darn thing...
        }

        /// <summary>
        /// The executable is found by name alone, and the unit's IP is its only argument.
        /// Process.Start returns without waiting for it.
        /// </summary>
        private void clk_ssh(object sender, RoutedEventArgs e) {
            ProcessStartInfo startInfo = new ProcessStartInfo();
            startInfo.FileName = "putty.exe";
            startInfo.Arguments = _r.ip;
            Process.Start(startInfo);
        }

        private void clk_scp(object sender, RoutedEventArgs e) {
            // Password and private-key methods are both offered, and the key file is read by a
            // relative path from the working directory.
            var connectionInfo = new ConnectionInfo(
                _r.ip,
                 "root",
                new PasswordAuthenticationMethod("root", ""),
                new PrivateKeyAuthenticationMethod("rsa.key")
                );

            using (var client = new Renci.SshNet.ScpClient(connectionInfo)) {
                // The local path is whatever clk_selectFile last put into currentFile. The using
                // block disposes the client even if Connect or Upload throws.
                FileInfo fi = new FileInfo(currentFile.Content.ToString());
                client.Connect();
                client.Upload(fi, @"/home/root/bu.tar");
            }
        }

        private void clk_selectFile(object sender, RoutedEventArgs e) {
            // The dialog and the chosen path belong to the main window's pic object, so the
            // selection is shared with it rather than kept in this window.
            _m.pic.strFileName = _m.pic.openFile();
            currentFile.Content = _m.pic.strFileName;
        }

        private void IDMe(object sender, RoutedEventArgs e) {
            // Sends a fixed hex payload to the unit on port 8700 through the main window's sender.
            _m.sendBytes2Unit(_r.ip, 8700, "ffff002000a7000054bf6483c8350000417564696e617465072e006300000064");
        }

        /// <summary>
        /// Each fragment goes to the named printer as a separate raw string. Together they form one
        /// label between ^XA and ^XZ: a barcode of the MAC with its colons removed, the MAC as
        /// text, then the model. For example, "aa:bb" is barcoded as "aabb".
        /// </summary>
        private void printLabel(object sender, RoutedEventArgs e) {
            RAWPOSPrinter.SendStringToPrinter("ZDesigner", "^XA");
            RAWPOSPrinter.SendStringToPrinter("ZDesigner", "^FO265,27");
            RAWPOSPrinter.SendStringToPrinter("ZDesigner", "^BCN,65,N,N,N");
            RAWPOSPrinter.SendStringToPrinter("ZDesigner", "^FD" + _r.mac.Replace(":", "") + @"^FS");
            RAWPOSPrinter.SendStringToPrinter("ZDesigner", "^AD,30,0");
            RAWPOSPrinter.SendStringToPrinter("ZDesigner", "^FO250,95");
            RAWPOSPrinter.SendStringToPrinter("ZDesigner", "^FD" + _r.mac + @"^FS");
            RAWPOSPrinter.SendStringToPrinter("ZDesigner", "^AD,30,0");
            RAWPOSPrinter.SendStringToPrinter("ZDesigner", "^FO300,130");
            // The checks run in order, so "UltimoX" wins and adds " X", then "Embedded" or
            // "DanteEP" adds " D", and any other model has no suffix. A null dantemodel throws
            // here.
            if (_r.dantemodel.Contains("UltimoX")) {
                RAWPOSPrinter.SendStringToPrinter("ZDesigner", "^FD" + _r.model + @"    X^FS");
            } else if (_r.dantemodel.Contains("Embedded") || _r.dantemodel.Contains("DanteEP")) {
                RAWPOSPrinter.SendStringToPrinter("ZDesigner", "^FD" + _r.model + @"    D^FS");
            } else {
                RAWPOSPrinter.SendStringToPrinter("ZDesigner", "^FD" + _r.model + @"^FS");
            }
            RAWPOSPrinter.SendStringToPrinter("ZDesigner", "^XZ");
        }

        private void onLoad(object sender, RoutedEventArgs e) {
            // The routing control is built on Loaded, once the window's visual tree exists.
            DanteRoutingUnit ru = new DanteRoutingUnit(_r);
            danteRouter.Children.Add(ru);

        }

        private void factory_program(object sender, RoutedEventArgs e) { FactoryProgram(); }

        /// <summary>
        /// Erases the unit's STM32 and writes the bootloader, then the application, one run after the other
        /// </summary>
        public static void FactoryProgram() {
            IntPtr st = IntPtr.Zero;
            // Opens device index 0 through the CP210x wrapper, which writes the handle into st.
            CP210x.CP210x.Open(0, ref st);

            Console.WriteLine("got here so...");
            // Each WaitForExit blocks until its step ends, so erase, bootloader and application
            // run strictly in that order. Called from the button, this holds the UI thread for all
            // three steps.
            Process.Start(@"cmd.exe", "/C \"\"C:\\Program Files\\STMicroelectronics\\STM32Cube\\STM32CubeProgrammer\\bin\\STM32_Programmer_CLI.exe\" /b --connect port=SWD -e all\"").WaitForExit();
            Process.Start(@"cmd.exe", "/C \"\"C:\\Program Files\\STMicroelectronics\\STM32Cube\\STM32CubeProgrammer\\bin\\STM32_Programmer_CLI.exe\" /b --connect port=SWD -w \"G:\\_private\\Code\\stm32\\F401RE-Bootloader\\Debug\\Bootloader.hex\"\"").WaitForExit();
            Process.Start(@"cmd.exe", "/C \"\"C:\\Program Files\\STMicroelectronics\\STM32Cube\\STM32CubeProgrammer\\bin\\STM32_Programmer_CLI.exe\" /b --connect port=SWD -w \"C:\\Users\\devuser\\STM32CubeIDE\\workspace_1.9.0\\Application\\Debug\\Application.hex\"\"").WaitForExit();

            Console.WriteLine("there...");
        }
    }
}
