/*
 * A channel strip control with an optional input jack on the left, an optional output jack on the
 * right, and a container of property widgets between them. The owner constructs it, then sets the
 * has* flags and their property id, instance and channel fields. The widgets are created once from
 * those fields when the control first loads. The set_* methods range-check a value, store it in
 * the matching field when its flag is set, and push it as text to every widget whose _widget_type
 * matches.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace WpfApp3
{
    /// <summary>
    /// Interaction logic for Channel_def.xaml
    /// </summary>
    public partial class Channel_def : UserControl
    {
        public Channel_block _parent_block;
        public WpfApp3.RemoteUnit _r;
        private string _identifier;
        public WpfApp3.Channel_jack _a_jack;
        public WpfApp3.Channel_jack _b_jack;
        /// <summary>
        /// Command codes copied into each widget's _prop_ctl_set_cmd; Filter and MX_Input widgets
        /// are given none here.
        /// </summary>
        public ushort _outatten_set_cmd = 0x0306;
        public ushort _polarity_set_cmd = 0x030C;
        public ushort _gain_set_cmd = 0x0302;
        public ushort _phantom_set_cmd = 0x0304;
        public ushort _limiter_set_cmd = 0x030A;
        /// <summary>
        /// The other property ids default to 0, but Level starts at 0x0400.
        /// </summary>
        public ushort _level_prop_id = 0x0400;
        public ushort _level_set_cmd = 0x0300;
        public bool _a_jack_en;
        public bool _b_jack_en;
        public bool hasLineLevel = false;
        /// <summary>
        /// Set on the first _init_controls call, so widgets are created only once even if Loaded
        /// fires again.
        /// </summary>
        private bool _init_loaded;
        /// <summary>
        /// When set, the strip shrinks to the output jack alone; this needs b_jack_en, since
        /// _b_jack is used.
        /// </summary>
        public bool _hide_control;
        public bool _center_right;
        /// <summary>
        /// Holds the same widgets added to controls_container, so the set_* methods can find them
        /// by type.
        /// </summary>
        public List<WpfApp3.channel_def_control> _controls = new List<WpfApp3.channel_def_control>();

        // Optional properties // psuedo param overloading usage
        public bool hasOutAtten;
        /// <summary>
        /// Each optional property has a has flag plus id, value, instance and channel fields; these
        /// must be set before the first Loaded for the property to get a widget.
        /// </summary>
        public ushort _outatten_prop_id = 0;
        public ushort _outatten_val = 0;
        public ushort _outatten_instance = 0;
        public ushort _outatten_chan = 0;
        public bool hasPolarity;
        public ushort _polarity_prop_id = 0;
        public ushort _polarity_val = 0;
        public ushort _polarity_instance = 0;
        public ushort _polarity_chan = 0;
        public bool hasFilter;
        public ushort _filter_prop_id = 0;
        public ushort _filter_val = 0;
        public ushort _filter_instance = 0;
        public ushort _filter_chan = 0;
        public bool hasGain;
        public ushort _gain_prop_id = 0;
        public ushort _gain_val = 0;
        public ushort _gain_instance = 0;
        public ushort _gain_chan = 0;
        public bool hasPhantom;
        public ushort _phantom_prop_id = 0;
        public ushort _phantom_val = 0;
        public ushort _phantom_instance = 0;
        public ushort _phantom_chan = 0;
        public bool hasLimiter;
        public ushort _limiter_prop_id = 0;
        public ushort _limiter_val = 0;
        public ushort _limiter_instance = 0;
        public ushort _limiter_chan = 0;
        public bool hasMXLevel;
        /// <summary>
        /// Current mixer input level, kept within 0 to 64 by set_mx_level.
        /// </summary>
        public ushort _MXLevel = 0;
        public ushort _mx_prop_id = 0;
        public ushort _mixer_instance = 0;
        public ushort _mixer_chan = 0;
        public bool hasLevel;
        public ushort _level_val = 0;
        public ushort _level_instance = 0;
        public ushort _level_chan = 0;
        public Channel_def(string identifier,
                            RemoteUnit r,
                            bool a_jack_en,
                            bool b_jack_en,
                            bool hide_control,
                            Channel_block parent_block)
        {
            // Must run first so Channel_def_canvas and controls_container exist.
            InitializeComponent();
            _identifier = identifier;
            _parent_block = parent_block;
            _hide_control = hide_control;
            _r = r;
            Channel_def_canvas.Width = this.Width;
            if (a_jack_en)
            {
                _a_jack_en = true;
                // Input jack at the strip's top-left; the controls shift right by 20 to clear it.
                _a_jack = new Channel_jack(identifier + "_a_jack", 1, 0, this);

                Canvas.SetLeft(controls_container, 20);

                Channel_def_canvas.Children.Add(_a_jack);
                Canvas.SetLeft(_a_jack, 0);
                Canvas.SetTop(_a_jack, 0);
            }
            if (b_jack_en)
            {
                _b_jack_en = true;
                _b_jack = new Channel_jack(identifier + "_b_jack", 0, 1, this);
                Channel_def_canvas.Children.Add(_b_jack);
                // Output jack at the parent block's right edge. When both jacks are enabled this
                // block runs second, so the controls end up at left 0.
                Canvas.SetLeft(_b_jack, _parent_block.Width - (_b_jack.Width));
                Canvas.SetTop(_b_jack, 0);

                Canvas.SetLeft(controls_container, 0);
            }
            // Example: a 30-wide output jack makes the whole strip 30 wide, with the jack at left
            // 0.
            if (_hide_control)
            {
                Channel_def_canvas.Width = _b_jack.Width;
                this.Width = _b_jack.Width;
                Canvas.SetLeft(_b_jack, 0);
            }
        }
        public void _init_controls()
        {
            // Runs on every call, before the once-only guard, and also moves the strip to the
            // parent's right edge. Example: a parent 200 wide and a strip 30 wide give left 170.
            if (_hide_control)
            {
                Channel_def_canvas.Width = _b_jack.Width;
                this.Width = _b_jack.Width;
                Canvas.SetLeft(_b_jack, 0);
                Canvas.SetLeft(this, _parent_block.Width - this.Width);
            }

            if (_init_loaded == true)
            {
                return;
            }
            _init_loaded = true;
            // Widgets are added in a fixed order: Phantom, Comp_Lim, Polarity, OutAtten, Gain,
            // Filter, MX_Input, Level. The first argument is the widget type that the set_*
            // methods match against.
            if (hasPhantom)
            {

                channel_def_control c = new channel_def_control("Phantom",
                                                                this,
                                                                _phantom_prop_id,
                                                                _phantom_instance,
                                                                _phantom_chan);
                c._prop_ctl_set_cmd = _phantom_set_cmd;
                controls_container.Children.Add(c);
                _controls.Add(c);
            }
            if (hasLimiter)
            {
                channel_def_control c = new channel_def_control("Comp_Lim",
                                                                this,
                                                                _limiter_prop_id,
                                                                _limiter_instance,
                                                                _limiter_chan);
                c._prop_ctl_set_cmd = _limiter_set_cmd;
                controls_container.Children.Add(c);
                _controls.Add(c);
            }
            if (hasPolarity)
            {
                channel_def_control c = new channel_def_control("Polarity",
                                                                this,
                                                                _polarity_prop_id,
                                                                _polarity_instance,
                                                                _polarity_chan);
                c._prop_ctl_set_cmd = _polarity_set_cmd;
                controls_container.Children.Add(c);
                _controls.Add(c);
            }
            if (hasOutAtten)
            {
                channel_def_control c = new channel_def_control("OutAtten",
                                                               this,
                                                               _outatten_prop_id,
                                                               _outatten_instance,
                                                               _outatten_chan);
                c._prop_ctl_set_cmd = _outatten_set_cmd;
                controls_container.Children.Add(c);
                _controls.Add(c);
            }
            if (hasGain)
            {
                channel_def_control c = new channel_def_control("Gain",
                                                               this,
                                                               _gain_prop_id,
                                                               _gain_instance,
                                                               _gain_chan);
                c._prop_ctl_set_cmd = _gain_set_cmd;
                controls_container.Children.Add(c);
                _controls.Add(c);
            }
            if (hasFilter)
            {
                channel_def_control c = new channel_def_control("Filter",
                                                                this,
                                                                _filter_prop_id,
                                                                _filter_instance,
                                                                _filter_chan);
                controls_container.Children.Add(c);
                _controls.Add(c);
            }
            if (hasMXLevel) 
            { 
                channel_def_control c = new channel_def_control("MX_Input",
                                                                this,
                                                                _mx_prop_id,
                                                                _mixer_instance,
                                                                _mixer_chan);
                controls_container.Children.Add(c);
                _controls.Add(c);
            }
            if (hasLevel)
            {
                channel_def_control c = new channel_def_control("Level",
                                                                this,
                                                                _level_prop_id,
                                                                _level_instance,
                                                                _level_chan);

                c._prop_ctl_set_cmd = _level_set_cmd;
                controls_container.Children.Add(c);
                _controls.Add(c);
            }
        }
        public Channel_jack b_getJack(int index)
        {
            // Reads from the OUT_chans panel, not from _b_jack; an index out of range or a child
            // that is not a Channel_jack throws.
            return (Channel_jack)OUT_chans.Children[index];
        }
        public Channel_jack a_getJack(int index)
        {
            // Same lookup in the IN_chans panel.
            return (Channel_jack)IN_chans.Children[index];
        }

        public void set_level(UInt16 _lv)
        {
            if (hasLevel == true)
            {
                // A ushort is never below 0, so only values above 64 matter, and they reset to 0.
                // Example: 70 becomes 0.
                if (_lv < 0 || _lv > 64)
                {
                    _lv = 0;
                }
                _level_val = _lv;
            }

            // This loop runs even when hasLevel is false, and then the value is unchecked; it only
            // reaches widgets created while the flag was set.
            foreach (channel_def_control c in _controls)
            {
                if (c._widget_type == "Level")
                {
                    c._set_property_value(_lv.ToString());
                }
            }
        }
        public void set_mx_level(UInt16 _mx)
        {
            if (hasMXLevel == true)
            {
                if (_mx < 0 || _mx > 64)
                {
                    // Unlike set_level, an out-of-range value clamps to the maximum: 100 becomes
                    // 64.
                    _mx = 64;
                }
                _MXLevel = _mx;
            }

            foreach (channel_def_control c in _controls)
            {
                if (c._widget_type == "MX_Input")
                {
                    c._set_property_value(_mx.ToString());
                }
            }
        }
        public void set_oa_level(UInt16 _oa)
        {
            if (hasOutAtten == true)
            {
                // Only 0 and 1 are kept; anything else becomes 0.
                if (_oa < 0 || _oa > 1)
                {
                    _oa = 0;
                }
                _outatten_val = _oa;
            }
            foreach (channel_def_control c in _controls)
            {
                if (c._widget_type == "OutAtten")
                {
                    c._set_property_value(_oa.ToString());
                }
            }
        }
        public void set_ga_level(UInt16 _ga)
        {
            if (hasGain == true)
            {
            // Values above 20 reset to 0. Example: 25 becomes 0, while 20 stays.
            if (_ga < 0 || _ga > 20)
            {
                _ga = 0;
            }
                _gain_val = _ga;
            }
            foreach (channel_def_control c in _controls)
            {
                if (c._widget_type == "Gain")
                {
                    c._set_property_value(_ga.ToString());
                }
            }
        }
        public void set_ph_level(UInt16 _ph)
        {
            if (hasPhantom == true)
            {
                // Any value other than 0 or 1 becomes 0.
                if (_ph < 0 || _ph > 1)
                {
                    _ph = 0;
                }
                _phantom_val = _ph;
            }

            foreach (channel_def_control c in _controls)
            {
                if (c._widget_type == "Phantom")
                {
                    // Each widget receives the value as decimal text.
                    c._set_property_value(_ph.ToString());
                }
            }
        }
        public void set_inv_level(UInt16 _inv)
        {
            if (hasPolarity == true)
            {
                // Out-of-range polarity becomes 0.
                if(_inv < 0 || _inv > 1)
                {
                    _inv = 0;
                }
                _polarity_val = _inv;
            }
            foreach (channel_def_control c in _controls)
            {
                if (c._widget_type == "Polarity")
                {
                    c._set_property_value(_inv.ToString());
                }
            }
        }
        public void set_lim_level(UInt16 _lim)
        {
            if (hasLimiter == true)
            {
                // Out-of-range limiter values become 0.
                if(_lim < 0  || _lim > 1)
                {
                    _lim = 0;
                }
                _limiter_val = _lim;
            }

            foreach (channel_def_control c in _controls)
            {
                if (c._widget_type == "Comp_Lim")
                {
                    c._set_property_value(_lim.ToString());
                }
            }
        }
        private void onLoaded(object sender, RoutedEventArgs e)
        {
            // Widgets are built here rather than in the constructor, because the has* flags and
            // ids are not constructor arguments and are set on the instance afterwards.
            _init_controls();
        }
    }
}
