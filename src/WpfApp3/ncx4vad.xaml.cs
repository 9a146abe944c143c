/*
 * Shows and edits a remote unit's voice-activated ducking settings: threshold, priority channel,
 * recovery delay and ramp, the input filter, six output levels and six mixers of four input levels
 * each. The constructor builds most of the combo boxes in code and wires each one so that a user
 * change queues a set command string (SVOL, SVM, SVTH, SVPC, SVRT, SVRR) on the main window's
 * cmdQ. Values coming back from the unit arrive through the presetUpdated, VADUpdated and
 * inputFiltersUpdated events. Their handlers write the values into the controls on the Dispatcher
 * with fireEvent or SVOLfireEvent cleared, so the write does not send the same values straight
 * back. vadLoaded queues the first queries, and doUnload removes the event handlers again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using GarroTro;


namespace WpfApp3
{
    public partial class ncx4vad : System.Windows.Controls.UserControl

    {
        public List<System.Windows.Controls.ComboBoxItem> dbList = new List<System.Windows.Controls.ComboBoxItem>();
        public List<System.Windows.Controls.ComboBox> mxList = new List<System.Windows.Controls.ComboBox>();
        /// <summary>
        /// The six mixer panels mix1data to mix6data, in order; position j is the mixer number used
        /// in Tags, commands and the second index of _r._pre_mx_level.
        /// </summary>
        public List<System.Windows.Controls.StackPanel> mixers = new List<System.Windows.Controls.StackPanel>();
        /// <summary>
        /// Mixer override check boxes M1En to M6En; updateVMXOverrides sets them by position from
        /// the characters of _r._pre_mx_en[5].
        /// </summary>
        public List<System.Windows.Controls.CheckBox> vmxoverrides = new List<CheckBox>();
        /// <summary>
        /// Per-mixer override panels that setMix shows and clearMix hides; its Count sets the loop
        /// length in updateVOutEnable, so it must stay as long as mxoutEn and outlevels.
        /// </summary>
        public List<System.Windows.Controls.StackPanel> mxoutovrride = new List<StackPanel>();
        public List<ToggleSwitch> mxoutEn = new List<ToggleSwitch>();
        /// <summary>
        /// Output level combos outset1 to outset6; each SelectedIndex is the attenuation in dB,
        /// from 0 to 64.
        /// </summary>
        public List<ComboBox> outlevels = new List<ComboBox>();
        /// <summary>
        /// Items run from -15 dB to -40 dB, so the device value is SelectedIndex + 15.
        /// </summary>
        public ComboBox threshold;
        public ComboBox priorityChan;
        public ComboBox ReleaseRamp = new ComboBox();
        public RemoteUnit _r;
        public MainWindow _m;
        public ncx4filterControl inputFilter;
        public infoLabel priorityChanLabel;
        private System.Windows.Controls.ComboBox releaseDelay = new System.Windows.Controls.ComboBox();

        /// <summary>
        /// While false, the set handlers and setMix, clearMix and setOutEn still change the display
        /// but queue no command; code that writes unit values into controls clears it first.
        /// </summary>
        public bool fireEvent = true;
        /// <summary>
        /// Separate guard for the output level combos only, cleared and restored by presetUpdated.
        /// </summary>
        public bool SVOLfireEvent = true;


       

        


        /// <summary>
        /// InitializeComponent must run before the lists are filled, because mix1data, M1En,
        /// outset1 and the other named elements exist only after it.
        /// </summary>
        public ncx4vad(RemoteUnit r)
        {
            _r = r;
            _r.rnCommandTimeout = 500;
            this.InitializeComponent();
            // The first open MainWindow, or null if none is open; every command in this control is
            // queued through its cmdQ.
            _m = Application.Current.Windows.OfType<MainWindow>().FirstOrDefault();
            // Makes XAML bindings on this control resolve against its own public members.
            this.DataContext = this;

            // List order matters: a Tag parsed to an index in setMix, clearMix and setOutEn picks
            // the element at that position in these lists.
            mixers.Add(mix1data);
            mixers.Add(mix2data);
            mixers.Add(mix3data);
            mixers.Add(mix4data);
            mixers.Add(mix5data);
            mixers.Add(mix6data);

            vmxoverrides.Add(M1En);
            vmxoverrides.Add(M2En);
            vmxoverrides.Add(M3En);
            vmxoverrides.Add(M4En);
            vmxoverrides.Add(M5En);
            vmxoverrides.Add(M6En);

            mxoutovrride.Add(mix1outovr);
            mxoutovrride.Add(mix2outovr);
            mxoutovrride.Add(mix3outovr);
            mxoutovrride.Add(mix4outovr);
            mxoutovrride.Add(mix5outovr);
            mxoutovrride.Add(mix6outovr);

            mxoutEn.Add(outEn1);
            mxoutEn.Add(outEn2);
            mxoutEn.Add(outEn3);
            mxoutEn.Add(outEn4);
            mxoutEn.Add(outEn5);
            mxoutEn.Add(outEn6);

            outlevels.Add(outset1);
            outlevels.Add(outset2);
            outlevels.Add(outset3);
            outlevels.Add(outset4);
            outlevels.Add(outset5);
            outlevels.Add(outset6);

            // Editor for input filter 0, seeded from _r._inFilters[0] and refreshed later by
            // updateFilters.
            inputFilter = new ncx4filterControl(_r, 0, true, _r._inFilters[0]);
            priorityChan = new System.Windows.Controls.ComboBox();
            priorityChan.Name = "svpc";
            // Item index equals the channel number sent by SVPC and read back from
            // vad_priority_chan: 0 is Disabled and 1 to 4 are outNames[0] to outNames[3].
            priorityChan.Items.Insert(0, "Disabled");
            priorityChan.Items.Insert(1, _r.outNames[0]);
            priorityChan.Items.Insert(2, _r.outNames[1]);
            priorityChan.Items.Insert(3, _r.outNames[2]);
            priorityChan.Items.Insert(4, _r.outNames[3]);
            // The four labels carry the same names so updateMixLabels can highlight the chosen
            // channel.
            PCLbl1.Content = _r.outNames[0];
            PCLbl2.Content = _r.outNames[1];
            PCLbl3.Content = _r.outNames[2];
            PCLbl4.Content = _r.outNames[3];
            // Selected before its SelectionChanged handler is attached further down, so this
            // queues no command.
            priorityChan.SelectedIndex = 0;
            // Fills releaseDelay and ReleaseRamp before they are placed in the infoLabel rows
            // below.
            buildReleaseDelay();

            threshold = new System.Windows.Controls.ComboBox();

           // populate all comboboxes
            for (int i = 0; i < 6; i++)
            {
                // Index d reads "-d dB", so the selected index is the attenuation itself.
                for (int d = 0; d < 65; d++)
                {
                    ComboBoxItem ad = new ComboBoxItem();
                    ad.Content = "-" + d.ToString() + " dB";
                    outlevels[i].Items.Add(ad);
                }
                int nw = i;
                outlevels[nw].SelectionChanged += (s, e) =>
                {
                    // The output number comes from the combo's Tag, and the index is padded to two
                    // digits: Tag "3" with index 7 gives "SVOL307".
                    int outNum = int.Parse((s as ComboBox).Tag.ToString());
                    string k = (s as ComboBox).SelectedIndex.ToString("D2");
                    // Guarded by SVOLfireEvent, not fireEvent, so presetUpdated can silence these
                    // combos alone.
                    if (SVOLfireEvent)
                    {
                        _m.cmdQ.add2Q(_r, "SVOL" + outNum + k, 0x08, 0);
                    }
                    
                };


            }
            // 26 items from -15 dB to -40 dB; index 0 is -15 dB.
            for (int i = 15; i < 41; i++)
            {
                ComboBoxItem d = new ComboBoxItem();
                d.Content = "-" + i.ToString() + " dB";
                threshold.Items.Add(d);
            }

            // These three subscriptions are removed again in doUnload.
            _r.presetUpdated += presetUpdated;
            _r.VADUpdated += vadUpdated;
            _r.inputFiltersUpdated += updateFilters;
            // Builds four combos for each of the six mixers, with outer index j the mixer and
            // inner index i the input.
            for (int j = 0; j <= 5; j++)
            {
                for (int i = 0; i < 4; i++)
                {
                    ComboBox cb = new ComboBox();
                    // Tag is "M" then mixer then input, for example "M23" for mixer 2, input 3;
                    // reconcileMixerCombos reads the input digit at position 2.
                    cb.Tag = "M" +j+ i;
                    cb.Height = 30;
                    for (int d = 0; d < 65; d++)
                    {
                        ComboBoxItem ad = new ComboBoxItem();
                        // The trailing "r" is stripped or restored by reconcileMixerCombos
                        // depending on whether this input is the priority channel.
                        ad.Content = "-" + d.ToString() + " dBr";
                        cb.Items.Add(ad);
                    }
                    cb.SelectionChanged += (s, e) =>
                    {
                        // The index is sent unpadded after the Tag: index 12 on the "M23" combo
                        // gives "SVMM2312".
                        int pos = cb.SelectedIndex;
                        string v = pos.ToString();
                        if (fireEvent)
                        {
                            _m.cmdQ.add2Q(_r, "SVM" +( s as ComboBox).Tag.ToString() + v, 0x08, 0);
                        }
                    };
                    // Child order within each panel is the input order k that updateVADMixers uses
                    // to read _r._pre_mx_level[5, j, k].
                    mixers[j].Children.Add(cb);

                }
            }
            // Rows appear in vadList in the order they are added here.
            var o = new infoLabel("dName", "Name", _r.hostName, "hn");
            vadList.Children.Add(o);
            priorityChanLabel = new infoLabel("dPriorityChan", "Priority Channel", priorityChan, "pc");
            vadList.Children.Add(priorityChanLabel);
            o = new infoLabel("dInpFilter", "Input Filter", inputFilter, "if");
            vadList.Children.Add(o);

            o = new infoLabel("dRecoveryDelay", "Recovery Delay", releaseDelay, "rt");
            vadList.Children.Add(o);
            o = new infoLabel("dRecoveryRamp", "Recovery Ramp ", ReleaseRamp, "rt");
            vadList.Children.Add(o);

            o = new infoLabel("dThreshold", "Threshold", threshold, "th");
            vadList.Children.Add(o);

            releaseDelay.Width = 125;
            // Reads the selection later on the Dispatcher, so the item is read once the change is
            // complete; fireEvent is checked when the event fires, not when the deferred read
            // runs.
            ReleaseRamp.SelectionChanged += (s, e) =>
            {
                try
                {
                    if (fireEvent)
                    {
                        Dispatcher.BeginInvoke(new Action(() =>
                        {
                            ComboBoxItem ab = (ComboBoxItem)ReleaseRamp.SelectedItem;
                            if (ab != null)
                            {
                                // The Tag is the three-digit value in tenths of a second from
                                // buildReleaseDelay: "2.0 Seconds" sends "SVRR020".
                                string rr = ab.Tag.ToString();
                                _m.cmdQ.add2Q(_r, "SVRR" + rr, 0x08, 0);
                            }
                        }));
                    }

                }
                catch (Exception) { }
            };
            // Same deferred pattern as ReleaseRamp; "0.5 Seconds" has Tag "005" and sends
            // "SVRT005".
            releaseDelay.SelectionChanged += (s, e) =>
            {
                try
                {
                    if (fireEvent)
                    {
                        Dispatcher.BeginInvoke(new Action(() =>
                        {
                            ComboBoxItem rdi = (ComboBoxItem)releaseDelay.SelectedItem;
                            if (rdi != null)
                            {
                                string s1 = rdi.Tag.ToString();
                                _m.cmdQ.add2Q(_r, "SVRT" + s1, 0x08, 0);
                            }
                        }));
                    }

                }
                catch (Exception) { }
            };
            threshold.SelectionChanged += (e, s) =>
            {
                if (fireEvent)
                {
                    // Converts the index back to the device value: index 10 (-25 dB) sends
                    // "SVTH25".
                    string po = (threshold.SelectedIndex + 15).ToString();
                    _m.cmdQ.add2Q(_r, "SVTH" + po, 0x08, 0);
                }
            };
            priorityChan.SelectionChanged += (e, s) =>
            {
                if (fireEvent)
                {
                    // Sends the raw index, 0 for Disabled up to 4.
                    string ph = priorityChan.SelectedIndex.ToString();
                    _m.cmdQ.add2Q(_r, "SVPC" + ph, 0x08, 0);
                }
            };

        }

        /// <summary>
        /// Refreshes the input filter editor from _r._inFilters[0] on the control's Dispatcher.
        /// </summary>
        private void updateFilters(object s, EventArgs e)
        {
            Dispatcher.BeginInvoke(new Action(() =>
            {
                inputFilter.updateSelector(_r._inFilters[0]);
            }));
        }



        /// <summary>
        /// _r._pre_mx_en[5] is read as one '0' or '1' character per mixer and must hold at least
        /// six characters. For each '1' the box is checked and setMix shows that mixer's controls;
        /// otherwise clearMix hides them. fireEvent is cleared first, so neither method queues an
        /// SVMO command.
        /// </summary>
        private void updateVMXOverrides(string a)
        {
            if (_r._pre_mx_en[5] != null && _r._pre_mx_en[5] != "")
            {
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    fireEvent = false;
                    for(int i=0;i<this.vmxoverrides.Count; i++)
                    {
                        if (_r._pre_mx_en[5].Substring(i, 1) == "1")
                        {
                            vmxoverrides[i].IsChecked = true;
                            setMix(vmxoverrides[i], null);
                        }
                        else
                        {
                            vmxoverrides[i].IsChecked = false;
                            clearMix(vmxoverrides[i], null);
                        }
                    }
                }));

            }
        }

        /// <summary>
        /// Copies the unit's ducking values into every control in one Dispatcher pass with
        /// fireEvent cleared, so setting SelectedIndex or SelectedValue does not queue set
        /// commands.
        /// </summary>
        private void vadUpdated(object s, EventArgs e)
        {
            Dispatcher.BeginInvoke(new Action(() =>
            {
                fireEvent = false;
                // Inverse of the threshold mapping: a value of 25 selects index 10 (-25 dB), and
                // values below 15 are clamped to index 0.
                int p = _r.vad_energy_thresh - 15;
                if (p < 0)
                {
                    p = 0;
                }
                threshold.SelectedIndex = p;
                priorityChan.SelectedIndex = _r.vad_priority_chan;
                updateMixLabels();
                // Matching on Tag lets the three-digit value select its item: a vad_release_time
                // of 15 becomes "015", which selects "1.5 Seconds".
                releaseDelay.SelectedValuePath = "Tag";
                releaseDelay.SelectedValue = _r.vad_release_time.ToString("D3");
                ReleaseRamp.SelectedValuePath = "Tag";
                ReleaseRamp.SelectedValue = _r._releaseRamp.ToString("D3");
                // These three calls each queue their own Dispatcher work, so that work runs after
                // this block ends; each clears fireEvent itself while it runs.
                updateVMXOverrides("");
                updateVOutEnable("");
                updateVADMixers();
                updateVADStatus();
                reconcileMixerCombos();
                fireEvent = true;
            }));
        }
        /// <summary>
        /// Colours the priority channel row green when vad_state is 1 and white for any other
        /// value.
        /// </summary>
        private void updateVADStatus()
        {
            if (_r.vad_state==1)
            {
                priorityChanLabel.rData.Background = (SolidColorBrush)System.Windows.Application.Current.Resources["GreenButtonBrush"];
            }
            else
            {
                priorityChanLabel.rData.Background = (SolidColorBrush)System.Windows.Application.Current.Resources["WhiteButtonBrush"];
            }
        }
        /// <summary>
        /// Resets all four channel labels to light grey on black, then marks the label for
        /// vad_priority_chan 1 to 4 blue with white text; 0 or any other value leaves all four
        /// reset.
        /// </summary>
        private void updateMixLabels()
        {
            PCLbl1.Background = new SolidColorBrush(System.Windows.Media.Color.FromArgb(255, 0xea, 0xe7, 0xe7));
            PCLbl2.Background = new SolidColorBrush(System.Windows.Media.Color.FromArgb(255, 0xea, 0xe7, 0xe7));
            PCLbl3.Background = new SolidColorBrush(System.Windows.Media.Color.FromArgb(255, 0xea, 0xe7, 0xe7));
            PCLbl4.Background = new SolidColorBrush(System.Windows.Media.Color.FromArgb(255, 0xea, 0xe7, 0xe7));
            PCLbl1.Foreground = (SolidColorBrush)System.Windows.Application.Current.Resources["BlackButtonBrush"];
            PCLbl2.Foreground = (SolidColorBrush)System.Windows.Application.Current.Resources["BlackButtonBrush"];
            PCLbl3.Foreground = (SolidColorBrush)System.Windows.Application.Current.Resources["BlackButtonBrush"];
            PCLbl4.Foreground = (SolidColorBrush)System.Windows.Application.Current.Resources["BlackButtonBrush"];
            switch (_r.vad_priority_chan)
            {
                case 1:
                    PCLbl1.Background = (SolidColorBrush)System.Windows.Application.Current.Resources["BlueButtonBrush"];
                    PCLbl1.Foreground = (SolidColorBrush)System.Windows.Application.Current.Resources["WhiteButtonBrush"];
                    break;
                case 2:
                    PCLbl2.Background = (SolidColorBrush)System.Windows.Application.Current.Resources["BlueButtonBrush"];
                    PCLbl2.Foreground = (SolidColorBrush)System.Windows.Application.Current.Resources["WhiteButtonBrush"];
                    break;
                case 3:
                    PCLbl3.Background = (SolidColorBrush)System.Windows.Application.Current.Resources["BlueButtonBrush"];
                    PCLbl3.Foreground = (SolidColorBrush)System.Windows.Application.Current.Resources["WhiteButtonBrush"];
                    break;
                case 4:
                    PCLbl4.Background = (SolidColorBrush)System.Windows.Application.Current.Resources["BlueButtonBrush"];
                    PCLbl4.Foreground = (SolidColorBrush)System.Windows.Application.Current.Resources["WhiteButtonBrush"];
                    break;
            
            }
        }

        /// <summary>
        /// For each mixer combo, the input digit in the Tag is compared with vad_priority_chan - 1.
        /// The matching input is drawn green with a blue border, and its items lose the trailing
        /// "r" ("-12 dB"); every other input's items gain one ("-12 dBr"). Each item is checked
        /// before it is changed, so repeated calls never give "dBrr" or cut into "dB". With
        /// priority 0 the comparison is with "-1", which no single digit matches, so every item
        /// ends in "dBr".
        /// </summary>
        private void reconcileMixerCombos()
        {
            for (int j = 0; j < 6; j++)
            {
                foreach (var cbb in mixers[j].Children.OfType<ComboBox>())
                {
                    cbb.Foreground = (SolidColorBrush)System.Windows.Application.Current.Resources["BlackButtonBrush"];
                    if (cbb.Tag.ToString().Substring(2, 1) == (_r.vad_priority_chan - 1).ToString())
                    {
                        cbb.Foreground = (SolidColorBrush)System.Windows.Application.Current.Resources["Green2ButtonBrush"];
                        cbb.BorderBrush = (SolidColorBrush)System.Windows.Application.Current.Resources["BlueButtonBrush"];
                    }
                    foreach (var cbItem in cbb.Items)
                    {
                        if (cbb.Tag.ToString().Substring(2, 1) == (_r.vad_priority_chan - 1).ToString())
                        {
                            if (((ComboBoxItem)cbItem).Content.ToString().Substring(((ComboBoxItem)cbItem).Content.ToString().Length - 1, 1) == "r")
                            {
                                ((ComboBoxItem)cbItem).Content = ((ComboBoxItem)cbItem).Content.ToString().Substring(0, ((ComboBoxItem)cbItem).Content.ToString().Length - 1);
                                cbb.Foreground = (SolidColorBrush)System.Windows.Application.Current.Resources["Green2ButtonBrush"];
                                cbb.BorderBrush = (SolidColorBrush)System.Windows.Application.Current.Resources["BlueButtonBrush"];
                            }
                        }
                        else
                        {
                            if (((ComboBoxItem)cbItem).Content.ToString().Substring(((ComboBoxItem)cbItem).Content.ToString().Length - 1, 1) != "r")
                            {
                                ((ComboBoxItem)cbItem).Content = ((ComboBoxItem)cbItem).Content.ToString() + "r";
                                cbb.Foreground = (SolidColorBrush)System.Windows.Application.Current.Resources["BlackButtonBrush"];
                            }
                        }
                    }


                }
            }

        }
        /// <summary>
        /// Sets every mixer combo from _r._pre_mx_level[5, j, k], where j is the mixer and k counts
        /// the panel's combos in child order, which is the input order from the constructor.
        /// </summary>
        private void updateVADMixers()
        {
            Dispatcher.BeginInvoke(new Action(() =>
            {
                for (int j = 0; j < 6; j++)
                {
                    // Only a starting value; the switch replaces it for each j from 0 to 5.
                    IEnumerable<ComboBox>  cbbox = mix1.Children.OfType<ComboBox>();
                    switch (j) {
                        case 0:
                            cbbox = mix1data.Children.OfType<ComboBox>();
                            break;
                        case 1:
                            cbbox = mix2data.Children.OfType<ComboBox>();
                            break;
                        case 2:
                            cbbox = mix3data.Children.OfType<ComboBox>();
                            break;
                        case 3:
                            cbbox = mix4data.Children.OfType<ComboBox>();
                            break;
                        case 4:
                            cbbox = mix5data.Children.OfType<ComboBox>();
                            break;
                        case 5:
                            cbbox = mix6data.Children.OfType<ComboBox>();
                            break;
                    }
                    int k = 0;
                    // Cleared for each mixer so the SVM handlers queue nothing while the indexes
                    // are written.
                    fireEvent = false;
                    foreach (var c in cbbox)
                    {
                        if (c != null)
                        {
                            c.SelectedIndex = _r._pre_mx_level[5, j, k];
                        }
                        k++;
                    }
                    fireEvent = true;

                }
            }));

        }

        /// <summary>
        /// releaseDelay gets 20 items from 0.5 to 10.0 seconds in 0.5 steps, and ReleaseRamp gets
        /// 10 items from 1.0 to 10.0 seconds in 1.0 steps. Each Tag is the value in tenths, padded
        /// to three digits (5 gives "005"), and vadUpdated selects an item by matching that Tag.
        /// </summary>
        public void buildReleaseDelay()
        {
            releaseDelay.Width = 125;
            for (int i = 5; i < 105; i += 5)
            {
                ComboBoxItem cbi = new ComboBoxItem();
                cbi.Tag = i.ToString("D3");
                cbi.Content = ((double)i / 10).ToString("F1") + " Seconds";
                releaseDelay.Items.Add(cbi);
            }
            for (int i = 10; i < 105; i += 10)
            {
                ComboBoxItem cbi = new ComboBoxItem();
                cbi.Tag = i.ToString("D3");
                cbi.Content = ((double)i / 10).ToString("F1") + " Seconds";
                ReleaseRamp.Items.Add(cbi);
            }
        }
        /// <summary>
        /// Writes the six output levels from _r._pre_out_lv[5, n]; SVOLfireEvent is cleared both
        /// before the work is queued and inside it, so no SVOL command is sent for these writes.
        /// </summary>
        private void presetUpdated(object s, EventArgs e)
        {
            SVOLfireEvent = false;
            Dispatcher.BeginInvoke(new Action(() =>
            {

                SVOLfireEvent = false;
                if (outset1 != null) { outset1.SelectedIndex = _r._pre_out_lv[5, 0]; }
                if (outset2 != null) { outset2.SelectedIndex = _r._pre_out_lv[5, 1]; }
                if (outset3 != null) { outset3.SelectedIndex = _r._pre_out_lv[5, 2]; }
                if (outset4 != null) { outset4.SelectedIndex = _r._pre_out_lv[5, 3]; }
                if (outset5 != null) { outset5.SelectedIndex = _r._pre_out_lv[5, 4]; }
                if (outset6 != null) { outset6.SelectedIndex = _r._pre_out_lv[5, 5]; }
                SVOLfireEvent = true;
            }));
        }

        /// <summary>
        /// Reads six three-digit level fields from a, starting at index 9 and spaced six characters
        /// apart up to index 39, so a must be at least 42 characters long.
        /// </summary>
        private void updateVOutOverrideLevels(string a)
        {
            SVOLfireEvent = false;
            Dispatcher.BeginInvoke(new Action(() =>
            {
                fireEvent = false;
                outlevels[0].SelectedIndex = int.Parse(a.Substring(9,3));
                outlevels[1].SelectedIndex = int.Parse(a.Substring(15, 3));
                outlevels[2].SelectedIndex = int.Parse(a.Substring(21, 3));
                outlevels[3].SelectedIndex = int.Parse(a.Substring(27, 3));
                outlevels[4].SelectedIndex = int.Parse(a.Substring(33, 3));
                outlevels[5].SelectedIndex = int.Parse(a.Substring(39, 3));
                SVOLfireEvent = true;
            }));
        }

        private void updateVMXOutLevels(string a)
        {
            if (_r._pre_mx_en[5] != null && _r._pre_mx_en[5] != "")
            {
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    fireEvent = false;

                    fireEvent = true;
                }));

            }
        }

        /// <summary>
        /// _r._pre_out_en[5] is read as one '0' or '1' character per output. A '1' turns the
        /// matching toggle on and shows its level combo; a '0' turns it off and hides the combo.
        /// </summary>
        private void updateVOutEnable(string a)
        {
            if (_r._pre_out_en[5] != null && _r._pre_out_en[5] != "")
            {
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    fireEvent = false;
                    for (int i=0;i<this.mxoutovrride.Count; i++)
                    {
                        if (_r._pre_out_en[5].Substring(i, 1) == "1")
                        {
                            mxoutEn[i].state = true;
                            outlevels[i].Visibility = Visibility.Visible;
                        }
                        else
                        {
                            mxoutEn[i].state = false;
                            outlevels[i].Visibility = Visibility.Hidden;
                        }
                    }
                    fireEvent = true;
                }));
            }
        }

        /// <summary>
        /// Shows the part of a after its first six characters as the release delay text.
        /// </summary>
        private void setReleaseTime(string a)
        {
            Dispatcher.BeginInvoke(new Action(() =>
            {
                releaseDelay.Text = a.Substring(6);
            }));
        }

        private void saveFilterPreset(object sender, RoutedEventArgs e)
        {
            // l is empty, so the queued command is exactly "SPIF".
            string l = "";
            _m.cmdQ.add2Q(_r, "SPIF" + l, 0x08, 70);
           
        }
        /// <summary>
        /// Queues the first queries when the control loads; because this handler runs on the UI
        /// thread, each Thread.Sleep blocks the window for that time.
        /// </summary>
        private void vadLoaded(object sender, RoutedEventArgs e)
        {
            _m.cmdQ.add2Q(_r, "QVRR", 0x08, 70);
            _m.cmdQ.add2Q(_r, "QVPC", 0x08, 70);
            _m.cmdQ.add2Q(_r, "QIF0", 0x08, 70);
            int i = 0;
            // Only this model string gets the mixer and output queries, spaced 60 ms apart: QVVM0
            // to QVVM5 in the loop.
            if (_r.model == "RU-NMP44")
            {
                Thread.Sleep(20);
                for (i = 0; i < 6; i++)
                {
                    _m.cmdQ.add2Q(_r, "QVVM" + i, 0x08, 70);
                    Thread.Sleep(60);
                }
                // When the loop ends i is 6, so this queues "QVOL6"; then QVVM0 is queued once
                // more.
                _m.cmdQ.add2Q(_r, "QVOL" + i, 0x08, 70);
                Thread.Sleep(60);
                _m.cmdQ.add2Q(_r, "QVVM0",0x08,70);
            }
           
        }

        /// <summary>
        /// The check box Tag is the mixer index 0 to 5: Tag "2" queues "SVMO20". The panel and
        /// combos are hidden whether or not fireEvent is set, so user clicks and updateVMXOverrides
        /// share this path.
        /// </summary>
        private void clearMix(object sender, RoutedEventArgs e)
        {
            int i = int.Parse((sender as CheckBox).Tag.ToString());
            IEnumerable<ComboBox> cbbox = mix1.Children.OfType<ComboBox>();
            switch (i)
            {
                case 0:
                    cbbox = mix1data.Children.OfType<ComboBox>();
                    break;
                case 1:
                    cbbox = mix2data.Children.OfType<ComboBox>();
                    break;
                case 2:
                    cbbox = mix3data.Children.OfType<ComboBox>();
                    break;
                case 3:
                    cbbox = mix4data.Children.OfType<ComboBox>();
                    break;
                case 4:
                    cbbox = mix5data.Children.OfType<ComboBox>();
                    break;
                case 5:
                    cbbox = mix6data.Children.OfType<ComboBox>();
                    break;
            }
            if (fireEvent)
            {
                _m.cmdQ.add2Q(_r, "SVMO" + i.ToString() + "0", 0x08, 0);
            }
            mxoutovrride[i].Visibility = Visibility.Hidden;
            foreach (var cbg in cbbox)
            {
                cbg.Visibility = Visibility.Hidden;
            }
        }

        /// <summary>
        /// Mirror of clearMix: Tag "2" queues "SVMO21" and shows that mixer's override panel and
        /// level combos.
        /// </summary>
        private void setMix(object sender, RoutedEventArgs e)
        {
            int j = int.Parse((sender as CheckBox).Tag.ToString());
            IEnumerable<ComboBox> cbbox = mix1.Children.OfType<ComboBox>();
            switch (j)
            {
                case 0:
                    cbbox = mix1data.Children.OfType<ComboBox>();
                    break;
                case 1:
                    cbbox = mix2data.Children.OfType<ComboBox>();
                    break;
                case 2:
                    cbbox = mix3data.Children.OfType<ComboBox>();
                    break;
                case 3:
                    cbbox = mix4data.Children.OfType<ComboBox>();
                    break;
                case 4:
                    cbbox = mix5data.Children.OfType<ComboBox>();
                    break;
                case 5:
                    cbbox = mix6data.Children.OfType<ComboBox>();
                    break;
            }
            if (fireEvent)
            {
                _m.cmdQ.add2Q(_r, "SVMO" + j.ToString() + "1", 0x08, 0);
            }
            mxoutovrride[j].Visibility = Visibility.Visible;
            foreach (var cbg in cbbox)
            {
                cbg.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Flips the switch's own state before sending, so the command carries the new state: Tag
        /// "4" switched on queues "SVOO41" and shows outlevels[4].
        /// </summary>
        private void setOutEn(object sender, RoutedEventArgs e)
        {
            int j = int.Parse((sender as ToggleSwitch).Tag.ToString());
            (sender as ToggleSwitch).state = !(sender as ToggleSwitch).state;
            if (fireEvent)
            {
                _m.cmdQ.add2Q(_r, "SVOO" + j.ToString() + (((sender as ToggleSwitch).state) ? ("1") : ("0")), 0x08, 0x46);
            }
            if ((sender as ToggleSwitch).state)
            {
                outlevels[j].Visibility = Visibility.Visible;
            }
            else
            {
                outlevels[j].Visibility = Visibility.Hidden;
            }
        }

        /// <summary>
        /// Detaches the three handlers added in the constructor so the unit's events no longer
        /// reach this control once it is unloaded.
        /// </summary>
        private void doUnload(object sender, RoutedEventArgs e)
        {
            _r.presetUpdated -= presetUpdated;
            _r.VADUpdated -= vadUpdated;
            _r.inputFiltersUpdated -= updateFilters;
        }

        /// <summary>
        /// Reuses an open HelpForm named "HelpMe" by activating it, moving it to the "Ducking"
        /// topic and restoring it from minimized; if none is open, it creates one on that topic and
        /// shows it.
        /// </summary>
        private void HelpMe(object sender, RoutedEventArgs e)
        {
            HelpForm Help = Application.Current.Windows.OfType<HelpForm>().Where(w => w.Name.Equals("HelpMe")).FirstOrDefault();
            if (Help == null)
            {
                Console.WriteLine("openning help");
                var o = new HelpForm(_m, "Ducking");

                Console.WriteLine(" back from help");
                o.Show();
                Console.WriteLine(" should be open");
            }
            else
            {
                Help.Activate();
                Help.ProcessHelpMenu("Ducking");
                Help.HelpTopic("Ducking");
                Help.WindowState = WindowState.Normal;
            }
        }
    }
}
