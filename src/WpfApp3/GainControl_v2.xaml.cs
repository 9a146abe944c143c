using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace WpfApp3
{
    /// <summary>
    /// Interaction logic for GainControl_v2.xaml
    /// </summary>
    public partial class GainControl_v2 : UserControl
    {
        private RemoteUnit _r;
        public int _chan;
        public GainControl_v2(RemoteUnit r, int chan)
        {
            InitializeComponent();
            _r = r;
            _chan = chan;

            //these should be based on model type and capabilities sent by remote unit
            initButtons();

            //EMBEDDEDIP ONLY
            if (_chan == 1)
            {
                //LP v of RN2, disable all but LineNormal
                if (_r.model == "D-RN2ML" || _r.model == "EU-RN2ML")
                {
                    gainLin_N.Content = "Line Low -5dB";
                    gainLin_H.Content = "Line Normal";
                    gainMic_L.Content = "Line High +5dB";

                    gainMic_M.Visibility = Visibility.Collapsed;
                    gainMic_H.Visibility = Visibility.Collapsed;

                    //no phantom, which hijacks this for bias
                    PhantomOff.Visibility = Visibility.Collapsed;
                    this.PH.Visibility = Visibility.Collapsed;
                }
            }
        }

        //this should be called with gain val (1-15)/whatever...once I decide on width of that number
        public void setGain(string val) {

            int gainTmp = Convert.ToInt32(val);

            //for now the val coming back is dependent upon the position of the current button.  the buttons can be reorganized...the "val" will be correct
            this.resetButtons();
            setButton(gainTmp);  //(determined by the actual channel # of remote and the value in byte[])
        }

        public void setPhantom(string val)
        {
            int phTmp = 0;
            phTmp = Convert.ToInt32(val);
            //Toggle Switch Careful...!!!
            PH.state = (phTmp > 0) ? true : false;
            if (PH.state == true) {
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
            switch (_r.model)
            {

                case "RN31":
                case "DD-RN31":
                    break;
                case "RN40":
                case "DD-RN40":
                    if (_chan == 2 || _chan == 3)
                    {
                        this.gainMic_L.Visibility = Visibility.Visible;
                        this.gainMic_M.Visibility = Visibility.Visible;
                        this.gainMic_H.Visibility = Visibility.Visible;
                    }
                    break;
                case "RN42":
                case "DD-RN42":
                    if (_chan == 2 || _chan == 3)
                    {
                        this.gainMic_L.Visibility = Visibility.Hidden;
                        this.gainMic_M.Visibility = Visibility.Hidden;
                        this.gainMic_H.Visibility = Visibility.Hidden;
                    }
                    break;
                default:
                    break;
            }

        }

        public void setButton(int val) 
        { 
            foreach (Button btn in this.GainOpts.Children.OfType<Button>()) {

                if (btn.Tag != null && btn.Tag.ToString() == val.ToString())
                {
                    Style selectedStyle = FindResource("ButtonStyle4_nc") as Style;
                    btn.Style = selectedStyle;

                    if (btn.Content.ToString().ToUpper().Contains("MIC"))
                    {
                        this.PH.Visibility = Visibility.Visible; //only shows in this case of any of the mic buttons
                    }
                    else
                    { 
                        this.PH.Visibility = Visibility.Hidden;
                    }
                    
                    break;
                } 
            
            }
        
        }

        private void sendPhantom(object sender, RoutedEventArgs e) {

            RNAudioProperties myPopup = (RNAudioProperties)Window.GetWindow(this);

            ToggleSwitch tog = sender as ToggleSwitch;
            tog.state = !tog.state;
                myPopup._r._m.cmdQ.add2Q(myPopup._r, "SP" + _chan + (tog.state ? "1" : "0"), 8, 0, null);
            


            return;

            

        }

        private void sendGain(object sender, RoutedEventArgs e) {
        
            RNAudioProperties myPopup = (RNAudioProperties)Window.GetWindow(this);

            if (myPopup._r.model != "D-BTN44" && myPopup._r.model != "RU-NMP44")
            {
                myPopup._r._m.cmdQ.add2Q(myPopup._r, "SG" + _chan + (sender as Button).Tag.ToString(), 8, 70, null);
            
            }


            return;

        }

        public void resetButtons() {

            Style normalStyle = FindResource("ButtonStyle3_nc") as Style;

            foreach (Button btn in this.GainOpts.Children.OfType<Button>())
            {
                btn.Style = normalStyle;        

            }
        
        }

        private void donothing(object sender, RoutedEventArgs e) { 
        
        }
    }
}
