/*
 * Groups channel definition rows under a labelled block and keeps a list of A-side jacks and a
 * list of B-side jacks. Channel_def_add appends a definition, records each jack whose enable flag
 * is set, and redraws the canvas, so the jack lists and the drawn rows follow the order of
 * additions.
 */
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows.Media;

namespace WpfApp3
{
    /// <summary>
    /// Interaction logic for Channel_block.xaml
    /// </summary>
    public partial class Channel_block : UserControl
    {
        public string _identifier;

        /// <summary>
        /// Row order on the canvas follows this list. The jack lists hold only enabled jacks, so a
        /// jack's index can differ from its row's index.
        /// </summary>
        public List<Channel_def> _channel_defs = new List<Channel_def>(); 
        public List<Channel_jack> _channel_a_jacks = new List<Channel_jack>();
        public List<Channel_jack> _channel_b_jacks = new List<Channel_jack>();  

        public Channel_block(string identifier)
        {
            InitializeComponent();
            _identifier = identifier; 
        }

        public int Channel_def_add(Channel_def _c_def) 
        {
            _channel_defs.Add(_c_def);
            if (_c_def._a_jack_en) { 
                _channel_a_jacks.Add(_c_def._a_jack);             
            }
            if (_c_def._b_jack_en)
            {
                _channel_b_jacks.Add(_c_def._b_jack);
            }
            this.channel_def_redraw(); 
            // Returns 0 in every case.
            return 0;
        }

        public void channel_def_redraw() 
        {
            // The canvas is cleared first because a WPF element can have only one parent, and
            // adding the same Channel_def again without clearing would throw.
            Channel_block_canvas.Children.Clear();
            int index = 0;
            Label blockid = new Label();
            blockid.Content = this._identifier;
            blockid.Foreground = (SolidColorBrush)System.Windows.Application.Current.Resources["WhiteButtonBrush"];
            Channel_block_canvas.Children.Add(blockid);

            Canvas.SetTop(blockid, 0);
            Canvas.SetLeft(blockid, 2);
            foreach (Channel_def c in _channel_defs) {
                c.Width = this.Width; 
                Channel_block_canvas.Children.Add(c);
                // Rows start below the 25-unit label area and are spaced 20 units apart: the first
                // at 25, the second at 45, the third at 65.
                Canvas.SetTop(c, 25+ (index*20));
                Canvas.SetLeft(c,0);
                index = index + 1; 
            }
        }

        public Channel_jack b_getJack(int index)
        {
            // An index at or past the count gives null. The index must not be negative.
            if (index < _channel_b_jacks.Count)
            {
                return _channel_b_jacks[index];
            }
            return null; 
        }

        public Channel_jack a_getJack( int index)
        {
            
            if (index < _channel_a_jacks.Count)
            {
                return _channel_a_jacks[index];
            }
            return null;
        }
    }
}
