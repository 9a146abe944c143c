/*
 * Builds the per-device properties view: it picks the menu buttons and property widgets for the
 * unit's model, shows the values it already knows, and then keeps the widgets in step with the
 * device. Each widget is built from a tilde-separated record in objectTable and queues a GetVar
 * for its variable. User edits go back to the device as SetVar commands through the main window's
 * command queue. Device events are sent to the UI thread, where ctlSetvalue finds the matching
 * widget by its Tag and writes the new value into it. Clicks on the menu buttons switch between
 * DockPanels whose Name matches the button Tag.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;


namespace WpfApp3
{

    public partial class ControlProperties
    {

        private RemoteUnit _r;
        private MainWindow _m;
        /// <summary>
        /// Every widget built by createControl, in build order. ctlSetvalue scans this list to
        /// route an incoming variable to its widget, so a widget left out of it never shows device
        /// values.
        /// </summary>
        private List<infoLabel> my_controls = new List<infoLabel>();
        public string strFileName;
        /// <summary>
        /// Cleared while ctlSetvalue sets a combo's SelectedIndex, so that the SelectionChanged
        /// handler does not send the value it just received back to the device as a SetVar.
        /// </summary>
        bool fireevent = true;

        public const uint BOOT_SECTOR_BEGIN = 0x9FC00000;
        public const uint APPLICATION_START = 0x9D000000;

        /// <summary>
        /// Maps a model name to the Tags of the PropertyMenu buttons that initMenu makes visible. A
        /// model not listed here shows no model-specific menu buttons.
        /// </summary>
        public string[][] csettings = { new[] { "D-NMC1", "status~fwupdate_pic" },
                                       new[] { "D-NLC1", "status~fwupdate_pic" },
                                       new[] { "D-NMC1R", "status~config~presets~settings~fwupdate" },
                                       new[] { "D-NLC1R", "status~config~settings~fwupdate" }
                                      };

        /// <summary>
        /// Maps a model name to the objectTable keys of the widgets that loadControls builds, in
        /// the order they are added to their panels. Each key has to match an objectTable entry
        /// exactly, or it is skipped.
        /// </summary>
        public string[][] properties = { new[] { "D-NMC1", "ctlRNDanteName1~ctlDevModel1~ctlRNFirmware1~ctlDevIpAddr1~ctlDevMac1" },
                                        new[] { "D-NLC1", "ctlRNDanteName1~ctlDevModel1~ctlRNFirmware1~ctlDevIpAddr1~ctlDevMac1" },
                                        new[] { "D-NMC1R", "ctlRNDanteName1~ctlDevModel1~ctlRNFirmware1~ctlDevIpAddr1~ctlDevMac1~" +
                                                            "ctlnxcDispTO1~ctlnxcMenuTO1~ctlnxcLockModeVol1~ctlnxcLockModeBT1~ctlnxcLockModePre1~" +
                                                            "ctlNxC1RPin1~ctlnxcLCDMode1~ctlnxcColorTheme1" },
                                        new[] { "D-NLC1R", "ctlRNDanteName1~ctlDevModel1~ctlRNFirmware1~ctlDevIpAddr1~ctlDevMac1~" +
                                                            "ctlnxcDispTO1" }
                                      };

        /// <summary>
        /// Widget records keyed by control name. The record splits on '~' into a tab panel name,
        /// the device variable name, the widget kind, the caption and an optional fifth field. For
        /// example, "settings~dispTheme~infoLabelCombo~LCD Color Theme~[Green+0]/..." puts a combo
        /// captioned "LCD Color Theme" for variable dispTheme on the "settings" panel. For a combo,
        /// the fifth field lists its options. For a txtSaveWidget, it is the display format.
        /// </summary>
        public string[][] objectTable = { new string[]{ "ctlLinkback1", "bluetoothSettings~linkback~infoLabelToggle~Link Back"},
                                          new string[]{ "ctlLedDimLevel1", "bluetoothSettings~ledDIM~txtSaveWidget~LED Dim Level~U8"},
                                          new string[]{ "ctlLedDimTimeout1", "bluetoothSettings~ledTO~txtSaveWidget~LED Dim Timeout~U8"},
                                          new string[]{ "ctlBTPairTimeout1", "bluetoothSettings~pairTO~txtSaveWidget~BT Pair Timeout"},
                                          new string[]{ "ctlBTCustomName1", "bluetoothSettings~btName~txtSaveWidget~BT Custom Name"},
                                          new string[]{ "ctlBTN21ChannelSum1", "bluetoothSettings~btSum~infoLabelToggle~Channel Summing"},
                                          new string[]{ "ctlBTN21BtnDisable1", "bluetoothSettings~btPairDisable~infoLabelToggle~Disable Button"},
                                          new string[]{ "ctlNxC1RPin1", "settings~lockCode~txtSaveWidget~Lock Code"},
                                          new string[]{ "ctlnxcColorTheme1", "settings~dispTheme~infoLabelCombo~LCD Color Theme~[Green+0]/[Grey+1]/[Yellow+2]/[Red+3]/[Blue+4]"},
                                          new string[]{ "ctlncxName1", "settings~ncxName~txtSaveWidget~Name"},
                                          new string[]{ "ctlnxcDispTO1", "settings~dispTO~txtSaveWidget~Display Timeout~U8"},
                                          new string[]{ "ctlnxcMenuTO1", "settings~menuTO~txtSaveWidget~Menu Timeout~U8"},
                                          new string[]{ "ctlnxcLCDMode1", "settings~dispModeDflt~infoLabelCombo~LCD Mode Default~[Menu+0]/[Volume+1]/[BlueTooth+2]/[Presets+3]"},
                                          new string[]{ "ctlnxcLockModeVol1", "settings~btVolLockEn~infoLabelToggle~Volume Lock Mode Enable"},
                                          new string[]{ "ctlnxcLockModeBT1", "settings~btBTLockEn~infoLabelToggle~BT Lock Mode Enable"},
                                          new string[]{ "ctlnxcLockModePre1", "settings~btPreLockEn~infoLabelToggle~Preset Lock Mode Enable"},
                                          new string[]{ "ctlRNDanteName1", "status~dante_custom_name~infoLabel~Name"},
                                          new string[]{ "ctlDevModel1", "status~dev_model_name~infoLabel~Model"},
                                          new string[]{ "ctlRNFirmware1", "status~rn_fw_ver~infoLabel~ELRIVEL FW ver"},
                                          new string[]{ "ctlDevIpAddr1", "status~dev_ip_addr~infoLabel~IP Address"},
                                          new string[]{ "ctlDanteModel1", "status~dante_model~infoLabel~Dante Model"},
                                          new string[]{ "ctlDanteFW1", "status~dante_fw~infoLabel~Dante FW Ver"},
                                          new string[]{ "ctlDanteHW1", "status~dante_hw~infoLabel~Dante HW Ver"},
                                          new string[]{ "ctlDanteBoot1", "status~dante_boot~infoLabel~Dante Boot Ver"},
                                          new string[]{ "ctlDevMac1", "status~dev_mac~infoLabel~MAC Addr"}
        };
        public DanteUtilities.danteUtils DU = new DanteUtilities.danteUtils();
        private byte[] VirtualFlash = new byte[5242880];
        
        public ControlProperties(RemoteUnit r)
        {
            // The widgets and menu have to be built before the ctlSetvalue calls below. Those
            // calls only search my_controls, so a value set before its widget exists is lost.
            InitializeComponent();

            _r = r;
            _m = Application.Current.Windows.OfType<MainWindow>().FirstOrDefault();

            // Static field, so every ControlUpdater user shares the unit set by the most recently
            // constructed properties view.
            ControlUpdater._r = _r;

            initMenu();
            loadControls();

            // Fills the widgets from values the RemoteUnit already holds, so the view shows data
            // before any GetVar reply arrives. A variable with no widget for this model is
            // ignored.
            ctlSetvalue("dante_custom_name", _r.userSuppliedName);
            ctlSetvalue("dev_model_name", _r.model);
            ctlSetvalue("rn_fw_ver", _r.version);
            ctlSetvalue("dev_ip_addr", _r.ip);
            ctlSetvalue("dante_model", _r.dantemodel);
            ctlSetvalue("dev_mac", _r.mac);

            //if this is a factory mode main window, show factory menu options
            if (_m.factoryMode)
            {
                // A model name containing "FACTORY" keeps the print-label option hidden even in
                // factory mode. setModel applies the same rule when the model changes later.
                if (!_r.model.Contains("FACTORY")) factory_printLabel.Visibility = Visibility.Visible;
                factory_testmode.Visibility      = Visibility.Visible;
            }

            // RemoteUnit events may be raised off the UI thread. Each handler therefore posts its
            // work through Dispatcher.BeginInvoke before touching any controls.
            _r.varUpdated += (s, ex) =>
            {
                Dispatcher.BeginInvoke(new Action(() => ctlSetvalue(((rn_v1_var_EventArgs)ex).Var_Name, ((rn_v1_var_EventArgs)ex).Var_Val)));
            };

            _r.msgReceived += (s, ex) =>
            {
                Dispatcher.BeginInvoke(new Action(() => setModel()));
            };

            _r.modelUpdated += (s, ex) =>
            {
                Dispatcher.BeginInvoke(new Action(() => setModel()));
            };

            _r.versionUpdated += (s, ex) =>
            {
                Dispatcher.BeginInvoke(new Action(() => setVer()));
            };

            BTN44Updater b = new BTN44Updater(_r);
            fwupdate.Children.Add(b);

            
            //create configuration menu
            if (_r.model == "D-NMC1" || _r.model == "D-NLC1")
            {
                // Only the plain D-NMC1 and D-NLC1 models get the nxc1config section. The exact
                // equality test leaves out the R variants.
                nxc1config.Visibility    = Visibility.Visible;  // show NCX1 configuration
                
            }
            // Contains rather than equality, so any model name that includes "D-NLC1R" loses the
            // preset menu.
            if (_r.model.Contains("D-NLC1R"))
            {
                nxc1rpreset.Visibility = Visibility.Collapsed;  // hide preset menu
                
            }
            
            ControlSettings cs = new ControlSettings(_r);
            config.Children.Add(cs);

            ControlActions ca = new ControlActions(_r);
            actions.Children.Add(ca);

            nmc1rPresets p = new nmc1rPresets(_r);
            presets.Children.Add(p);

            // Subscribes before queuing GetProps, so the handler is in place when the reply
            // arrives.
            _r.propsUpdated += updateProps;
            _m.cmdQ.add2Q(_r, "GetProps()", 8, 80, null);
            
        }

        private void updateProps(object sender, EventArgs e)
        {
            Dispatcher.BeginInvoke(new Action(() =>
            {
            }));
        }

        /// <summary>
        /// Looks up the widget list for the exact model name. With no match, the empty string
        /// yields one empty key, which createControl drops, so no widgets are built.
        /// </summary>
        private void loadControls()
        {
            string controls_string = "";
            for (int i = 0; i < properties.Length; i++)
            {
                if (properties[i][0] == _r.model)
                {
                    controls_string = properties[i][1];
                    break;
                }
            }
            createControls(controls_string);
        }

        private void createControls(string c)
        {
            foreach (string ctmpl in c.Split('~'))
            {
                createControl(ctmpl);
            }
        }

        /// <summary>
        /// Resolves a control name to its objectTable record, builds the widget matching the
        /// record's kind, and queues a GetVar for the record's variable. The reply comes back
        /// through varUpdated into ctlSetvalue. An unknown kind builds nothing but still queues the
        /// GetVar.
        /// </summary>
        private void createControl(string c)
        {
            string a = controlName2Record(c);
            string[] cfields = a.Split('~');
            if (!string.IsNullOrEmpty(a))
            {
                switch (cfields[2])
                {
                    case "infoLabelCombo":
                        createInfoLabelCombo(c, cfields);
                        break;
                    case "infoLabelToggle":
                        createInfoLabelToggle(c, cfields);
                        break;
                    case "txtSaveWidget":
                        createInfoLabelTxtsave(c, cfields);
                        break;
                    case "infoLabel":
                        createInfoLabel(c, cfields);
                        break;
                    default:
                        break;
                }
                _m.cmdQ.add2Q(_r, "GetVar(" + cfields[1] + ")", 8, 80, null);
            }
        }

        /// <summary>
        /// The combo carries the variable name in both Name and Tag. ctlSetvalue matches on the
        /// Tag.
        /// </summary>
        private void createInfoLabelCombo(string ctl_name, string[] c_dat)
        {
            System.Windows.Controls.ComboBox dr = new System.Windows.Controls.ComboBox();
            dr.Name = c_dat[1];
            dr.Tag = c_dat[1];
            // init options here

            string[] co = c_dat[4].Split('/');

            // Each option such as "[Grey+1]" loses its brackets and splits on '+' into Text "Grey"
            // and Value "1".
            for (int i=0;i<co.Length;i++)
            {
                co[i] = co[i].Replace("[","").Replace("]","");
                RuleEditor_2.r_ComboBoxItem rbx = new RuleEditor_2.r_ComboBoxItem();
                rbx.Text = co[i].Split('+')[0];
                rbx.Value = co[i].Split('+')[1];
                dr.Items.Add(rbx);
            }

            // Sends SelectedIndex, not the item's Value. The options therefore have to be listed
            // in the device's numeric order, as ctlSetvalue also sets SelectedIndex straight from
            // the device value.
            dr.SelectionChanged += (s, e) =>
            {
                if (fireevent)
                    _m.cmdQ.add2Q(_r, "SetVar(" + c_dat[1] + "=" + dr.SelectedIndex + ")", 8, 80, null);
            };

            infoLabel tmp = new infoLabel(ctl_name, c_dat[3], dr, "gg");
            tmp.dat = dr;
            // Places the widget in the first StackPanel inside the first StackPanel of the
            // DockPanel named by the record's first field. That DockPanel has to exist in the XAML
            // with this nesting.
            name2TabPanel(c_dat[0]).Children.OfType<StackPanel>().FirstOrDefault().Children.OfType<StackPanel>().FirstOrDefault().Children.Add(tmp);
            my_controls.Add(tmp);
        }
        private void createInfoLabelToggle(string ctl_name, string[] c_dat)
        {
            ToggleSwitch ts = new ToggleSwitch();
            ts.Name = c_dat[1];
            ts.Tag = c_dat[1];
            // Flips the local state first, then sends the new state as 1 or 0, so the switch shows
            // the change before the device confirms it.
            ts.Click += (s, e) =>
            {
                ts.state = !ts.state;
                if (ts.state)_m.cmdQ.add2Q(_r, "SetVar(" + c_dat[1] + "=1)", 8, 80, null);
                else         _m.cmdQ.add2Q(_r, "SetVar(" + c_dat[1] + "=0)", 8, 80, null);
            };

            infoLabel tmp = new infoLabel(ctl_name, c_dat[3], ts, "gg");
            tmp.dat = ts;
            name2TabPanel(c_dat[0]).Children.OfType<StackPanel>().FirstOrDefault().Children.OfType<StackPanel>().FirstOrDefault().Children.Add(tmp);
            my_controls.Add(tmp);
        }
        private void createInfoLabelTxtsave(string ctl_name, string[] c_dat)
        {
            txtSaveWidget tb = new txtSaveWidget(_r);
            tb.Name = c_dat[1];
            tb.txt.Tag = c_dat[1];
            // Sends the text box contents verbatim on Save. Any parsing or range limit is left to
            // the device.
            tb.saveMe.Click += (s, e) =>
            {
                _m.cmdQ.add2Q(_r, "SetVar(" + c_dat[1] + "=" + tb.txt.Text + ")", 8, 80, null);
            };
            infoLabel tmp = new infoLabel(ctl_name, c_dat[3], tb, "gg");
            tmp.dat = tb;
            // A fifth record field such as "U8" becomes dispFmt, which ctlSetvalue uses to convert
            // incoming hex values to decimal.
            if (c_dat.Length > 4) tmp.dispFmt = c_dat[4];
            name2TabPanel(c_dat[0]).Children.OfType<StackPanel>().FirstOrDefault().Children.OfType<StackPanel>().FirstOrDefault().Children.Add(tmp);
            my_controls.Add(tmp);
        }
        private void createInfoLabel(string ctl_name, string[] c_dat)
        {
            System.Windows.Controls.Label l = new Label();
            l.Name = c_dat[1];
            l.Tag = c_dat[1];

            infoLabel tmp = new infoLabel(ctl_name, c_dat[3], l, "gg");
            tmp.dat = l;
            name2TabPanel(c_dat[0]).Children.OfType<StackPanel>().FirstOrDefault().Children.OfType<StackPanel>().FirstOrDefault().Children.Add(tmp);
            my_controls.Add(tmp);
        }

        /// <summary>
        /// Returns the DockPanel in tabPanel whose Name equals the given text, or null if none
        /// matches. Callers index into the result without checking.
        /// </summary>
        private DockPanel name2TabPanel(string p)
        {
            foreach (DockPanel d in tabPanel.Children)
            {
                if (d.Name.ToString() == p)
                {
                    return d;
                }
            }
            return null;
        }

        /// <summary>
        /// Linear search of objectTable by control name. It returns the first matching record, or
        /// an empty string when the name is unknown.
        /// </summary>
        private string controlName2Record(string c_name)
        {
            for (int i = 0; i < objectTable.Length; i++)
            {
                if (objectTable[i][0] == c_name)
                {
                    return objectTable[i][1];
                }
            }
            return "";
        }
        /// <summary>
        /// Routes a device value to the first widget whose Tag equals var_name, converting it by
        /// widget kind, then stops. Values for variables without a widget are dropped silently.
        /// </summary>
        private void ctlSetvalue(string var_name, string var_val)
        {
            foreach (infoLabel l in my_controls)
            {
                Console.WriteLine(l);
                if (l.dat != null)
                {
                    // Widget kinds are told apart by their full runtime type name. A subclass of
                    // one of these types would match none of the branches.
                    if (l.dat.GetType().ToString() == "System.Windows.Controls.ComboBox" && (l.dat as System.Windows.Controls.ComboBox).Tag.ToString() == var_name)
                    {
                        fireevent = false;
                        (l.dat as System.Windows.Controls.ComboBox).SelectedIndex = Convert.ToInt32(var_val);
                        fireevent = true;
                        break;
                    }
                    if (l.dat.GetType().ToString() == "WpfApp3.ToggleSwitch" && (l.dat as ToggleSwitch).Tag.ToString() == var_name)
                    {
                        // Toggle values arrive as hex text: "0" turns the switch off, and any
                        // non-zero value such as "1" or "FF" turns it on.
                        if (Int32.Parse(var_val, System.Globalization.NumberStyles.HexNumber) == 0) (l.dat as ToggleSwitch).state = false;
                        else (l.dat as ToggleSwitch).state = true;
                        break;
                    }
                    if (l.dat.GetType().ToString() == "WpfApp3.txtSaveWidget" && (l.dat as txtSaveWidget).txt.Tag.ToString() == var_name)
                    {
                        // With the U8 format, a hex value like "1E" is shown as "30". Other text
                        // widgets show the raw string.
                        if (l.dispFmt == "U8") var_val = (Int32.Parse(var_val, System.Globalization.NumberStyles.HexNumber)).ToString();
                        (l.dat as txtSaveWidget).txt.Text = var_val;
                        break;
                    }
                    if (l.dat.GetType().ToString() == "System.Windows.Controls.Label" && (l.dat as System.Windows.Controls.Label).Tag.ToString() == var_name)
                    {
                        (l.dat as System.Windows.Controls.Label).Content = var_val;
                        break;
                    }
                    Console.WriteLine(l.dat.GetType().ToString());

                }
            }
        }

        /// <summary>
        /// Refreshes the model widget and the print-label button. A FACTORY model always hides the
        /// button, and otherwise it is shown only in factory mode.
        /// </summary>
        public void setModel()
        {
            ctlSetvalue("dev_model_name", _r.model);
            if (_r.model.Contains("FACTORY")) factory_printLabel.Visibility = Visibility.Collapsed;
            else if (_m.factoryMode) factory_printLabel.Visibility = Visibility.Visible;
        }
        public void setVer()
        {
            ctlSetvalue("rn_fw_ver", _r.version);
        }
        private void LaunchWeb(object sender, RoutedEventArgs e)
        {
            // Opens the device's web page by its multicast-DNS .local host name, so the PC has to
            // resolve .local names.
            Process.Start("http://" + _r.hostName + ".local");
        }

        /// <summary>
        /// Records this unit's MAC in the main window, so it knows which unit the flash upgrade is
        /// waiting for. It then shows the flash trace window, reusing an open one by Name, and
        /// sends the button's Tag as the unit command.
        /// </summary>
        private void updateUnit(object sender, RoutedEventArgs e)
        {
            bool wind_open = true;
            _m.wait4upgradeMAC = _r.mac;
            foreach (Window w in Application.Current.Windows)
            {
                if (w.Name == "WpfApp3.FlashTrace")
                {
                    wind_open = false;
                    w.Show();
                    w.Activate();
                    w.BringIntoView();
                }
            }
            if (wind_open)
            {
                FlashTrace flash_window = new FlashTrace();
                flash_window.Title = "Flash update " + _r.hostName;
                flash_window.Show();
            }

            _m.pic.appendFlashTrace("Waiting for Boot Loader...", true);
            sendRNCommand(sender, e);
        }

        private void sendRNCommand(object sender, RoutedEventArgs e)
        {
            // The clicked button's Tag holds the literal command text placed in the queue.
            string intCommand = (sender as Button).Tag.ToString();
            _m.cmdQ.add2Q(_r, intCommand, 1, 0, null);
        }

        /// <summary>
        /// Prints a label with a barcode of the MAC with its colons stripped, then the MAC as
        /// readable text and the model. Each command string is sent to the named printer as a
        /// separate write.
        /// </summary>
        private void printLabel(object sender, RoutedEventArgs e)
        {
            string printer = "ZDesigner";
            string[] zpl = { "^XA",
                             "^FO265,27",
                             "^BCN,65,N,N,N",
                             "^FD" + _r.mac.Replace(":", "") + "^FS",
                             "^AD,30,0",
                             "^FO250,95",
                             "^FD" + _r.mac + "^FS",
                             "^AD,30,0",
                             "^FO300,130",
                             "^FD" + _r.model + "^FS",
                             "^XZ" };

            foreach (string line in zpl)
            {
                RAWPOSPrinter.SendStringToPrinter(printer, line);
            }
        }

        private string openFile()
        {
            string strFileText = string.Empty, strFile = string.Empty;
            Microsoft.Win32.OpenFileDialog openFileDialog1 = new Microsoft.Win32.OpenFileDialog()
            {
                InitialDirectory = "c:\\",
                Filter = "txt files (*.txt)|*.txt|All files (*.*)|*.*",
                FilterIndex = 2,
                RestoreDirectory = true,
            };
            openFileDialog1.ShowDialog();
            return openFileDialog1.FileName;
        }

        /// <summary>
        /// Shows the menu buttons listed in csettings for this model, plus the factory options
        /// button in factory mode. The buttons are matched by their Tag. Buttons not listed keep
        /// the visibility they have in the XAML.
        /// </summary>
        private void initMenu()
        {
            string vis_controls = "";

            for (int i = 0; i < csettings.Length; i++)
            {
                if (csettings[i][0] == _r.model)
                {
                    vis_controls = csettings[i][1];
                    break;
                }
            }
            foreach (string c in vis_controls.Split('~'))
            {
                foreach (Button b in PropertyMenu.Children.OfType<Button>())
                {
                    if (b.Tag.ToString() == c) b.Visibility = Visibility.Visible;
                }
            }

            if (_m.factoryMode)
            {
                foreach (Button b in PropertyMenu.Children.OfType<Button>())
                {
                    if (b.Tag.ToString() == "rnfactopts") b.Visibility = Visibility.Visible;
                }
            }

            
        }

        /// <summary>
        /// Walks the visual tree depth-first, returning each node of type T before its own
        /// descendants. Results are produced lazily, so the tree is read as the caller enumerates.
        /// </summary>
        public static IEnumerable<T> FindVisualChildren<T>(DependencyObject depObj) where T : System.Windows.DependencyObject
        {
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(depObj); i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(depObj, i);
                if (child != null && child is T)
                {
                    yield return (T)child;
                }

                foreach (T childOfChild in FindVisualChildren<T>(child))
                {
                    yield return childOfChild;
                }
            }
        }

        /// <summary>
        /// Keeps one inspector per unit. The window Name is "INSP" plus the unit key with spaces
        /// replaced by underscores, because a WPF element Name cannot contain spaces. A key "Unit
        /// 1" gives "INSPUnit_1".
        /// </summary>
        private void openInspector(object sender, RoutedEventArgs e)
        {
            bool wind_open = true;
            foreach (Window w in Application.Current.Windows)
            {
                if (w.Name == "INSP" + _r.key.Replace(" ", "_"))
                {
                    wind_open = false;
                    w.Show();
                    w.Activate();
                    w.BringIntoView();
                }
            }
            if (wind_open) { 
                CommInspector Insp = new CommInspector(_r);
                Insp.Name = "INSP" + _r.key.Replace(" ", "_");
                Insp.Title = _r.userSuppliedName + " Inspector";
                Insp.Show();
            }
            
        }
        
        private void openTest(object sender, RoutedEventArgs e)
        {
            // The D-NMC1R and D-NLC1R only receive a DISP7 command, and no test window opens for
            // them.
            if (_r.model == "D-NMC1R" || _r.model == "D-NLC1R")
            {
                _m.cmdQ.add2Q(_r, "DISP7", 8, 0, null);
                return;
            }

            _m.cmdQ.add2Q(_r, "TEST", 8, 0, null);

            // Same one-window-per-unit pattern as openInspector, using a "TEST" prefix.
            bool wind_open = true;
            foreach (Window w in Application.Current.Windows)
            {
                if (w.Name == "TEST" + _r.key.Replace(" ", "_"))
                {
                    wind_open = false;
                    w.Show();
                    w.Activate();
                    w.BringIntoView();
                }
            }
            if (wind_open)
            {
                controlTest Test = new controlTest(_r);
                Test.Name = "TEST" + _r.key.Replace(" ", "_");
                Test.Title = _r.userSuppliedName + " Test";
                Test.Show();
            }

        }

        #region menu
        /// <summary>
        /// Restores the default style on every menu button, highlights the clicked one, then shows
        /// the panel whose Name equals the button Tag. Menu Tags and panel Names therefore have to
        /// match.
        /// </summary>
        private void menu(object sender, RoutedEventArgs e)
        {
            ResetDashboardButtons();
            Style s = this.FindResource("ButtonStyle3") as Style;
            (sender as Button).Style = s;
            setTabPanel((sender as Button).Tag.ToString());
        }

        /// <summary>
        /// Shows exactly the panel named by tag and collapses every other one. An unknown tag
        /// leaves all panels collapsed.
        /// </summary>
        private void setTabPanel(string tag)
        {
            foreach (DockPanel panel in tabPanel.Children)
            {
                if (panel.Name.ToString() == tag)
                {
                    panel.Visibility = Visibility.Visible;
                }
                else
                {
                    panel.Visibility = Visibility.Collapsed;
                }
            }
        }


        private void ResetDashboardButtons()
        {
            // Looks up the main window again, because ButtonStyle99 is found through its
            // resources.
            _m = Application.Current.Windows.OfType<MainWindow>().FirstOrDefault();
            Style s = _m.FindResource("ButtonStyle99") as Style;

            foreach (Button b in PropertyMenu.Children)
            {
                b.Style = s;

            }
        }

        #endregion

        #region Utilities

        private void HelpMe(object sender, RoutedEventArgs e)
        {
            string topic = "Controls";
            // Models with no case here fall back to the generic "Controls" help topic.
            switch (_r.model)
            {
                case "D-NMC1":
                    topic = "D-NMC1";
                    break;
                case "D-NLC1":
                    topic = "D-NLC1";
                    break;

            }



            // Reuses an open help window named "HelpMe" and moves it to the new topic. Only when
            // none is open does it create a new one.
            GarroTro.HelpForm w = Application.Current.Windows.OfType<GarroTro.HelpForm>().Where(
                h => h.Name.Equals("HelpMe")
            ).FirstOrDefault();
            if (w == null)
            {
                var help = new GarroTro.HelpForm(_m, topic);
                help.Show();
            }
            else
            {
                w.Activate();
                w.ProcessHelpMenu(topic);
                w.HelpTopic(topic);
                w.WindowState = WindowState.Normal;
            }
        }

        private void sendFactoryReset(object sender, RoutedEventArgs e)
        {

             // Nothing is queued unless the user answers Yes. The command text again comes from
             // the button's Tag.
             if (MessageBox.Show("This will reset the configuration to the factory defaults.  This operation cannot be undone.  Are you sure?", "Reset Confirmation", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
            {
                string intCommand = (sender as Button).Tag.ToString();
                _m.cmdQ.add2Q(_r, intCommand, 1, 7770, null);
            }
        }
        #endregion




    }
}
