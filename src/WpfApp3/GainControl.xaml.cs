/*
 * A per-channel gain and phantom-power panel for one remote unit. The constructor stores the unit
 * and channel, then shows or hides buttons by model name. setGain and setPhantom display values
 * they are given: setGain resets every button in GainOpts to the normal style and highlights the
 * one whose Tag matches, which also decides whether the phantom switch shows. Clicks go the other
 * way: sendGain and sendPhantom build "SG" or "SP" strings from the channel number and queue them
 * through the hosting RNAudioProperties window's unit.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace WpfApp3
{
    /// <summary>
    /// Interaction logic for GainControl.xaml
    /// </summary>
    public partial class GainControl : UserControl
    {
        private RemoteUnit _r;
        public int _chan;

        public GainControl(RemoteUnit r, int chan)
        {
            InitializeComponent();
            _r = r;
            _chan = chan;
            // initButtons reads _r and _chan, so it must run after both are assigned.
            initButtons();
            if(_chan == 1)
            {
                // initButtons only acts on channels 2 and 3, so channel 1 of these two models is
                // set up here as line-level only.
                if(_r.model == "D-RN2ML" || _r.model == "EU-RN2ML")
                {
                    //Set-up Linear only unit...
                    gainLin_N.Content = "Line Low -5dB";
                    gainLin_H.Content = "Line Normal";
                    gainMic_L.Content = "Line High +5dB";
                    gainMic_M.Visibility = Visibility.Collapsed;
                    gainMic_H.Visibility = Visibility.Collapsed;
                    PhantomOff.Visibility = Visibility.Collapsed;
                    PH.Visibility = Visibility.Collapsed;
                }
            }

        }
        public void setGain(string val)
        {
            // Non-numeric text makes Convert.ToInt32 throw a FormatException before any button
            // changes.
            int gval = Convert.ToInt32(val);
            // Resetting first means only the newly matched button keeps the selected style.
            resetButtons();
            setButton(gval);
        }
        public void setPhantom(string val)
        {
            int gval = Convert.ToInt32(val);
            // Any positive value means on; for example "1" shows PhantomOn, while "0" or a
            // negative value shows PhantomOff.
            PH.state = gval > 0 ? true : false;
            if (PH.state)
            {
                PhantomOn.Visibility = Visibility.Visible;
                PhantomOff.Visibility = Visibility.Collapsed;
            }
            else 
            {
                PhantomOn.Visibility = Visibility.Collapsed;
                PhantomOff.Visibility = Visibility.Visible;
            }
        }
        public void initButtons()
        {
            string _m = _r.model;
            // For models other than these four, the mic buttons are left untouched.
            if (_m == "RN40" || _m == "DD-RN40")
            {
                if (_chan == 2 || _chan == 3)
                {
                    gainMic_L.Visibility = Visibility.Visible;
                    gainMic_M.Visibility = Visibility.Visible;
                    gainMic_H.Visibility = Visibility.Visible;
                }
            }
            else if (_m == "RN42" || _m == "DD-RN42")
            {
                if (_chan == 2 || _chan == 3)
                {
                    // Hidden still takes up layout space, unlike Collapsed, so the other buttons
                    // keep their positions.
                    gainMic_L.Visibility = Visibility.Hidden;
                    gainMic_M.Visibility = Visibility.Hidden;
                    gainMic_H.Visibility = Visibility.Hidden;
                }
            }
        }
        public void setButton(int val)
        {
            // Tags are compared as text, so val 3 matches Tag "3" but not "03".
            foreach (Button childButton in (GainOpts.Children.OfType<Button>()))
            {
                if (childButton.Tag != null)
                {
                    if (childButton.Tag.ToString() == val.ToString())
                    {
                        var selectedStyle = FindResource("ButtonStyle4_nc") as Style;
                        childButton.Style = selectedStyle;
                        // The match ignores case, so a label containing "Mic" shows the phantom
                        // switch and any other label hides it.
                        if(childButton.Content.ToString().ToUpper().Contains("MIC"))
                        {
                            PH.Visibility = Visibility.Visible;
                        }
                        else 
                        {
                            PH.Visibility = Visibility.Hidden;
                        }
                        break;
                    }
                }
            }
        }

        private void sendPhantom(object sender, RoutedEventArgs e)
        {
            // The control must be hosted in an RNAudioProperties window, or this cast throws.
            RNAudioProperties popup = (RNAudioProperties)Window.GetWindow(this);
            (sender as ToggleSwitch).state = !((sender as ToggleSwitch).state);
            // The state is flipped before the string is built, so the new state is sent; for
            // example, turning channel 2 on sends "SP21".
            popup._r._m.cmdQ.add2Q(popup._r, "SP" + _chan + ((sender as ToggleSwitch).state ? "1" : "0"), 8,0);
        }

        private void sendGain(object sender, RoutedEventArgs e)
        {
            RNAudioProperties popup = (RNAudioProperties)Window.GetWindow(this);
            // For these two models, gain clicks queue nothing.
            if (popup._r.model != "D-BTN44" && popup._r.model != "RU-NMP44")
            {
                // The Tag follows "SG" and the channel; for example, channel 1 with Tag "2" sends
                // "SG12".
                popup._r._m.cmdQ.add2Q(popup._r, "SG" + _chan + (sender as Button).Tag.ToString(), 8, 70);
            }
        }

        private void donothing(object sender, RoutedEventArgs e)
        {
        }
        public void resetButtons()
        {
            // The style is looked up once and applied to every button in GainOpts, whatever its
            // Tag.
            var normalStyle = FindResource("ButtonStyle3_nc") as Style;
            foreach (Button childButton in (GainOpts.Children.OfType<Button>()))
            {
                childButton.Style = normalStyle;
            }
            
        }
    }
}
