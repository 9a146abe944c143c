/*
 * Per-channel attenuation control for one remote unit. The constructor stores the unit and
 * channel, then initControls shows or hides parts of the control depending on the unit's model.
 * Finishing a slider drag, or the slider's key handler, builds an "SL" level command and queues it
 * on the main window's command queue. The toggle switch flips its own state and queues an
 * "OUTMODE" command. updateOALabel reads the unit's _oa entry for this channel and shows either
 * the line or the mic label.
 */
using MahApps.Metro.IconPacks;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace WpfApp3 {
    /// <summary>
    /// Interaction logic for Attenuator.xaml
    /// </summary>
    public partial class Attenuator : UserControl {       

        
        /// <summary>
        /// When null, every handler and initControls return at once, so the control shows its
        /// defaults and sends nothing.
        /// </summary>
        RemoteUnit _r;
        /// <summary>
        /// Zero-based channel. It goes into "SL" commands as is, but OUTMODE commands use it plus
        /// one.
        /// </summary>
        public int _chan;
        public bool fireEvent = true;  // default to sending events assumes if we load a unit that already has settings we will push those to the node... may not be true.
        public Attenuator(RemoteUnit r, int chan)
        {
            InitializeComponent();
            _r = r;
            _chan = chan;
            initControls();
          
        }
        
        /// <summary>
        /// The cast below requires the control to sit inside an RNAudioProperties window, or it
        /// throws. The (int) cast truncates the slider value and "D2" pads it to two digits. For
        /// example, channel 1 with a value of 7.6 gives "SL107", and values of 100 or more give
        /// three digits.
        /// </summary>
        private void SendLevel(object sender, System.Windows.Controls.Primitives.DragCompletedEventArgs e) {
            if(_r == null) {
                return;
            }
            Window w = System.Windows.Window.GetWindow(this);
            var wind = Application.Current.Windows.OfType<MainWindow>().FirstOrDefault();           
            RNAudioProperties p = (RNAudioProperties)w;
            if (fireEvent) { wind.cmdQ.add2Q(p._r, "SL" + _chan + ((int)(sender as Slider).Value).ToString("D2"), 8, 70, null); }
            return;
        }

        /// <summary>
        /// Model names not listed here leave every part at its XAML visibility.
        /// </summary>
        public void initControls() {
            if (_r == null)
            {
                return;
            }
            switch (_r.model) {
                case "D-RN02":
                    if (_chan == 0 || _chan == 1) {
                        PH.Visibility = System.Windows.Visibility.Visible;
                    }
                    break;
                case "D-RN12":
                    if (_chan == 0) {
                        PH.Visibility = System.Windows.Visibility.Visible;
                    }
                    break;
                case "RN31":
                case "DD-RN31":
                    // Only Labels that are direct children of attenuatorGrid are hidden, because
                    // Children does not reach nested panels.
                    if (_chan == 2 || _chan == 3) {
                        s1.Visibility = System.Windows.Visibility.Hidden;
                        foreach (var label in this.attenuatorGrid.Children.OfType<Label>())
                        {
                            label.Visibility = System.Windows.Visibility.Hidden;
                        }                        
                    }
                    break;
            }
        }

        private void donothing(object sender, RoutedEventArgs e) {

        }

        /// <summary>
        /// The state is flipped before the command is built, so the new state is what gets sent.
        /// For example, channel 0 switched on gives "OUTMODE11".
        /// </summary>
        private void sendMicAtten(object sender, RoutedEventArgs e) {
            if(_r == null) {
                return;
            }
            Window w = System.Windows.Window.GetWindow(this);
            RNAudioProperties p = (RNAudioProperties)w;

            (sender as ToggleSwitch).state = !(sender as ToggleSwitch).state;
            p._r._m.cmdQ.add2Q(p._r, "OUTMODE" + (_chan + 1) + ((sender as ToggleSwitch).state ? "1" : "0"), 1, 0, null);
            

        }

        /// <summary>
        /// An _oa value of 1 selects the mic label, and any other value selects the line label.
        /// _chan must be a valid index into _oa.
        /// </summary>
        public void updateOALabel() {
            if(_r == null) {
                return;
            }
            if (_r._oa[_chan] == 1) {
                OutAttenLine.Visibility = System.Windows.Visibility.Collapsed;
                OutAttenMic.Visibility = System.Windows.Visibility.Visible;
            } else {
                OutAttenLine.Visibility = System.Windows.Visibility.Visible;
                OutAttenMic.Visibility = System.Windows.Visibility.Collapsed;
            }

        }

        /// <summary>
        /// Same command as the drag handler, so a keyboard change sends the level the same way a
        /// drag does.
        /// </summary>
        private void SendLevel(object sender, System.Windows.Input.KeyEventArgs e) {
            if (_r == null) {
                return;
            }
            Window w = System.Windows.Window.GetWindow(this);
            var wind = Application.Current.Windows.OfType<MainWindow>().FirstOrDefault();
            RNAudioProperties p = (RNAudioProperties)w;
            if (fireEvent) { wind.cmdQ.add2Q(p._r, "SL" + _chan + ((int)(sender as Slider).Value).ToString("D2"), 8, 70, null); }
            return;
        }
    }
}
