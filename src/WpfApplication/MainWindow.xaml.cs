using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using DanteUtilities;
using GalnoTor;
using mdnsSocketServices;
using MessageEventArgs = GalnoTor.MessageEventArgs;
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

        /// <summary>
        /// Keyed by host name with '-' turned into '_'. For example, host unit-1 has key unit_1.
        /// The receive handlers add units here while checkUnits and the lookups enumerate it.
        /// </summary>
        public ConcurrentDictionary<string, RemoteUnit> units = new ConcurrentDictionary<string, RemoteUnit>();
        public danteUtils DU = new danteUtils();
        public PICUtils pic;
        public PacketBridge cmdQ;
        public mdnsListener rnl;
        public bool factoryMode;
        /// <summary>
        /// When set, a unit with this MAC that turns up at a new address has that address passed to
        /// pic.setBootIP.
        /// </summary>
        public string wait4upgradeMAC;

        private mdnsListener mdns;
        private mdnsListener danteStatus;
        private RNViewModel rnView;
        private DanteViewModel danteView;
        private RemoteViewModel remoteView;
        /// <summary>
        /// Milliseconds without contact before TIMEOUT1; twice this gives TIMEOUT2. This is also
        /// the timer interval.
        /// </summary>
        private int retryTimeout;
        /// <summary>
        /// Units whose model string matches one of these exactly get the control flag in
        /// updateDisplay.
        /// </summary>
        private static readonly string[] controlModels = { "D-NMC1", "D-NLC1", "D-NMC1-FACTORY", "D-NLC1-FACTORY", "D-NMC1R", "D-NLC1R" };

        public MainWindow()
        {
            LorlaRix.Datamanager.ConsoleInitialize();
            InitializeComponent();
            pic = new PICUtils();
            cmdQ = new PacketBridge();
            // Factory mode is on only when DebugMode is exactly "ON"; it shows the programming
            // button.
            factoryMode = LorlaRix.Datamanager.GetSystemSetting("DebugMode") == "ON";
            if (factoryMode) programmingButton.Visibility = Visibility.Visible;
            rnList.DataContext = rnView = new RNViewModel();
            danteList.DataContext = danteView = new DanteViewModel();
            remoteList.DataContext = remoteView = new RemoteViewModel();

            string nic = LorlaRix.Datamanager.GetSystemSetting("DefaultNic");
            // Bound to all interfaces on 18700 without multicast. Every unicast send below leaves
            // from port 18700, so units' replies come back to this listener.
            rnl = new mdnsListener("0.0.0.0", 18700, false, nic);
            rnl.msgReceived += rnReceived;
            rnl.startListen();
            mdns = new mdnsListener("224.0.0.251", 5353, true, nic);
            mdns.msgReceived += mdnsReceived;
            mdns.startListen();
            danteStatus = new mdnsListener("224.0.0.231", 8702, true, nic);
            danteStatus.msgReceived += danteStatusReceived;
            danteStatus.startListen();

            string t = LorlaRix.Datamanager.GetSystemSetting("Form1RetryTimeout");
            // An unsaved setting reads as "" and falls back to 2500 ms; a non-numeric value makes
            // Convert.ToInt32 throw. With "4000", the timer ticks every 4 s and TIMEOUT2 comes
            // after 8000 ms.
            retryTimeout = Convert.ToInt32(String.IsNullOrEmpty(t) ? "2500" : t);
            DispatcherTimer timer = new DispatcherTimer() { Interval = TimeSpan.FromMilliseconds(retryTimeout) };
            timer.Tick += checkUnits;
            timer.Start();
            // Queries once at startup instead of waiting for the first tick.
            sendDiscovery();

            string helpMode = LorlaRix.Datamanager.GetSystemSetting("HelpMode");
            // An empty value (never saved) counts as ON; BeginInvoke shows the splash after the
            // constructor has finished.
            if (helpMode == "" || helpMode == "ON")
                Dispatcher.BeginInvoke(new Action(() => new GarroTro.SplashScreen().Show()));
        }

        private void sendDiscovery()
        {
            mdns.sendBytes(new mdnsParser(null).buildQuery("_netaudio-arc._udp.local", (int)pTYPE.PTR), "224.0.0.251", 5353);
        }

        /// <summary>
        /// Each A answer of a packet that answers for the queried service names a host and its address: a new host becomes a unit and is asked who it is
        /// </summary>
        private void mdnsReceived(object s, MessageEventArgs e)
        {
            mdnsParser p = new mdnsParser(e.Message);
            // Packets that carry no PTR answer for the queried service are ignored whole, so other
            // mDNS traffic creates no units.
            if (!p.ans.Any(a => a.Type == (int)pTYPE.PTR && a.name == "_netaudio-arc._udp.local")) return;
            foreach (Answer a in p.ans)
            {
                if (a.Type != (int)pTYPE.A || !a.name.EndsWith(".local")) continue;
                // Cuts the six characters of ".local"; "unit-1.local" gives host unit-1.
                string host = a.name.Substring(0, a.name.Length - 6);
                string key = host.Replace('-', '_');
                RemoteUnit rn;
                // The opening requests go out only when the key is first seen. Later answers for
                // the same host only update its address and contact time.
                if (!units.TryGetValue(key, out rn))
                {
                    rn = new RemoteUnit() { hostName = host, key = key, ip = a.data, model = "", _m = this };
                    units[key] = rn;
                    sendBytes2Unit(rn.ip, 4440, danteMessages.CMD_REQUEST_NAMES);
                    sendBytes2Unit(rn.ip, 4440, danteMessages.CMD_REQUEST_TRANSMITTERS);
                    sendBytes2Unit(rn.ip, 4440, danteMessages.CMD_REQUEST_RECEIVERS);
                    sendBytes2Unit(rn.ip, 8700, danteMessages.CMD_REQUEST_MFR);
                    sendBytes2Unit(rn.ip, 8700, danteMessages.CMD_REQUEST_DANTE_VER);
                    cmdQ.add2Q(rn, "QC");
                }
                else if (rn.ip != a.data)
                {
                    // The address is replaced in place, so rnReceived and danteStatusReceived
                    // match the unit at its new address. mac is filled only by
                    // danteStatusReceived.
                    rn.ip = a.data;
                    if (!String.IsNullOrEmpty(wait4upgradeMAC) && rn.mac == wait4upgradeMAC) pic.setBootIP(rn.ip);
                }
                heard(rn);
            }
        }

        /// <summary>
        /// Every datagram to port 18700 (RN replies and the Dante replies from port 4440), matched to its unit by address
        /// </summary>
        private void rnReceived(object s, MessageEventArgs e)
        {
            string ip = e.RemoteEndPoint.Address.ToString();
            // The first unit with the sender's address is used; datagrams from unknown addresses
            // are dropped without counting as contact.
            RemoteUnit rn = units.Values.FirstOrDefault(u => u.ip == ip);
            if (rn == null) return;
            heard(rn);
            // Source ports 4440 and 8700 mark a Dante reply. Only 4440 replies are parsed; both
            // return before the command queue sees them.
            if (e.RemoteEndPoint.Port == 4440 || e.RemoteEndPoint.Port == 8700)
            {
                DU.setUnitFlag(rn, RNAudioProperties.UNITFLAG_IS_DANTE);
                if (e.RemoteEndPoint.Port == 4440) DU.danteProcessResponse(rn, e.Message);
                updateDisplay(rn);
                return;
            }
            // Any other source port is treated as the RN protocol: the unit is flagged, given the
            // message, and the packet goes to cmdQ.
            DU.setUnitFlag(rn, RNAudioProperties.UNITFLAG_IS_RN);
            rn.OnMessageReceived(e);
            cmdQ.processPacket(rn, e.Message);
        }

        /// <summary>
        /// The Dante status messages a unit publishes on 224.0.0.231:8702, matched to its unit by address:
        /// make/model (0x00C0) and Dante versions (0x0060), the answers to the port-8700 queries
        /// </summary>
        private void danteStatusReceived(object s, MessageEventArgs e)
        {
            string ip = e.RemoteEndPoint.Address.ToString();
            RemoteUnit rn = units.Values.FirstOrDefault(u => u.ip == ip);
            // The type field is read from bytes 26 and 27, so shorter messages are rejected before
            // reading.
            if (rn == null || e.Message.Length < 28) return;
            int type = DU.danteGet16bitInt(26, e.Message);
            if (type != 0x00c0 && type != 0x0060) return;
            heard(rn);
            DU.setUnitFlag(rn, RNAudioProperties.UNITFLAG_IS_DANTE);
            // Bytes 8 to 13 become the MAC; 0A 0B 0C 0D 0E 0F gives "0A:0B:0C:0D:0E:0F".
            rn.mac = BitConverter.ToString(e.Message, 8, 6).Replace('-', ':');
            if (type == 0x00c0) DU.getManufVersions(rn, e.Message);
            else DU.getDanteVersions(rn, e.Message);
            updateDisplay(rn);
        }

        /// <summary>
        /// The TIMEOUT2 state is read before both flags are cleared, so only a unit coming back
        /// from offline reloads its tile.
        /// </summary>
        private void heard(RemoteUnit rn)
        {
            rn.lastComm = DateTime.Now;
            bool offline = DU.checkUnitFlag(rn, RNAudioProperties.UNITFLAG_TIMEOUT2);
            DU.clearUnitFlag(rn, RNAudioProperties.UNITFLAG_TIMEOUT1 | RNAudioProperties.UNITFLAG_TIMEOUT2);
            if (offline) Dispatcher.BeginInvoke(new Action(() => tileOf(rn)?.OnLoad(null, null)));
        }

        /// <summary>
        /// Marks the units not heard from within the retry timeout (TIMEOUT1) or twice that (TIMEOUT2) and asks again
        /// </summary>
        private void checkUnits(object sender, EventArgs e)
        {
            foreach (RemoteUnit rn in units.Values)
            {
                double ms = (DateTime.Now - rn.lastComm).TotalMilliseconds;
                // Recording the earlier state makes the tile reload only once, on the tick where
                // TIMEOUT2 first appears. With 2500 ms, a unit silent for 3000 ms gets TIMEOUT1
                // and one silent for 5100 ms gets TIMEOUT2 and a reload; later ticks do not
                // reload.
                bool offline = DU.checkUnitFlag(rn, RNAudioProperties.UNITFLAG_TIMEOUT2);
                if (ms > retryTimeout) DU.setUnitFlag(rn, RNAudioProperties.UNITFLAG_TIMEOUT1);
                if (ms > 2 * retryTimeout) DU.setUnitFlag(rn, RNAudioProperties.UNITFLAG_TIMEOUT2);
                if (!offline && DU.checkUnitFlag(rn, RNAudioProperties.UNITFLAG_TIMEOUT2)) tileOf(rn)?.OnLoad(null, null);
            }
            // The repeated query draws new mDNS answers, which refresh lastComm for units still
            // present.
            sendDiscovery();
        }

        private UnitDisplayPanel tileOf(RemoteUnit rn)
        {
            // Returns null before a unit's first updateDisplay has made its tile; callers use ?.
            // for that case.
            return viewRNUnits.Children.OfType<UnitDisplayPanel>().FirstOrDefault(t => t._r == rn);
        }

        public void sendBytes2Remote(RemoteUnit r, byte[] data, int port)
        {
            // Locking the unit keeps its sends in order and spaced at least _sendDelay ms apart.
            // If _sendDelay is 50 and the last send was 20 ms ago, this sleeps 30 ms while holding
            // the lock.
            lock (r)
            {
                TimeSpan wait = r._lastSend.AddMilliseconds(r._sendDelay) - DateTime.Now;
                if (wait > TimeSpan.Zero) Thread.Sleep(wait);
                rnl.SendUnicast(data, r.ip, port, 18700);
                r._lastSend = DateTime.Now;
            }
        }

        public void sendBytes2Unit(string ip, int port, byte[] data)
        {
            // Sends at once, with no per-unit spacing or lock.
            rnl.SendUnicast(data, ip, port, 18700);
        }

        public void sendBytes2Unit(string ip, int port, string hex)
        {
            // Two hex characters per byte, so "0A1B" fills 2 bytes; an odd trailing character gets
            // no slot.
            byte[] data = new byte[hex.Length / 2];
            pic.ConvertAsciiToHex(hex, data);
            sendBytes2Unit(ip, port, data);
        }

        public RemoteUnit GetUnitByName(string hostName)
        {
            // Matches the host name as found in mDNS, with its '-' kept, and returns null when
            // none match.
            return units.Values.FirstOrDefault(u => u.hostName == hostName);
        }

        public RemoteUnit GetUnitByAssignedName(string name)
        {
            return units.Values.FirstOrDefault(u => u.userSuppliedName == name);
        }

        public void set_combo_box(ComboBox cb, string text)
        {
            // Matches text case-insensitively; when several items match, the last one stays
            // selected, and no match leaves the selection as it was. Every item must be an
            // r_ComboBoxItem, or the loop's cast throws.
            foreach (RuleEditor_2.r_ComboBoxItem t in cb.Items)
            {
                if (t.Text.ToString().ToLower() == text.ToLower())
                {
                    cb.SelectedItem = t;
                }
            }
        }

        public void set_combo_box_val(ComboBox cb, string val)
        {
            foreach (RuleEditor_2.r_ComboBoxItem t in cb.Items)
            {
                // Same as above, but the item's Value must match val exactly.
                if (t.Value.ToString() == val)
                {
                    cb.SelectedItem = t;
                }
            }
        }

        public bool byteCompare(byte[] a, byte[] b, int len) { return DU.byteCompare(a, b, len); }

        /// <summary>
        /// Shows the unit's tile (made with its first answer) with its name, address, model and maker, and refreshes the lists
        /// </summary>
        public void updateDisplay(RemoteUnit rn)
        {
            // The control flag is set here and never cleared by this class.
            if (controlModels.Contains(rn.model)) DU.setUnitFlag(rn, RNAudioProperties.UNITFLAG_IS_CONTROL);
            Dispatcher.BeginInvoke(new Action(() =>
            {
                UnitDisplayPanel t = tileOf(rn);
                bool isNew = t == null;
                // The first call for a unit builds and adds its tile; later calls update the same
                // tile and reload it.
                if (isNew) t = new UnitDisplayPanel(rn) { _r = rn };
                t.uName = rn.userSuppliedName;
                t.unitIP.Text = rn.ip;
                t.unitModel.Text = rn.model;
                t.unitMFR.Text = rn.mfr;
                if (isNew) viewRNUnits.Children.Add(t);
                else t.OnLoad(null, null);
                // All three lists are refreshed whatever kind the unit is; each refresh is queued
                // again and runs after this action.
                updateDisplay_Controls(rn);
                updateDisplay_Controllable(rn);
                updateDisplay_Dante(rn);
            }));
        }

        public void updateDisplay_Controls(RemoteUnit rn)
        {
            Dispatcher.BeginInvoke(new Action(() => remoteView.refresh()));
        }

        public void updateDisplay_Controllable(RemoteUnit rn)
        {
            Dispatcher.BeginInvoke(new Action(() => rnView.refresh()));
        }

        public void updateDisplay_Dante(RemoteUnit rn)
        {
            Dispatcher.BeginInvoke(new Action(() => danteView.refresh()));
        }

        private void OpenSettings(object sender, RoutedEventArgs e)
        {
            new Window() { Title = "Settings", Width = 800, Height = 600, Content = new GarroTro.SettingsForm(this) }.Show();
        }

        private void OpenHelp(object sender, RoutedEventArgs e)
        {
            // An open help window named HelpMe is brought forward and moved to the Dashboard
            // topic; otherwise, a new one is opened.
            GarroTro.HelpForm helpForm = Application.Current.Windows.OfType<GarroTro.HelpForm>().Where(w => w.Name.Equals("HelpMe")).FirstOrDefault();
            if (helpForm == null)
            {
                new GarroTro.HelpForm(this, "Dashboard").Show();
            }
            else
            {
                helpForm.Activate();
                helpForm.ProcessHelpMenu("Dashboard");
                helpForm.HelpTopic("Dashboard");
                helpForm.WindowState = WindowState.Normal;
            }
        }

        private void OpenRouting(object sender, RoutedEventArgs e)
        {
            new Window() { Title = "Dante Routing", Width = 1000, Height = 700, Content = new RN31Routing() }.Show();
        }

        private void OpenProgramming(object sender, RoutedEventArgs e)
        {
            new Window() { Title = "Programming", Width = 800, Height = 600, Content = new Programming() }.Show();
        }
    }
}
