/*
 * A WPF panel that shows and edits four mixer presets on a remote unit, each with six rows of gain
 * drop-downs and six enable switches. Every change made here becomes a text command handed to the
 * main window's command queue. Replies arrive through the unit's msgReceived event and are parsed
 * back into the same controls. The fireevent flag mutes the drop-down handlers while replies are
 * applied, so they are not echoed back as new commands. presetUpdated keeps the four active-preset
 * switches in step with the unit's _preset_active value.
 */
using GarroTro;
using GalnoTor;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace WpfApp3
{
    public partial class ncx4Presets : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// Row panels indexed as [preset - 1][row], four presets of six rows each, filled once by
        /// init_preset_values; replies use the same indexing.
        /// </summary>
        List<List<StackPanel>> pmixers = new List<List<StackPanel>>();
        /// <summary>
        /// Enable switches with the same [preset - 1][row] layout as pmixers.
        /// </summary>
        List<List<ToggleSwitch>> tswitch = new List<List<ToggleSwitch>>();

        MainWindow _m;
        RemoteUnit _p;
        /// <summary>
        /// When false, drop-down SelectionChanged handlers send nothing; msgReceived clears it
        /// around each SelectedIndex it sets from a reply.
        /// </summary>
        bool fireevent = true;


        /// <summary>
        /// init_preset_values must follow InitializeComponent because it reads the named controls.
        /// The final presetUpdated call syncs the switches once at start-up.
        /// </summary>
        public ncx4Presets(RemoteUnit p)
        {
            _p = p;
            InitializeComponent();
            // FirstOrDefault gives null when no MainWindow is open, and every later queue call
            // goes through _m.
            _m = Application.Current.Windows.OfType<MainWindow>().FirstOrDefault();

            init_preset_values();

            _p.msgReceived += new EventHandler(msgReceived);
            _p.presetUpdated += new EventHandler(presetUpdated);
            presetUpdated(null, null);

        }

        /// <summary>
        /// Queues a full read-back when the panel loads: the default preset, then, for presets 1 to
        /// 4, six mixer rows (0 to 5), the level line and the enable line.
        /// </summary>
        private void preLoaded(object sender, RoutedEventArgs e)
        {
            int i, j;
            _m.cmdQ.add2Q(_p, "QMD" + "0", 8, 70, null);
            for (j = 1; j < 5; j++)
            {
                for (i = 1; i <= 6; i++)
                    _m.cmdQ.add2Q(_p, "QPMX" + j.ToString() + (i - 1).ToString(), 8, 70, null);
                _m.cmdQ.add2Q(_p, "QPLV" + j.ToString(), 8, 70, null);
                _m.cmdQ.add2Q(_p, "QPME" + j.ToString(), 8, 70, null);
            }
        }
        /// <summary>
        /// Sends store commands for the preset whose Tag is chosen in mixerPresets. SelectedItem is
        /// cast directly, so a selection must exist.
        /// </summary>
        private void updatePresets(object sender, RoutedEventArgs e)
        {
            String pid = ((ComboBoxItem)mixerPresets.SelectedItem).Tag.ToString();



            _m.cmdQ.add2Q(_p, "SPMX" + pid, 8, 70, null);
            _m.cmdQ.add2Q(_p, "SPLV" + pid, 8, 70, null);
            _m.cmdQ.add2Q(_p, "SPIF" + pid, 8, 70, null);
            _m.cmdQ.add2Q(_p, "SPMX" + pid, 8, 70, null);
        }

        /// <summary>
        /// Queues the default-preset command from the Tag of the selected DefaultPreset item.
        /// </summary>
        private void updateDefault(object sender, RoutedEventArgs e)
        {
            String pid = ((ComboBoxItem)DefaultPreset.SelectedItem).Tag.ToString();


            _m.cmdQ.add2Q(_p, "SMD0x" + pid, 8, 70, null);
        }


        /// <summary>
        /// Loads the preset named by the button's Tag, so Tag "3" sends "MP0x3".
        /// </summary>
        private void LoadPreset(object sender, RoutedEventArgs e)
        {
            String cid = ((Button)sender).Tag.ToString();
            _m.cmdQ.add2Q(_p, "MP0x" + cid, 8, 70, null);
        }

        /// <summary>
        /// Collects the named switches and row panels into tswitch and pmixers. It then fills and
        /// tags every drop-down, so the order of the Add calls sets which row each index means.
        /// </summary>
        private void init_preset_values()
        {
            List<ToggleSwitch> toggles = new List<ToggleSwitch>();
            toggles.Add(P1_EN0); toggles.Add(P1_EN1); toggles.Add(P1_EN2); toggles.Add(P1_EN3); toggles.Add(P1_EN4); toggles.Add(P1_EN5); tswitch.Add(toggles);
            toggles = new List<ToggleSwitch>();
            toggles.Add(P2_EN0); toggles.Add(P2_EN1); toggles.Add(P2_EN2); toggles.Add(P2_EN3); toggles.Add(P2_EN4); toggles.Add(P2_EN5); tswitch.Add(toggles);
            toggles = new List<ToggleSwitch>();
            toggles.Add(P3_EN0); toggles.Add(P3_EN1); toggles.Add(P3_EN2); toggles.Add(P3_EN3); toggles.Add(P3_EN4); toggles.Add(P3_EN5); tswitch.Add(toggles);
            toggles = new List<ToggleSwitch>();
            toggles.Add(P4_EN0); toggles.Add(P4_EN1); toggles.Add(P4_EN2); toggles.Add(P4_EN3); toggles.Add(P4_EN4); toggles.Add(P4_EN5); tswitch.Add(toggles);

            List<StackPanel> mixer = new List<StackPanel>();
            mixer.Add(P1_MX0); mixer.Add(P1_MX1); mixer.Add(P1_MX2); mixer.Add(P1_MX3); mixer.Add(P1_MX4); mixer.Add(P1_MX5); pmixers.Add(mixer);

            mixer = new List<StackPanel>();
            mixer.Add(P2_MX0); mixer.Add(P2_MX1); mixer.Add(P2_MX2); mixer.Add(P2_MX3); mixer.Add(P2_MX4); mixer.Add(P2_MX5); pmixers.Add(mixer);

            mixer = new List<StackPanel>();
            mixer.Add(P3_MX0); mixer.Add(P3_MX1); mixer.Add(P3_MX2); mixer.Add(P3_MX3); mixer.Add(P3_MX4); mixer.Add(P3_MX5); pmixers.Add(mixer);

            mixer = new List<StackPanel>();
            mixer.Add(P4_MX0); mixer.Add(P4_MX1); mixer.Add(P4_MX2); mixer.Add(P4_MX3); mixer.Add(P4_MX4); mixer.Add(P4_MX5); pmixers.Add(mixer);



            int page = 1; int row = 0; int col = 0;
            foreach (List<StackPanel> pm in pmixers)
            {
                row = 0;
                foreach (StackPanel sp in pm)
                {
                    col = 0;
                    foreach (ComboBox c in sp.Children.OfType<ComboBox>())
                    {
                        // The first four drop-downs in a row set mixer gains. Any later one sets
                        // the row level. For preset 2, row 3, column 1 the tag is "SPMX231".
                        if (col < 4)
                            c.Tag = "SPMX" + page.ToString() + row.ToString() + col.ToString();
                        else
                            c.Tag = "SPLV" + page.ToString() + row.ToString();
                        // Sends tag plus the selected index as two digits. Choosing item 12 on
                        // "SPMX231" sends "SPMX23112", and on a level tag "SPLV23" sends
                        // "SPLV2312".
                        c.SelectionChanged += (se, e) =>
                        {
                            if (fireevent)
                                _m.cmdQ.add2Q(_p, ((ComboBox)se).Tag.ToString() + ((ComboBox)se).SelectedIndex.ToString("D2"), 8, 70, null);
                        };
                        col++;
                        // Item i reads "-i dB", so a drop-down's index equals its attenuation from
                        // 0 to 64.
                        for (int i = 0; i < 65; i++)
                        {
                            ComboBoxItem it = new ComboBoxItem();
                            it.Content = "-" + i + " dB";
                            c.Items.Add(it);
                        }
                    }
                    row++;
                }
                page++;
            }

        }

        /// <summary>
        /// Lights the switch for the active preset and clears the others. The constructor calls it
        /// with nulls for the first sync.
        /// </summary>
        private void presetUpdated(object s, EventArgs e)
        {
            List<ToggleSwitch> p_state = new List<ToggleSwitch>();

            p_state.Add(P1_Toggle); p_state.Add(P2_Toggle); p_state.Add(P3_Toggle); p_state.Add(P4_Toggle);

            // The event may come from a non-UI thread, so control changes are marshalled through
            // the Dispatcher.
            Dispatcher.BeginInvoke(new Action(() =>
            {
                for (int i = 0; i < p_state.Count; i++)
                    p_state[i].state = false;

                // Only values 1 to 4 light a switch. Zero or anything else leaves all four off.
                if (_p._preset_active > 0 && _p._preset_active < 5)
                    p_state[_p._preset_active - 1].state = true;
            }));
        }

        /// <summary>
        /// Shows one preset's panel and requests fresh values for it. All four panels are collapsed
        /// first, so a Tag outside "1" to "4" leaves none visible.
        /// </summary>
        private void OpenPreset(object sender, RoutedEventArgs e)
        {
            presetdata1.Visibility = Visibility.Collapsed;
            presetdata2.Visibility = Visibility.Collapsed;
            presetdata3.Visibility = Visibility.Collapsed;
            presetdata4.Visibility = Visibility.Collapsed;

            _m.cmdQ.add2Q(_p, "QPME" + ((Button)sender).Tag.ToString(), 8, 70, null);
            _m.cmdQ.add2Q(_p, "QPLV" + ((Button)sender).Tag.ToString(), 8, 70, null);
            // Mixer row queries are numbered 0 to 5, matching the row digit of the tags.
            for (int i = 0; i < 6; i++)
                _m.cmdQ.add2Q(_p, "QPMX" + ((Button)sender).Tag.ToString() + i.ToString(), 8, 170, null);

            switch (((Button)sender).Tag.ToString())
            {
                case "1":
                    presetdata1.Visibility = Visibility.Visible;
                    break;
                case "2":
                    presetdata2.Visibility = Visibility.Visible;
                    break;
                case "3":
                    presetdata3.Visibility = Visibility.Visible;
                    break;
                case "4":
                    presetdata4.Visibility = Visibility.Visible;
                    break;
            }
        }

        /// <summary>
        /// Relies on switch names shaped like "P2_EN4": the second character is the preset and the
        /// last is the row. That name sends "SPME241" or "SPME240".
        /// </summary>
        private void PMX_EN(object sender, RoutedEventArgs e)
        {
            string text = ((ToggleSwitch)sender).Name;
            string page = text.Substring(1, 1);
            string num = text.Substring(text.Length - 1, 1);

            ((ToggleSwitch)sender).state = !((ToggleSwitch)sender).state;

            string cmd;
            if (((ToggleSwitch)sender).state)
                cmd = "SPME" + page + num + "1";
            else
                cmd = "SPME" + page + num + "0";

            _m.cmdQ.add2Q(_p, cmd, 8, 70, null);
        }


        /// <summary>
        /// Decodes a reply as UTF-8 and, on the UI thread, checks it for each known prefix. Fields
        /// are read at fixed character positions.
        /// </summary>
        private void msgReceived(object s, EventArgs e)
        {
            String msg = System.Text.Encoding.UTF8.GetString(((MessageEventArgs)e).Message);
            Dispatcher.BeginInvoke(new Action(() =>
            {
                // Character 6 is the preset (1-based) and character 7 the row. Three-digit gains
                // start at 11, 17, 23 and 29. "ACKPMX23..." fills pmixers[1][3].
                if (msg.Contains("ACKPMX"))
                {
                    int pg = int.Parse(msg.Substring(6, 1));
                    if (pg > 0) pg--;
                    int pmxrow = int.Parse(msg.Substring(7, 1));
                    int col = 0;
                    int pmxpage = int.Parse(msg.Substring(6, 1));
                    int[] GainArray = new int[4];
                    GainArray[0] = int.Parse(msg.Substring(11, 3)); GainArray[1] = int.Parse(msg.Substring(17, 3)); GainArray[2] = int.Parse(msg.Substring(23, 3)); GainArray[3] = int.Parse(msg.Substring(29, 3));
                    // Sets only the first four drop-downs, the gain columns, and leaves the level
                    // drop-down alone.
                    foreach (ComboBox c in pmixers[pg][pmxrow].Children.OfType<ComboBox>())
                    {
                        fireevent = false;
                        c.SelectedIndex = GainArray[col];
                        fireevent = true;
                        col++;
                        if (col > 3)
                            break;
                    }
                }
                // Six three-digit levels start at 10 and step by 6, one for each row of the
                // preset.
                if (msg.Contains("ACKPLV"))
                {
                    int pg = int.Parse(msg.Substring(6, 1));
                    if (pg > 0) pg--;
                    int outindex = 0;
                    int pmxpage = int.Parse(msg.Substring(6, 1));
                    int[] GainArray = new int[6];
                    GainArray[0] = int.Parse(msg.Substring(10, 3)); GainArray[1] = int.Parse(msg.Substring(16, 3)); GainArray[2] = int.Parse(msg.Substring(22, 3)); GainArray[3] = int.Parse(msg.Substring(28, 3)); GainArray[4] = int.Parse(msg.Substring(34, 3)); GainArray[5] = int.Parse(msg.Substring(40, 3));
                    foreach (StackPanel p in pmixers[pg])
                    {
                        // The last drop-down in a row is the one tagged with the level command.
                        ComboBox c = p.Children.OfType<ComboBox>().Last();
                        fireevent = false;
                        c.SelectedIndex = GainArray[outindex];
                        fireevent = true;
                        outindex++;
                        if (outindex > 5)
                            break;
                    }
                }
                // Same layout as the level reply, but the values are enables. Any value above zero
                // turns the row on.
                if (msg.Contains("ACKPME"))
                {
                    int pg = int.Parse(msg.Substring(6, 1));
                    pg--;
                    int outindex = 0;
                    int pmxpage = int.Parse(msg.Substring(6, 1));
                    int[] EnableArray = new int[6];
                    EnableArray[0] = int.Parse(msg.Substring(10, 3)); EnableArray[1] = int.Parse(msg.Substring(16, 3)); EnableArray[2] = int.Parse(msg.Substring(22, 3)); EnableArray[3] = int.Parse(msg.Substring(28, 3)); EnableArray[4] = int.Parse(msg.Substring(34, 3)); EnableArray[5] = int.Parse(msg.Substring(40, 3));
                    foreach (ToggleSwitch p in tswitch[pg])
                    {
                        // Sets the switch state and, in the same step, shows or collapses the
                        // matching row panel.
                        p.state = EnableArray[outindex] > 0 ? true : false;
                        if (p.state)
                            pmixers[pg].ElementAt(outindex).Visibility = Visibility.Visible;
                        else
                            pmixers[pg].ElementAt(outindex).Visibility = Visibility.Collapsed;
                        outindex++;
                        if (outindex > 5)
                            break;
                    }
                }
                // Character 5 is the default preset, used directly as the DefaultPreset index when
                // it is 0 to 4.
                if (msg.Contains("ACKMD"))
                {
                    int i = int.Parse(msg.Substring(5, 1));
                    if (i >= 0 && i <= 4)
                        DefaultPreset.SelectedIndex = i;
                }
            }));
        }

        /// <summary>
        /// Removal works with a new delegate because delegates compare equal by target and method.
        /// </summary>
        private void doUnload(object sender, RoutedEventArgs e)
        {
            _p.msgReceived -= new EventHandler(msgReceived);
        }

        /// <summary>
        /// Sends "MP" plus the Tag only when the clicked switch is currently off.
        /// </summary>
        private void doPreset(object sender, RoutedEventArgs e)
        {
            ToggleSwitch ts = (ToggleSwitch)sender;
            if (!ts.state)
                _m.cmdQ.add2Q(_p, "MP" + ts.Tag.ToString(), 8, 40, null);
        }

        /// <summary>
        /// Reuses an open help window named "HelpMe" if there is one, otherwise opens a new one on
        /// the presets topic.
        /// </summary>
        private void HelpMe(object sender, RoutedEventArgs e)
        {
            HelpForm hf =
                Application.Current.Windows.OfType<HelpForm>().Where(w => w.Name.Equals("HelpMe")).FirstOrDefault();

            if (hf == null)
            {
                Console.WriteLine("openning help");
                HelpForm h = new HelpForm(_m, "nmp44-presets");
                Console.WriteLine(" back from help");
                h.Show();
                Console.WriteLine(" should be open");
            }
            else
            {
                // Brings the existing window forward, moves it to the topic and restores it if
                // minimised.
                hf.Activate();
                hf.ProcessHelpMenu("nmp44-presets");
                hf.HelpTopic("nmp44-presets");
                hf.WindowState = System.Windows.WindowState.Normal;
            }
        }
    }
}
