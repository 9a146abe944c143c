/*
 * Builds and shows a routing diagram for one RemoteUnit: twelve channel blocks (four mixers, four
 * sources, four destinations) on the RURN_Config_Parent canvas, joined by patch cables, with cable
 * highlighting when a block is clicked. The constructor subscribes to seven RemoteUnit update
 * events, then builds the blocks with starting values read from the unit's arrays and places them
 * in three columns. Cables are created in UserControl_Loaded, after the blocks are already on the
 * canvas, and only while _patch is empty. Each update handler walks every channel definition of
 * every block and copies the matching array entry from the unit into it. The layout, patch and
 * handler code all reach blocks and channels by fixed list positions and array indexes, so these
 * must stay in step with init_blocks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace WpfApp3
{
    /// <summary>
    /// Interaction logic for Config_RURN22.xaml
    /// </summary>
    public partial class Config_RURN22 : UserControl
    {
        _app_graphics _g = new _app_graphics();
        /// <summary>
        /// Order is fixed: 0–3 are MX 1–4, 4–5 Dante RX 1–2, 6–7 M/L Input 1–2, 8–9 Dante TX 1–2,
        /// 10–11 M/L Out 1–2; draw_blocks and init_patch_cables index this list by position.
        /// </summary>
        private List<Channel_block> _blocks = new List<Channel_block>();
        /// <summary>
        /// Filled by init_patch_cables in a fixed order: 0–3 feed MX 1, 4–7 join mixer outputs to
        /// destinations, 8–19 feed MX 2, MX 3 and MX 4 in groups of four.
        /// </summary>
        private List<Channel_patch_cable> _patch = new List<Channel_patch_cable>();
        /// <summary>
        /// Unit whose arrays give every channel its starting value and whose events trigger the
        /// refresh handlers below.
        /// </summary>
        private RemoteUnit _r;

        /// <summary>
        /// Handlers are attached before the blocks exist; an event raised in between finds _blocks
        /// empty, so the handler loops do nothing. init_blocks must run before draw_blocks, which
        /// reads _blocks[0] to _blocks[11].
        /// </summary>
        public Config_RURN22(RemoteUnit r)
        {
            InitializeComponent();
            _r = r;
            _r.mixerLevelsUpdated += mx_updated;
            _r.phantomsUpdated += ph_updated;
            _r.limitersUpdated += lim_updated;
            _r.invertersUpdated += inv_updated;
            _r.outAttensUpdated += oa_updated;
            _r.gainsUpdated += ga_updated;
            _r.levelsUpdated += lv_updated;

            init_blocks();
            draw_blocks();

        }

        /// <summary>
        /// Refreshes every channel that has a mixer level from the unit's two-dimensional _mix
        /// array, indexed by the mixer instance and channel set in init_blocks; for example
        /// mx_3_in_2 (instance 2, channel 1) reads _mix[2, 1].
        /// </summary>
        private void mx_updated(object sender, EventArgs e)
        {
            foreach (Channel_block blk in _blocks)
            {
                foreach (Channel_def chan_def in blk._channel_defs)
                {
                    if (chan_def.hasMXLevel)
                    {
                        chan_def.set_mx_level((ushort)_r._mix[chan_def._mixer_instance, chan_def._mixer_chan]);
                    }
                }
            }
        }

        /// <summary>
        /// Refreshes output levels from _l; init_blocks gives Dante TX 1, Dante TX 2, M/L Out 1 and
        /// M/L Out 2 level channels 0 to 3, the same indexes used for their starting values.
        /// </summary>
        private void lv_updated(object sender, EventArgs e)
        {
            foreach (Channel_block blk in _blocks)
            {
                foreach (Channel_def chan_def in blk._channel_defs)
                {
                    if (chan_def.hasLevel)
                    {
                        chan_def.set_level((ushort)_r._l[chan_def._level_chan]);
                    }
                }
            }
        }

        /// <summary>
        /// Refreshes output attenuation from _oa; only M/L Out 1 and 2 have it, at channels 0 and
        /// 1.
        /// </summary>
        private void oa_updated(object sender, EventArgs e)
        {
            foreach (Channel_block blk in _blocks)
            {
                foreach (Channel_def chan_def in blk._channel_defs)
                {
                    if (chan_def.hasOutAtten)
                    {
                        chan_def.set_oa_level((ushort)_r._oa[chan_def._outatten_chan]);
                    }
                }
            }
        }

        /// <summary>
        /// Refreshes input gain from _g; only M/L Input 1 and 2 have it, at channels 0 and 1.
        /// </summary>
        private void ga_updated(object sender, EventArgs e)
        {
            foreach (Channel_block blk in _blocks)
            {
                foreach (Channel_def chan_def in blk._channel_defs)
                {
                    if (chan_def.hasGain)
                    {
                        chan_def.set_ga_level((ushort)_r._g[chan_def._gain_chan]);
                    }
                }
            }
        }

        /// <summary>
        /// Refreshes phantom settings from _p, indexed by _phantom_chan (0 or 1 for the two M/L
        /// inputs).
        /// </summary>
        private void ph_updated(object sender, EventArgs e)
        {
            foreach (Channel_block blk in _blocks)
            {
                foreach (Channel_def chan_def in blk._channel_defs)
                {
                    if (chan_def.hasPhantom)
                    {
                        chan_def.set_ph_level((ushort)_r._p[chan_def._phantom_chan]);
                    }
                }
            }
        }

        /// <summary>
        /// Refreshes limiter settings from _limiter, indexed by _limiter_chan (0 or 1 for the two
        /// M/L inputs).
        /// </summary>
        private void lim_updated(object sender, EventArgs e)
        {
            foreach (Channel_block blk in _blocks)
            {
                foreach (Channel_def chan_def in blk._channel_defs)
                {
                    if (chan_def.hasLimiter)
                    {
                        chan_def.set_lim_level((ushort)_r._limiter[chan_def._limiter_chan]);
                    }
                }
            }
        }

        /// <summary>
        /// Refreshes polarity from _inverter, indexed by _polarity_chan (0 or 1 for the two M/L
        /// outputs).
        /// </summary>
        private void inv_updated(object sender, EventArgs e)
        {
            foreach (Channel_block blk in _blocks)
            {
                foreach (Channel_def chan_def in blk._channel_defs)
                {
                    if (chan_def.hasPolarity)
                    {
                        chan_def.set_inv_level((ushort)_r._inverter[chan_def._polarity_chan]);
                    }
                }
            }
        }        

        /// <summary>
        /// Creates and draws twenty cables on RURN_Config_Parent, relying on the positions of
        /// _blocks set by init_blocks. Each group draws by absolute _patch index, so this must run
        /// on an empty _patch; UserControl_Loaded keeps to that by calling it only when the count
        /// is zero.
        /// </summary>
        public void init_patch_cables()
        {
            // Sources 4 to 7 (Dante RX 1, Dante RX 2, M/L Input 1, M/L Input 2) go to numbers 0 to
            // 3 on MX 1, matching its four input definitions in order.
            _patch.Add(new Channel_patch_cable(_blocks[4], 0, _blocks[0], 0, RURN_Config_Parent));
            _patch.Add(new Channel_patch_cable(_blocks[5], 0, _blocks[0], 1, RURN_Config_Parent));
            _patch.Add(new Channel_patch_cable(_blocks[6], 0, _blocks[0], 2, RURN_Config_Parent));
            _patch.Add(new Channel_patch_cable(_blocks[7], 0, _blocks[0], 3, RURN_Config_Parent));
            _patch[0].drawRoute(); _patch[1].drawRoute(); _patch[2].drawRoute(); _patch[3].drawRoute();

            // Each mixer feeds one destination: MX 1 to Dante TX 1, MX 2 to Dante TX 2, MX 3 to
            // M/L Out 1, MX 4 to M/L Out 2.
            _patch.Add(new Channel_patch_cable(_blocks[0], 0, _blocks[8], 0, RURN_Config_Parent));
            _patch.Add(new Channel_patch_cable(_blocks[1], 0, _blocks[9], 0, RURN_Config_Parent));
            _patch.Add(new Channel_patch_cable(_blocks[2], 0, _blocks[10], 0, RURN_Config_Parent));
            _patch.Add(new Channel_patch_cable(_blocks[3], 0, _blocks[11], 0, RURN_Config_Parent));
            _patch[4].drawRoute(); _patch[5].drawRoute(); _patch[6].drawRoute(); _patch[7].drawRoute();

            // The same four sources are patched into MX 2, MX 3 and MX 4 in the same order as for
            // MX 1.
            _patch.Add(new Channel_patch_cable(_blocks[4], 0, _blocks[1], 0, RURN_Config_Parent));
            _patch.Add(new Channel_patch_cable(_blocks[5], 0, _blocks[1], 1, RURN_Config_Parent));
            _patch.Add(new Channel_patch_cable(_blocks[6], 0, _blocks[1], 2, RURN_Config_Parent));
            _patch.Add(new Channel_patch_cable(_blocks[7], 0, _blocks[1], 3, RURN_Config_Parent));
            _patch[8].drawRoute(); _patch[9].drawRoute(); _patch[10].drawRoute(); _patch[11].drawRoute();

            _patch.Add(new Channel_patch_cable(_blocks[4], 0, _blocks[2], 0, RURN_Config_Parent));
            _patch.Add(new Channel_patch_cable(_blocks[5], 0, _blocks[2], 1, RURN_Config_Parent));
            _patch.Add(new Channel_patch_cable(_blocks[6], 0, _blocks[2], 2, RURN_Config_Parent));
            _patch.Add(new Channel_patch_cable(_blocks[7], 0, _blocks[2], 3, RURN_Config_Parent));
            _patch[12].drawRoute(); _patch[13].drawRoute(); _patch[14].drawRoute(); _patch[15].drawRoute();

            _patch.Add(new Channel_patch_cable(_blocks[4], 0, _blocks[3], 0, RURN_Config_Parent));
            _patch.Add(new Channel_patch_cable(_blocks[5], 0, _blocks[3], 1, RURN_Config_Parent));
            _patch.Add(new Channel_patch_cable(_blocks[6], 0, _blocks[3], 2, RURN_Config_Parent));
            _patch.Add(new Channel_patch_cable(_blocks[7], 0, _blocks[3], 3, RURN_Config_Parent));
            _patch[16].drawRoute(); _patch[17].drawRoute(); _patch[18].drawRoute(); _patch[19].drawRoute();
        }

        /// <summary>
        /// Builds the twelve blocks in the order the rest of the class indexes them. Each mixer
        /// gets four input definitions carrying a mixer level (property id 1056) plus one output
        /// definition; the other blocks get a single definition whose features are switched on by
        /// the has* flags. Starting values are read from the unit here with the same indexes the
        /// update handlers use later.
        /// </summary>
        public void init_blocks()
        {
            //MIXER BLOCKS
            _blocks.Add(new Channel_block("MX 1")); _blocks[0].Height = 140; _blocks[0].Width = 135;
            // The _mix index pair equals _mixer_instance and _mixer_chan, so mx_updated later
            // reads the same cell; changing one without the other would show a starting value from
            // a different cell.
            _blocks[0].Channel_def_add(new Channel_def("mx_1_in_1", _r, true, false, false, _blocks[0]) { hasMXLevel = true, _MXLevel = (ushort)_r._mix[0, 0] , _mx_prop_id = 1056, _mixer_instance = 0, _mixer_chan = 0 });
            _blocks[0].Channel_def_add(new Channel_def("mx_1_in_2", _r, true, false, false, _blocks[0]) { hasMXLevel = true, _MXLevel = (ushort)_r._mix[0, 1], _mx_prop_id = 1056, _mixer_instance = 0, _mixer_chan = 1  });
            _blocks[0].Channel_def_add(new Channel_def("mx_1_in_3", _r, true, false, false, _blocks[0]) { hasMXLevel = true, _MXLevel = (ushort)_r._mix[0, 2], _mx_prop_id = 1056, _mixer_instance = 0, _mixer_chan = 2 });
            _blocks[0].Channel_def_add(new Channel_def("mx_1_in_4", _r, true, false, false, _blocks[0]) { hasMXLevel = true, _MXLevel = (ushort)_r._mix[0, 3], _mx_prop_id = 1056, _mixer_instance = 0, _mixer_chan = 3  });
            _blocks[0].Channel_def_add(new Channel_def("mx_1_out_1", _r, false, true, true, _blocks[0]) { _center_right = true });

            _blocks.Add(new Channel_block("MX 2")); _blocks[1].Height = 140; _blocks[1].Width = 135;
            _blocks[1].Channel_def_add(new Channel_def("mx_2_in_1", _r, true, false, false, _blocks[1]) { hasMXLevel = true, _MXLevel = (ushort)_r._mix[1, 0], _mx_prop_id = 1056, _mixer_instance = 1, _mixer_chan = 0 });
            _blocks[1].Channel_def_add(new Channel_def("mx_2_in_2", _r, true, false, false, _blocks[1]) { hasMXLevel = true, _MXLevel = (ushort)_r._mix[1, 1], _mx_prop_id = 1056, _mixer_instance = 1, _mixer_chan = 1 });
            _blocks[1].Channel_def_add(new Channel_def("mx_2_in_3", _r, true, false, false, _blocks[1]) { hasMXLevel = true, _MXLevel = (ushort)_r._mix[1, 2], _mx_prop_id = 1056, _mixer_instance = 1, _mixer_chan = 2 });
            _blocks[1].Channel_def_add(new Channel_def("mx_2_in_4", _r, true, false, false, _blocks[1]) { hasMXLevel = true, _MXLevel = (ushort)_r._mix[1, 3], _mx_prop_id = 1056, _mixer_instance = 1, _mixer_chan = 3 });
            _blocks[1].Channel_def_add(new Channel_def("mx_2_out_1", _r, false, true, true, _blocks[1]));

            _blocks.Add(new Channel_block("MX 3")); _blocks[2].Height = 140; _blocks[2].Width = 135;
            _blocks[2].Channel_def_add(new Channel_def("mx_3_in_1", _r, true, false, false, _blocks[2]) { hasMXLevel = true, _MXLevel = (ushort)_r._mix[2, 0], _mx_prop_id = 1056, _mixer_instance = 2, _mixer_chan = 0 });
            _blocks[2].Channel_def_add(new Channel_def("mx_3_in_2", _r, true, false, false, _blocks[2]) { hasMXLevel = true, _MXLevel = (ushort)_r._mix[2, 1], _mx_prop_id = 1056, _mixer_instance = 2, _mixer_chan = 1 });
            _blocks[2].Channel_def_add(new Channel_def("mx_3_in_3", _r, true, false, false, _blocks[2]) { hasMXLevel = true, _MXLevel = (ushort)_r._mix[2, 2], _mx_prop_id = 1056, _mixer_instance = 2, _mixer_chan = 2 });
            _blocks[2].Channel_def_add(new Channel_def("mx_3_in_4", _r, true, false, false, _blocks[2]) { hasMXLevel = true, _MXLevel = (ushort)_r._mix[2, 3], _mx_prop_id = 1056, _mixer_instance = 2, _mixer_chan = 3 });
            _blocks[2].Channel_def_add(new Channel_def("mx_3_out_1", _r, false, true, true, _blocks[2]));

            _blocks.Add(new Channel_block("MX 4")); _blocks[3].Height = 140; _blocks[3].Width = 135;
            _blocks[3].Channel_def_add(new Channel_def("mx_4_in_1", _r, true, false, false, _blocks[3]) { hasMXLevel = true, _MXLevel = (ushort)_r._mix[3, 0], _mx_prop_id = 1056, _mixer_instance = 3, _mixer_chan = 0 });
            _blocks[3].Channel_def_add(new Channel_def("mx_4_in_2", _r, true, false, false, _blocks[3]) { hasMXLevel = true, _MXLevel = (ushort)_r._mix[3, 1], _mx_prop_id = 1056, _mixer_instance = 3, _mixer_chan = 1 });
            _blocks[3].Channel_def_add(new Channel_def("mx_4_in_3", _r, true, false, false, _blocks[3]) { hasMXLevel = true, _MXLevel = (ushort)_r._mix[3, 2], _mx_prop_id = 1056, _mixer_instance = 3, _mixer_chan = 2 });
            _blocks[3].Channel_def_add(new Channel_def("mx_4_in_4", _r, true, false, false, _blocks[3]) { hasMXLevel = true, _MXLevel = (ushort)_r._mix[3, 3], _mx_prop_id = 1056, _mixer_instance = 3, _mixer_chan = 3 });
            _blocks[3].Channel_def_add(new Channel_def("mx_4_out_1", _r, false, true, true, _blocks[3]));


            //DANTE AND TO/FROM LA BLOCKS
            _blocks.Add(new Channel_block("Dante RX 1")); _blocks[4].Height = 75; _blocks[4].Width = 225;
            // The two Dante RX sources carry only a filter, instances 0 and 1.
            _blocks[4].Channel_def_add(new Channel_def("ch_1_in_1", _r, false, true, false, _blocks[4]) { hasFilter = true, _filter_instance = 0 });

            _blocks.Add(new Channel_block("Dante RX 2")); _blocks[5].Height = 75; _blocks[5].Width = 225;
            _blocks[5].Channel_def_add(new Channel_def("ch_2_in_1", _r, false, true, false, _blocks[5]) { hasFilter = true, _filter_instance = 1 });

            _blocks.Add(new Channel_block("M/L Input 1")); _blocks[6].Height = 75; _blocks[6].Width = 225;
            // Both M/L inputs share instance 0 and the same command and property ids, and differ
            // only in the channel index (0 here, 1 for input 2) used to read _p, _g and _limiter.
            _blocks[6].Channel_def_add(new Channel_def("ch_3_in_1", _r, false, true, false, _blocks[6]) {  hasPhantom = true, _phantom_set_cmd = 772, _phantom_prop_id = 1039, _phantom_chan = 0, _phantom_val = (ushort)_r._p[0], _phantom_instance = 0,
                                                                                                                        hasGain = true, _gain_instance = 0, _gain_set_cmd = 770, _gain_prop_id = 1034, _gain_chan = 0, _gain_val = (ushort)_r._g[0],
                                                                                                                        hasLimiter = true, _limiter_set_cmd = 778, _limiter_prop_id = 1072, _limiter_chan = 0, _limiter_val = (ushort)_r._limiter[0], _limiter_instance = 0,
                                                                                                                        hasFilter = true, _filter_instance = 2
                            });

            _blocks.Add(new Channel_block("M/L Input 2")); _blocks[7].Height = 75; _blocks[7].Width = 225;
            _blocks[7].Channel_def_add(new Channel_def("ch_4_in_1", _r, false, true, false, _blocks[7]) { hasPhantom = true, _phantom_set_cmd = 772, _phantom_prop_id = 1039, _phantom_chan = 1, _phantom_val = (ushort)_r._p[1], _phantom_instance = 0,
                                                                                                                 hasGain = true, _gain_instance = 0, _gain_set_cmd = 770, _gain_prop_id = 1034, _gain_chan = 1, _gain_val = (ushort)_r._g[1],
                                                                                                                 hasLimiter = true, _limiter_set_cmd = 778, _limiter_prop_id = 1072, _limiter_chan = 1, _limiter_val = (ushort)_r._limiter[1], _limiter_instance = 0,
                                                                                                                 hasFilter = true, _filter_instance = 3
                            });



            _blocks.Add(new Channel_block("Dante TX 1")); _blocks[8].Height = 75; _blocks[8].Width = 225;
            // Filter instances on the destination side are 4, 7, 10 and 13, not consecutive, so
            // each value has to be kept exactly as written.
            _blocks[8].Channel_def_add(new Channel_def("ch_1_out_1", _r, true, false, false, _blocks[8])   { hasLevel = true, _level_instance = 0, _level_chan = 0, _level_val = (ushort)_r._l[0],
                                                                                                            hasFilter = true, _filter_instance = 4 });

            _blocks.Add(new Channel_block("Dante TX 2")); _blocks[9].Height = 75; _blocks[9].Width = 225;
            _blocks[9].Channel_def_add(new Channel_def("ch_2_out_1", _r, true, false, false, _blocks[9])    { hasLevel = true, _level_instance = 0, _level_chan = 1, _level_val = (ushort)_r._l[1],
                                                                                                            hasFilter = true, _filter_instance = 7 });

            _blocks.Add(new Channel_block("M/L Out 1")); _blocks[10].Height = 75; _blocks[10].Width = 225;
            // The M/L outputs also carry polarity and output attenuation, using channel 0 here and
            // 1 for M/L Out 2, read from _inverter and _oa.
            _blocks[10].Channel_def_add(new Channel_def("ch_3_out_1", _r, true, false, false, _blocks[10])  { hasLevel = true, _level_instance = 0, _level_chan = 2, _level_val = (ushort)_r._l[2],
                                                                                                            hasFilter = true, _filter_instance = 10,
                                                                                                            hasPolarity = true, _polarity_set_cmd = 780, _polarity_prop_id = 1088, _polarity_chan = 0, _polarity_val = (ushort)_r._inverter[0], _polarity_instance = 0,
                                                                                                            hasOutAtten = true, _outatten_set_cmd = 774, _outatten_prop_id = 1029, _outatten_chan = 0, _outatten_val = (ushort)_r._oa[0], _outatten_instance = 0 });

            _blocks.Add(new Channel_block("M/L Out 2")); _blocks[11].Height = 75; _blocks[11].Width = 225;
            _blocks[11].Channel_def_add(new Channel_def("ch_4_out_1", _r, true, false, false, _blocks[11])  { hasLevel = true, _level_instance = 0, _level_chan = 3, _level_val = (ushort)_r._l[3],
                                                                                                            hasFilter = true, _filter_instance = 13,
                                                                                                            hasPolarity = true, _polarity_set_cmd = 780, _polarity_prop_id = 1088, _polarity_chan = 1, _polarity_val = (ushort)_r._inverter[1], _polarity_instance = 0,
                                                                                                            hasOutAtten = true, _outatten_set_cmd = 774, _outatten_prop_id = 1029, _outatten_chan = 1, _outatten_val = (ushort)_r._oa[1], _outatten_instance = 0 });
        }

        /// <summary>
        /// Places the blocks in three columns: mixers at x 450, sources at x 75, destinations at x
        /// 650, and attaches channel_block_click to each. The vertical step is the block's channel
        /// count times a spacing, so it grows if definitions are added.
        /// </summary>
        public void draw_blocks()
        {
            int _this_height;
            for (int i = 0; i < 4; i++)
            {
                RURN_Config_Parent.Children.Add(_blocks[i]);
                _this_height = _blocks[i]._channel_defs.Count;
                Canvas.SetLeft(_blocks[i], 450);
                // Mixers have five definitions, so the step is 5 * 35 = 175 and the tops are 50,
                // 225, 400 and 575, leaving 35 between blocks of height 140.
                Canvas.SetTop(_blocks[i], 50 + (i * (_this_height * 35)));
                _blocks[i].MouseLeftButtonDown += channel_block_click;
            }
            for (int i = 4; i < 8; i++)
            {
                RURN_Config_Parent.Children.Add(_blocks[i]);
                _this_height = _blocks[i]._channel_defs.Count;
                Canvas.SetLeft(_blocks[i], 75);
                // One definition each gives a step of 160, so the tops are 50, 210, 370 and 530
                // for blocks of height 75; destinations use the same rows.
                Canvas.SetTop(_blocks[i], 50 + ((i - 4) * (_this_height * 160)));
                _blocks[i].MouseLeftButtonDown += channel_block_click;
            }
            for (int i = 8; i < 12; i++)
            {
                RURN_Config_Parent.Children.Add(_blocks[i]);
                _this_height = _blocks[i]._channel_defs.Count;
                Canvas.SetLeft(_blocks[i], 650);
                Canvas.SetTop(_blocks[i], 50 + ((i - 8) * (_this_height * 160)));
                _blocks[i].MouseLeftButtonDown += channel_block_click;
            }
        }

        /// <summary>
        /// Resets all blocks and cables, then shows only the cables joined to the clicked block.
        /// draw_blocks attaches this handler to each block, so sender is expected to be a
        /// Channel_block.
        /// </summary>
        private void channel_block_click(object sender, MouseButtonEventArgs e)
        {
            // The deselect dash pattern is 4 on, 4 off, applied to every cable when it is hidden.
            DoubleCollection _deselect_stroke = new DoubleCollection() { 4, 4 };
            DoubleCollection _select_stroke = new DoubleCollection();
            _select_stroke.Add(2); _select_stroke.Add(2); _select_stroke.Add(1);

            //Deselect all other blocks . . . 
            foreach (Channel_block blk in RURN_Config_Parent.Children.OfType<Channel_block>())
            {
                // Every Channel_block on the canvas gets the Grey1 background, including the
                // clicked one, which is recoloured at the end.
                blk.Channel_block_canvas.Background = new SolidColorBrush((Color)Application.Current.Resources["Grey1"]);
            }

            //Deselect all other cables . . . 
            foreach (System.Windows.Shapes.Path cable in RURN_Config_Parent.Children.OfType<System.Windows.Shapes.Path>())
            {
                cable.Stroke = new SolidColorBrush((Color)Application.Current.Resources["White1"]);
                cable.StrokeDashArray = _deselect_stroke;
                // Zero thickness hides every Path on the canvas until the loop below restyles the
                // cables that belong to the clicked block.
                cable.StrokeThickness = 0;
            }

            //Loop cables that have this Channel_block chan_def . . . 
            foreach (Channel_def chan_def in (sender as Channel_block).Channel_block_canvas.Children.OfType<Channel_def>())
            {
                foreach (Channel_patch_cable cable in _patch)
                {
                    if (cable._a_jack == chan_def._a_jack)
                    {
                        // Mixer channel colour depends on the level: below 40 the cable is green
                        // and 4 thick, otherwise black and 2 thick; for example a level of 30
                        // gives green, 40 gives black. Non-mixer jacks are panel_shade_1 and 2
                        // thick.
                        if (cable._a_jack._parent_def.hasMXLevel)
                        {
                            if (cable._a_jack._parent_def._MXLevel < 40)
                            {
                                cable.path.Stroke = (SolidColorBrush)Application.Current.Resources["GreenButtonBrush"];
                                cable.path.StrokeThickness = 4;
                            }
                            else
                            {
                                cable.path.Stroke = (SolidColorBrush)Application.Current.Resources["BlackButtonBrush"];
                                cable.path.StrokeThickness = 2;
                            }
                        }
                        else
                        {
                            cable.path.Stroke = new SolidColorBrush((Color)Application.Current.Resources["panel_shade_1"]);
                            cable.path.StrokeThickness = 2;
                        }
                        
                        // A null dash array draws the matched cable solid instead of the dashed
                        // deselect pattern.
                        cable.path.StrokeDashArray = null;


                    }

                    // Checked after the a-side, so a cable matching on both sides ends up with the
                    // style chosen from its b-side jack.
                    if (cable._b_jack == chan_def._b_jack)
                    {
                        if (cable._b_jack._parent_def.hasMXLevel)
                        {
                            if (cable._b_jack._parent_def._MXLevel < 40)
                            {
                                cable.path.Stroke = (SolidColorBrush)Application.Current.Resources["GreenButtonBrush"];
                                cable.path.StrokeThickness = 4;
                            }
                            else
                            {
                                cable.path.Stroke = (SolidColorBrush)Application.Current.Resources["BlackButtonBrush"];
                                cable.path.StrokeThickness = 2;
                            }
                        }
                        else
                        {
                            cable.path.Stroke = new SolidColorBrush((Color)Application.Current.Resources["panel_shade_1"]);
                            cable.path.StrokeThickness = 2;
                        }

                        cable.path.StrokeDashArray = null;

                    }
                }
            }

            //Select this block . . .
                (sender as Channel_block).Channel_block_canvas.Background = new SolidColorBrush((Color)Application.Current.Resources["panel_shade_1"]);

        }

        /// <summary>
        /// Shows the given mixer name in a message box prefixed with "MX: ".
        /// </summary>
        public void mixer_select(string _mx)
        {
            MessageBox.Show("MX: " + _mx);
        }

        /// <summary>
        /// The guard keeps a repeated Loaded event from adding a second set of cables, and it also
        /// keeps the absolute indexes in init_patch_cables pointing at the new cables.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            if (_patch.Count == 0) init_patch_cables();
        }
    }

    /// <summary>
    /// Holds four points, in the same order drawBezier takes them.
    /// </summary>
    public class _mixer_path
    {
        public Point p0, p1, p2, p3;

        public _mixer_path(Point point0, Point point1, Point point2, Point point3)
        {
            p0 = point0;
            p1 = point1;
            p2 = point2;
            p3 = point3;
        }
    }

    public class _app_graphics
    {
        public _app_graphics()
        {
        
        }

        /// <summary>
        /// Draws one cubic Bezier curve that starts at point0, is shaped by point1 and point2, and
        /// ends at point3. The curve is a white Path, 2 thick, added to the given canvas.
        /// </summary>
        public void drawBezier(Point point0, Point point1, Point point2, Point point3, string name, Canvas _canvas)
        {
            System.Windows.Shapes.Path _Path = new System.Windows.Shapes.Path();

            BezierSegment bs = new BezierSegment()
            {
                Point1 = point1,
                Point2 = point2,
                Point3 = point3,
                IsStroked = true,
            };
            PathFigure pf = new PathFigure();
            pf.Segments.Add(bs);
            pf.StartPoint = point0;

            _Path.Visibility = Visibility.Visible;
            _Path.Stroke = Brushes.White;
            _Path.StrokeThickness = 2;
            _Path.Data = new PathGeometry(new PathFigure[] { pf });

            _canvas.Children.Add(_Path);
        }
    }
}
