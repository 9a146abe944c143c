/*
 * Wraps one editable channel property in a widget chosen by a type string, and holds the property
 * and channel numbers that the widget writes into its outgoing packets. The constructor stores
 * those numbers before it builds the widget, because each widget receives this control and reads
 * them back later. Values from the device arrive as strings through _set_property_value, which
 * writes them into the widget on the UI thread.
 */
using System;
using System.Windows.Controls;

namespace WpfApp3
{
    /// <summary>
    /// Interaction logic for channel_def_control.xaml
    /// </summary>
    public partial class channel_def_control : UserControl
    {
        /// <summary>
        /// Holds whichever widget _init_widget created. Its real type is fixed by _widget_type, and
        /// every cast in _set_property_value depends on the two matching.
        /// </summary>
        public object _widget;
        public string _widget_type;
        public Channel_def _parent;
        public UInt16 _prop_id;
        public UInt16 _prop_instance;
        public UInt16 _prop_chan;
        /// <summary>
        /// The constructor does not set this. The gain and toggle widgets send it as their command
        /// code, so it must be assigned before the user acts on them, or it stays 0.
        /// </summary>
        public UInt16 _prop_ctl_set_cmd;

        public channel_def_control(string type,Channel_def parent,UInt16 prop_id, UInt16 prop_instance, UInt16 prop_chan)
        {
            InitializeComponent();
            _widget_type = type;
            _parent = parent;
            _prop_id = prop_id;
            _prop_instance = prop_instance;
            _prop_chan = prop_chan;
            // This must run last, because each widget constructor takes this control and later
            // reads _parent and the property numbers from it.
            _init_widget();
        }

        public void _init_widget()
        {
            // Four of these types share txtToggleBoxWidget and differ only in header text. A type
            // string not listed here leaves _widget null.
            switch (_widget_type)
            {
                case "MX_Input":
                    // Each widget gets the parent definition's _r, which is the unit it sends to
                    // and whose state arrays it updates.
                    var mt = new txtSliderWidget(this._parent._r,this);
                    _widget = mt;
                    c_def_container.Children.Add(mt);
                    break;
                case "Phantom":
                    var pt = new txtToggleBoxWidget(this._parent._r, this);
                    _widget = pt;
                    pt.header.Content = "Phantom";
                    c_def_container.Children.Add(pt);
                    break;
                case "Gain":
                    var gt = new txtGainBoxWidget(this._parent._r, this);
                    _widget = gt;
                    gt.header.Content = "GAIN";
                    c_def_container.Children.Add(gt);
                    break;
                case "Comp_Lim":
                    var cl = new txtToggleBoxWidget(this._parent._r,this);
                    _widget = cl;
                    cl.header.Content = "C/L";
                    c_def_container.Children.Add(cl);
                    break;
                case "OutAtten":
                    var oa = new txtToggleBoxWidget(this._parent._r, this);
                    _widget = oa;
                    oa.header.Content = "Mic Out";
                    c_def_container.Children.Add(oa);
                    break;
                case "Filter":
                    var ft = new txtFilterBoxWidget(this._parent._r, this);
                    _widget = ft;
                    ft.header.Content = "HPF";
                    c_def_container.Children.Add(ft);
                    break;
                case "Polarity":
                    var pol = new txtToggleBoxWidget(this._parent._r, this);
                    _widget = pol;
                    pol.header.Content = "+POL";
                    // Only the polarity toggle is widened.
                    pol.ts.Width = 30;
                    c_def_container.Children.Add(pol);
                    break;
                case "Level":
                    var st = new txtSliderWidget(this._parent._r, this);
                    _widget = st;
                    c_def_container.Children.Add(st);
                    break;

            }
        }
        public void _set_property_value(String _val)
        {
            // BeginInvoke queues the update on the control's dispatcher and returns at once, so it
            // can be called from other threads. Any conversion error is raised on the dispatcher,
            // not to the caller.
            this.Dispatcher.BeginInvoke(new Action(() => {
                
                switch (_widget_type)
                {

                    case "Level":
                        ((txtSliderWidget)_widget).s1.Value = Convert.ToInt16(_val);
                        break;
                    case "MX_Input":
                        ((txtSliderWidget)_widget).s1.Value = Convert.ToInt16(_val);
                        break;
                    case "Gain":
                        ((txtGainBoxWidget)_widget).gain_select.Content = ((txtGainBoxWidget)_widget)._gt[Convert.ToInt32(_val)]._val;
                        break;
                    case "Phantom":
                        // Only the exact string "0" means off. "1", "00" or any other text turns
                        // the toggle on.
                        if (_val == "0")
                        {
                            ((txtToggleBoxWidget)_widget).ts.state = false;
                        } else
                        {
                            ((txtToggleBoxWidget)_widget).ts.state = true;
                        }
                        break;
                    case "Comp_Lim":
                        if (_val == "0")
                        {
                            ((txtToggleBoxWidget)_widget).ts.state = false;
                        }
                        else
                        {
                            ((txtToggleBoxWidget)_widget).ts.state = true;
                        }
                        break;
                    case "Polarity":
                        if (_val == "0")
                        {
                            ((txtToggleBoxWidget)_widget).ts.state = false;
                        }
                        else
                        {
                            ((txtToggleBoxWidget)_widget).ts.state = true;
                        }
                        break;
                    case "OutAtten":
                        if (_val == "0")
                        {
                            ((txtToggleBoxWidget)_widget).ts.state = false;
                        }
                        else
                        {
                            ((txtToggleBoxWidget)_widget).ts.state = true;
                        }
                        break;
                    case "Filter":
                        if (_val == "0")
                        {
                            ((txtFilterBoxWidget)_widget)._state = false;
                        }
                        else
                        {
                            ((txtFilterBoxWidget)_widget)._state = true;
                        }
                        break;
                }
            }));
        }

    }
}
