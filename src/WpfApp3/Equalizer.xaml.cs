/*
 * Five-band equalizer panel for one output channel of a remote unit, with the channel number kept
 * as text in outeqChan. The constructor subscribes to the unit's events, and on mixerLevelsUpdated
 * it copies row x of the unit's _eq table into the five band sliders. A channel button writes its
 * Tag into outeqChan, and updateMixers then asks the unit for that channel's EQ and mix levels.
 * Dragging a band fader sends an "SEQ" message straight to the unit, while setLevel queues an "SL"
 * command through the main window.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace WpfApp3 {
    /// <summary>
    /// Interaction logic for Equalizer.xaml
    /// </summary>
    public partial class Equalizer : UserControl {
        public RemoteUnit _p;
        public Equalizer(RemoteUnit p) {
            _p = p;
            this.InitializeComponent();
            Console.WriteLine(p.hostName);
            // This event only logs. The sliders are refreshed when mixerLevelsUpdated fires.
            _p.equalizerLevelsUpdated += new EventHandler((s, e) => {
                Console.WriteLine("equalizer updated");
            });
            _p.mixerLevelsUpdated += new EventHandler((s, e) => {
                Console.WriteLine("got me some eqs");
                // BeginInvoke queues the update on the control's dispatcher, the thread that owns
                // the sliders.
                this.Dispatcher.BeginInvoke(new Action(() => {
                    int x = 0;
                    // Empty text means channel 0. Text that is not numeric makes Convert.ToInt16
                    // throw inside the queued callback. For example, "2" loads _eq[2,0] through
                    // _eq[2,4].
                    if (string.IsNullOrEmpty(outeqChan.Text.ToString())) {
                        x = 0;
                    } else {
                        x = Convert.ToInt16(outeqChan.Text.ToString());
                    }

                    in0.s1.Value = _p._eq[x, 0];
                    in1.s1.Value = _p._eq[x, 1];
                    in2.s1.Value = _p._eq[x, 2];
                    in3.s1.Value = _p._eq[x, 3];
                    in4.s1.Value = _p._eq[x, 4];
                }));
            });

            // Only the three middle faders carry band names, and the outer two show "x".
            in0.channel.Content = "x";
            in1.channel.Content = "Low";
            in2.channel.Content = "Mid";
            in3.channel.Content = "High";
            in4.channel.Content = "x";

            // Defaults to channel 0, so the first refresh and the first SEQ message have a channel
            // to name.
            if (string.IsNullOrEmpty(outeqChan.Text)) {
                outeqChan.Text = "0";
            }
        }

        private void setMix(object sender, System.Windows.Controls.Primitives.DragCompletedEventArgs e) {
            string t = (sender as EqFader).Tag.ToString();
            Console.WriteLine(t);
            Console.WriteLine(_p.ip);

            // The fader's Tag names the band and the value is written unpadded. For example,
            // channel "1", tag "2" and value 3.5 give "SEQ123.5", and the decimal separator
            // follows the current culture.
            string msg = "SEQ" + outeqChan.Text + t + (sender as EqFader).s1.Value.ToString();

            Console.WriteLine(msg);
            GalnoTor.mdnsListener y = new GalnoTor.mdnsListener(_p.ip, 18700, false, "");
            y.mdnsSender(msg, _p.ip, 18700);
            y.Dispose();
        }

        /// <summary>
        /// Both queries go out through one short-lived listener and use the raw text, so empty text
        /// sends a bare "QEQ" and "QML".
        /// </summary>
        private void updateMixers(object sender, TextChangedEventArgs e) {
            GalnoTor.mdnsListener y = new GalnoTor.mdnsListener(_p.ip, 18700, false, "");
            y.mdnsSender("QEQ" + outeqChan.Text, _p.ip, 18700);
            y.mdnsSender("QML" + outeqChan.Text, _p.ip, 18700);
            y.Dispose();
        }

        /// <summary>
        /// Every child of ButtonStack must be a Button, or the cast throws.
        /// </summary>
        public void resetButtonStack() {
            var bStyle = this.FindResource("ButtonStyleCircle") as Style;
            foreach (Button c in ButtonStack.Children) {
                c.Style = bStyle;
            }
        }

        /// <summary>
        /// The styles are reset before the clicked button is highlighted, so only that button stays
        /// green.
        /// </summary>
        private void SetMixChan(object sender, RoutedEventArgs e) {
            resetButtonStack();
            outeqChan.Text = (sender as Button).Tag.ToString();
            var bStyle = this.FindResource("ButtonStyleCircleGreen") as Style;
            (sender as Button).Style = bStyle;
        }

        private void setLevel(object sender, System.Windows.Controls.Primitives.DragCompletedEventArgs e) {
            Console.WriteLine((sender as MixFader).Tag.ToString());
            Console.WriteLine(_p.ip);
            GalnoTor.mdnsListener y = new GalnoTor.mdnsListener(_p.ip, 18700, false, "");
            // Unlike Attenuator, the value is not truncated or padded. For example, channel "1"
            // with 12.5 gives "SL112.5".
            _p._m.cmdQ.add2Q(_p, "SL" + outeqChan.Text + (sender as MixFader).s1.Value.ToString(), 8, 0, null);
            y.Dispose();
        }
    }
}
