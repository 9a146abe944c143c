/*
 * A mixer panel for one remote unit. Four input faders and one output fader show and set the mix
 * for the output channel held in outChan. Unit events for mix levels, output levels and VAD
 * refresh the faders on the UI thread. Fader drags and channel buttons queue text commands on the
 * main window's queue. rn_v2_command_send sends a binary packet directly to the unit. The
 * constructor subscribes to the unit's events, and doUnload removes those handlers so the unit
 * stops calling into a panel that is gone.
 */
using System;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using WpfApp1;
using GarroTro;
using System.ComponentModel;

namespace WpfApp3
{
    /// <summary>
    /// Interaction logic for Mixer.xaml
    /// </summary>
    public partial class Mixer : UserControl
    {
        public RemoteUnit _p;
        MainWindow _m;

        public Mixer(RemoteUnit p)
        {
            _p = p;
            InitializeComponent();
            _m = Application.Current.Windows.OfType<MainWindow>().FirstOrDefault();

            _p.mixerLevelsUpdated += updateMixers;
            _p.levelsUpdated += updateLevels;



            // Each fader gets this unit so that its own key handler queues commands for it.
            in0._r = _p;
            in1._r = _p;
            in2._r = _p;
            in3._r = _p;
            out1._r = _p;

            // Expects at least four outNames and receiverMaps and one inName. Any exception here
            // is swallowed, which can leave some labels unset.
            try
            {
                in0.channel.Text = _p.outNames[0];
                in0.channel.ToolTip = _p.receiverMaps[0].Length > 0 ? "Subscribed to " + _p.receiverMaps[0] : "Not Subscribed";
                in1.channel.Text = _p.outNames[1];
                in1.channel.ToolTip = _p.receiverMaps[1].Length > 0 ? "Subscribed to " + _p.receiverMaps[1] : "Not Subscribed";
                in2.channel.Text = _p.outNames[2];
                in2.channel.ToolTip = _p.receiverMaps[2].Length > 0 ? "Subscribed to " + _p.receiverMaps[2] : "Not Subscribed";
                in3.channel.Text = _p.outNames[3];
                in3.channel.ToolTip = _p.receiverMaps[3].Length > 0 ? "Subscribed to " + _p.receiverMaps[3] : "Not Subscribed";
                out1.channel.Text = _p.inNames[0];

                // Defaulting to "0" keeps the later Convert calls on outChan.Text from throwing.
                // It also keeps each fader's ch in step with outChan.
                if (String.IsNullOrEmpty(outChan.Text)) 
                {
                    outChan.Text = "0";
                    in0.ch.Text = outChan.Text;
                    in1.ch.Text = outChan.Text;
                    in2.ch.Text = outChan.Text;
                    in3.ch.Text = outChan.Text;
                }
            }
            catch (Exception e)
            {

            }

            _p.VADUpdated += vadUpdated;
            rn_v2_command_send(777);
            
        }
        /// <summary>
        /// First re-enables all four inputs. If the pre-mixer mask string `_p._pre_mx_en[5]` has
        /// '1' at the outChan index and vad_priority_chan is 1–4, it queues that input (zero-based)
        /// at level 64 and disables its fader. For example, outChan "2" with priority 3 gives
        /// "SML2264" and disables in2.
        /// </summary>
        private void vadUpdated(object s, EventArgs e)
        {
            this.Dispatcher.BeginInvoke(new Action(() => // <== Lamba Action
            {
                in0.IsEnabled = true;
                in1.IsEnabled = true;
                in2.IsEnabled = true;
                in3.IsEnabled = true;
                try
                {
                //channels enabled = pre_mixer mask.
                if (_p._pre_mx_en[5].Substring(System.Convert.ToInt32(outChan.Text), 1) == "1")
                {
                    int _vad = _p.vad_priority_chan;
                    if (_vad > 0)
                    {
                        _m.cmdQ.add2Q(_p, "SML" + outChan.Text + (_p.vad_priority_chan - 1) + "64", 8);
                        // A priority above 4 still sends the SML command but disables no fader.
                        switch (_p.vad_priority_chan)
                        {
                            case 1:
                                in0.IsEnabled = false;
                                break;
                            case 2:
                                in1.IsEnabled = false;
                                break;
                            case 3:
                                in2.IsEnabled = false;
                                break;
                            case 4:
                                in3.IsEnabled = false;
                                break;
                        }


                    }
                }
                }
                catch (Exception)
                {   //value is empty       
                }
            }));
             
        }
        /// <summary>
        /// Loops forever and never returns, queuing a QVUO request about every 150 ms. Each queue
        /// call is posted to the UI thread instead of running on the worker thread.
        /// </summary>
        private void updateMeterTask(object sender, DoWorkEventArgs e)
        {
            while (true)
            {

               
                this.Dispatcher.BeginInvoke(new Action(() => 
                {
                    _m.cmdQ.add2Q(_p, "QVUO",8,70);
                }));
                Thread.Sleep(150);
            }


        }
        /// <summary>
        /// Loads row outChan of the cached `_mix` table, columns 0–3, into the four input sliders.
        /// An empty outChan reads row 0.
        /// </summary>
        private void updateMixers(object s, EventArgs e)
        {
            this.Dispatcher.BeginInvoke(new Action(() => // <== Lamba Action
            {
                int _x;
                if (String.IsNullOrEmpty(outChan.Text.ToString()))
                {
                    _x = 0;
                }
                else
                {
                    _x = System.Convert.ToInt16(outChan.Text.ToString());
                }
                in0.s1.Value = _p._mix[_x,0];
                in1.s1.Value = _p._mix[_x, 1];
                in2.s1.Value = _p._mix[_x, 2];
                in3.s1.Value = _p._mix[_x, 3];
            }));
        }
        private void updateLevels(object s, EventArgs e)
        {
            this.Dispatcher.BeginInvoke(new Action(() => // <== Lamba Action
            {
                int _x;
                if (String.IsNullOrEmpty(outChan.Text.ToString()))
                {
                    _x = 0;
                }
                else
                {
                    _x = System.Convert.ToInt16(outChan.Text.ToString());
                }
                
                out1.s1.Value = _p._l[_x];
                // Scales the first meter reading so that 8388607 gives 287 and half of it gives
                // 143.5. Abs gives negative readings the same height as positive ones.
                out1.mixMeter.Height = Math.Abs((287.0 * _p._meter[0]) / 8388607);              


            }));
        }
        /// <summary>
        /// Builds the command from outChan, the fader's Tag and its truncated, two-digit value. For
        /// example, outChan "1", Tag "3" and value 7.9 give "SML1307".
        /// </summary>
        private void setMix(object sender,DragCompletedEventArgs e)
        {
            string ch = (sender as MixFader).Tag.ToString();
            string cmd = "SML" + outChan.Text + ch + ((int)(sender as MixFader).s1.Value).ToString("D2");
            _m.cmdQ.add2Q(_p, cmd, 8, 70);
        }
        

        private void updateMixers(object sender, TextChangedEventArgs e)
        {

        }

        /// <summary>
        /// Every child of ButtonStack must be a Button, or the foreach cast throws.
        /// </summary>
        public void resetButtonStack()
        {
            Style mbs = FindResource("ButtonStyleCircle") as Style;

            foreach(Button b in ButtonStack.Children)
            {                
                b.Style = mbs;
            }
        }
        /// <summary>
        /// Order matters. All channel buttons are reset before the clicked one turns green. The
        /// faders' ch values follow outChan. Queries for the new channel are queued, and then the
        /// output fader is refreshed at once from cached levels. Tags 0–3 label the output with
        /// inNames, and 4 and 5 get fixed analog labels. Any other tag leaves the label as it was.
        /// </summary>
        private void SetMixChan(object sender, RoutedEventArgs e)
        {
            resetButtonStack();
            outChan.Text = (sender as Button).Tag.ToString();
            in0.ch.Text = outChan.Text;
            in1.ch.Text = outChan.Text;
            in2.ch.Text = outChan.Text;
            in3.ch.Text = outChan.Text;

            //set output label

            switch(outChan.Text)
            {
                case "0":
                    out1.channel.Text = _p.inNames[0];
                    break;
                case "1":
                    out1.channel.Text = _p.inNames[1];
                    break;
                case "2":
                    out1.channel.Text = _p.inNames[2];
                    break;
                case "3":
                    out1.channel.Text = _p.inNames[3];
                    break;
                case "4":
                    out1.channel.Text = "Analog 1";
                    break;
                case "5":
                    out1.channel.Text = "Analog 2";
                    break;
            }

            _m.cmdQ.add2Q(_p,"QVPC",8);
            Style mbs = FindResource("ButtonStyleCircleGreen") as Style;
            (sender as Button).Style = mbs;
            _m.cmdQ.add2Q(_p, "QML" + outChan.Text, 8);

            rn_v2_command_send(777);

            updateLevels(null,null);
        }
        /// <summary>
        /// The packet is a header plus one command frame with a one-byte zero payload. Only the
        /// first `_ptr` bytes of the builder's buffer are sent. They go to the unit's IP on port
        /// 18700, and the listener is disposed right after sending.
        /// </summary>
        public void rn_v2_command_send(UInt16 _v2_cmd)
        {
            var g = new WpfApp1.rn_v2_packet_builder();
            g.build_header();
            byte[] _payload = new byte[1];
            g.add_cmd_frame(_v2_cmd, _payload);
            byte[] _out = new byte[g._ptr];
            Array.Copy(g._raw_cmd, 0, _out, 0, g._ptr);
            using (var m = new GalnoTor.mdnsListener(_p.ip, 18700,false,""))
            {
                m.sendBytes(_out, _p.ip, 18700);

            }
        }
        /// <summary>
        /// The output level command carries no input number. For example, outChan "4" and value
        /// 30.2 give "SL430".
        /// </summary>
        private void setLevel(object sender, DragCompletedEventArgs e)
        {
            string ch = (sender as MixFader).Tag.ToString();
            string cmd = "SL" + outChan.Text + ((int)(sender as MixFader).s1.Value).ToString("D2");
            _m.cmdQ.add2Q(_p, cmd, 8);
        }
   /// <summary>
   /// Needs a ComboBoxItem to be selected. Both commands carry the same preset tag, and the mixer
   /// command is queued before the levels command.
   /// </summary>
   private void saveMixerPreset(object sender, RoutedEventArgs e)
        {
            // generates two commands - 1 for mixer the other for levels
            string ch = (mixerPresets.SelectedItem as ComboBoxItem).Tag.ToString();
            string mixCmd = "SPMX" + ch;
            string levelCmd = "SPLV" + ch;
            _m.cmdQ.add2Q(_p,mixCmd, 8);
            _m.cmdQ.add2Q(_p, levelCmd, 8);
            

        }
        private void doUnload(object sender, RoutedEventArgs e)
        {
            _p.levelsUpdated -= updateLevels;
            _p.mixerLevelsUpdated -= updateMixers;
            _p.VADUpdated -= vadUpdated;
            
        }
        /// <summary>
        /// Reuses an open HelpForm named "HelpMe" by bringing it forward and switching it to the
        /// Mixers topic. Otherwise it opens a new HelpForm for that topic.
        /// </summary>
        private void HelpMe(object sender, RoutedEventArgs e)
        {
            HelpForm fw = Application.Current.Windows.OfType<HelpForm>().Where(w => w.Name.Equals("HelpMe")).FirstOrDefault();
            if (fw == null)
            {
                
                Console.WriteLine("openning help");
                HelpForm d = new HelpForm(_m, "Mixers");
                Console.WriteLine(" back from help");
                d.Show();
                Console.WriteLine(" should be open");
            }
            else
            {
                fw.Activate();  // move help window on top
                fw.ProcessHelpMenu("Mixers");
                fw.HelpTopic("Mixers");
                fw.WindowState = WindowState.Normal;

            }
        }
    }
}
