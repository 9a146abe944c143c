/*
 * A nine-button channel selector whose on/off state lives in one bitmask, btn_state. Clicks toggle
 * the bits named by each button's hex Tag, and setBtnPattern replaces the whole mask. After either
 * change, resetSelectors repaints every button: green for set bits, light gray for clear ones.
 * enableButtons separately shows or hides the first eight buttons from a second mask and never
 * touches btn_state.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace WpfApp3
{
    /// <summary>
    /// Interaction logic for ChannelSelector.xaml
    /// </summary>
    public partial class ChannelSelector : UserControl
    {
        /// <summary>
        /// List position equals bit number: bit 0 drives s8, bit 7 drives s1, and index 8 holds b1,
        /// which bit 0x100 drives, so reordering these Adds remaps every channel.
        /// </summary>
        private List<Button> b_arr = new List<Button>();
        /// <summary>
        /// Bits 0 to 8 hold the selection; it starts clear, so every button first paints gray.
        /// </summary>
        private uint btn_state = 0x000;

        /// <summary>
        /// When true, clicks are ignored, but setBtnPattern can still change the mask.
        /// </summary>
        public bool read_only = false;
        public ChannelSelector()
        {
            InitializeComponent();  // this initialize references from the .xaml. 
            this.b_arr.Add(this.s8);
            this.b_arr.Add(this.s7);
            this.b_arr.Add(this.s6);
            this.b_arr.Add(this.s5);
            this.b_arr.Add(this.s4);
            this.b_arr.Add(this.s3);
            this.b_arr.Add(this.s2);
            this.b_arr.Add(this.s1);
            this.b_arr.Add(this.b1);

            // Applies the colours for the starting mask.
            resetSelectors();
        }

        private void btnSelection(object sender, RoutedEventArgs e) 
        {
            uint bitmask;

            if (read_only == true)
                return;

            // The Tag is parsed as hex, so a Tag of "10" means bit 4 (s4), not ten.
            bitmask = Convert.ToUInt32((sender as Button).Tag.ToString(), 16); // convert the tag string to uint assuming hex characters.
            
            // With btn_state 0x005 and mask 0x004 the overlap is nonzero, so the bit clears to
            // 0x001. A multi-bit mask is tested as a whole, so any overlap clears all of its bits.
            if ((bitmask & btn_state) == 0x00)
                btn_state |= bitmask;   // turn the bit on if it is off.
            else
                btn_state &= ~(bitmask);    // turn the bit off if it is on.

            resetSelectors();
        }

        private void resetSelectors()
        {   
            uint test = btn_state;

            // Only the low eight bits are walked, shifting test right each pass; b1 is handled
            // after the loop from bit 8.
            for(int idx = 0; idx < 8; idx++)
            {
                if((test&0x1) == 0x01)
                {
                    this.b_arr[idx].Foreground = new SolidColorBrush(Colors.Green);
                    this.b_arr[idx].Foreground = new SolidColorBrush(Colors.Green);
                }
                else
                {
                    this.b_arr[idx].Foreground = new SolidColorBrush(Colors.LightGray);
                    this.b_arr[idx].Foreground = new SolidColorBrush(Colors.LightGray);
                }
                test >>= 1;
            }

            if((this.btn_state & 0x100) >0)
            { 
                this.b1.Foreground = new SolidColorBrush(Colors.Green);
            }
            else
            {
                this.b1.Foreground = new SolidColorBrush(Colors.LightGray);
            }
        }

        /// <summary>
        /// Replaces the whole mask and repaints; bits above 8 are stored but never shown.
        /// </summary>
        public void setBtnPattern(uint _btn)
        {
            btn_state = _btn;
            resetSelectors();
        }
        public uint getBtnPattern()
        {
            return btn_state;
        }
        /// <summary>
        /// Only the first eight buttons are affected, so b1 stays visible whatever bit 8 says.
        /// Hidden keeps each button's layout space.
        /// </summary>
        public void enableButtons(uint _btn)
        {
            uint test = _btn;

            for (int idx = 0; idx < 8; idx++)
            {
                if ((test & 0x1) == 0x01)
                {
                    this.b_arr[idx].Visibility = Visibility.Visible;
                }
                else
                {
                    this.b_arr[idx].Visibility = Visibility.Hidden;
                }
                test >>= 1;
            }
        }

        private void btnBTSelection(object sender, RoutedEventArgs e) { 
        }
    }
}
