/*
 * Builds the remote unit's configuration canvas and keeps it in step with the unit. The
 * constructor stores the unit, subscribes to its seven update events, creates twelve channel
 * blocks in a fixed order (indices 0–3 mixers with four inputs and one output each, 4–7
 * single-channel input blocks, 8–11 single-channel output blocks), then places them in three
 * columns on RURN_Config_Parent. The patch cables are created only at the first Loaded, since they
 * index into _blocks and need the blocks already on the canvas. Each update handler walks every
 * block's channel defs and copies the matching value out of the unit's arrays. Clicking a block
 * dims every block and cable, then highlights that block and the cables attached to its channels.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;

namespace WpfApp3
{
    /// <summary>
    /// Interaction logic for Config_RURN40.xaml
    /// </summary>
    public partial class Config_RURN40 : UserControl
    {
        /// <summary>
        /// The unit supplies the initial values read in init_blocks and the array values each
        /// update handler copies, so it must be set before init_blocks runs.
        /// </summary>
        RemoteUnit _r;
        _app_graphics _g = new _app_graphics();
        /// <summary>
        /// Block order is an invariant: draw_blocks and init_patch_cables address blocks by
        /// position (0–3 mixers, 4–7 inputs, 8–11 outputs), so inserting or reordering a block
        /// shifts every route and position.
        /// </summary>
        List<Channel_block> _blocks = new List<Channel_block>();
        /// <summary>
        /// Cables are drawn by their position in this list, so the order they are added decides
        /// which drawRoute call draws which cable; an empty list tells UserControl_Loaded that the
        /// cables have not been built yet.
        /// </summary>
        List<Channel_patch_cable> _patch = new List<Channel_patch_cable>();



        /// <summary>
        /// The order of steps matters: _r is assigned before init_blocks because each block's
        /// initial values are read from _r's arrays, and init_blocks must run before draw_blocks
        /// because draw_blocks adds exactly blocks 0 to 11.
        /// </summary>
        public Config_RURN40(RemoteUnit r)
        {
            InitializeComponent();
            _r = r;
            _r.mixerLevelsUpdated += this.mx_updated;
            _r.phantomsUpdated += this.ph_updated;
            _r.limitersUpdated += this.lim_updated;
            _r.invertersUpdated += this.inv_updated;
            _r.outAttensUpdated += this.oa_updated;
            _r.gainsUpdated += this.ga_updated;
            _r.levelsUpdated += this.lv_updated;
            init_blocks();
            draw_blocks();


        }

        /// <summary>
        /// Runs on the unit's mixer-level event; each mixer input def reads the value at
        /// [_mixer_instance, _mixer_chan], so MX 2 input 3 reads _mix[1, 2]. Defs without
        /// hasMXLevel are skipped, which leaves the input and output blocks untouched.
        /// </summary>
        void mx_updated(object sender, EventArgs e)
        {
            foreach(Channel_block b in _blocks)
            {
                foreach(Channel_def d in b._channel_defs)
                {
                    if (d.hasMXLevel)
                    {
                        d.set_mx_level((ushort)_r._mix[d._mixer_instance, d._mixer_chan]);
                    }
                }
            }
        }
        /// <summary>
        /// Only the output blocks (8–11) set hasLevel, so this touches exactly those four defs,
        /// reading _l at indices 0 to 3.
        /// </summary>
        void lv_updated(object sender, EventArgs e)
        {
            foreach (Channel_block b in _blocks)
            {
                foreach (Channel_def d in b._channel_defs)
                {
                    if (d.hasLevel)
                    {
                        d.set_level((ushort)_r._l[d._level_chan]);
                    }
                }
            }
        }
        /// <summary>
        /// No def built in init_blocks sets hasOutAtten, so with the current blocks this loop
        /// updates nothing; the check keeps defs without that flag from indexing _oa.
        /// </summary>
        void oa_updated(object sender, EventArgs e)
        {
            foreach (Channel_block b in _blocks)
            {
                foreach (Channel_def d in b._channel_defs)
                {
                    if (d.hasOutAtten)
                    {
                        d.set_oa_level((ushort)_r._oa[d._outatten_chan]);
                    }
                }
            }
        }
        /// <summary>
        /// Only the four input blocks set hasGain, so each reads _g at its own _gain_chan, 0 to 3
        /// in block order 4 to 7.
        /// </summary>
        void ga_updated(object sender, EventArgs e)
        {
            foreach (Channel_block b in _blocks)
            {
                foreach (Channel_def d in b._channel_defs)
                {
                    if (d.hasGain)
                    {
                        d.set_ga_level((ushort)_r._g[d._gain_chan]);
                    }
                }
            }
        }
        /// <summary>
        /// The input blocks carry _phantom_chan 0 to 3 in block order, so block 4 reads _p[0] and
        /// block 7 reads _p[3], whatever their def names say.
        /// </summary>
        void ph_updated(object sender, EventArgs e)
        {
            foreach (Channel_block b in _blocks)
            {
                foreach (Channel_def d in b._channel_defs)
                {
                    if (d.hasPhantom)
                    {
                        d.set_ph_level((ushort)_r._p[d._phantom_chan]);
                    }
                }
            }
        }
        /// <summary>
        /// Same pattern as the phantom handler: only blocks 4 to 7 have hasLimiter, reading
        /// _limiter at indices 0 to 3.
        /// </summary>
        void lim_updated(object sender, EventArgs e)
        {
            foreach (Channel_block b in _blocks)
            {
                foreach (Channel_def d in b._channel_defs)
                {
                    if (d.hasLimiter)
                    {
                        d.set_lim_level((ushort)_r._limiter[d._limiter_chan]);
                    }
                }
            }
        }
        /// <summary>
        /// No def built in init_blocks sets hasPolarity, so with the current blocks this handler
        /// updates nothing.
        /// </summary>
        void inv_updated(object sender, EventArgs e)
        {
            foreach (Channel_block b in _blocks)
            {
                foreach (Channel_def d in b._channel_defs)
                {
                    if (d.hasPolarity)
                    {
                        d.set_inv_level((ushort)_r._inverter[d._polarity_chan]);
                    }
                }
            }
        }
        /// <summary>
        /// Builds twenty cables in four groups. Every input block (4–7) is wired to each of the
        /// four mixers, landing on that mixer's position 0 to 3 in input order, and each mixer
        /// feeds one output block. For example, cable 9 runs from block 5 to MX 2 (block 1) at
        /// position 1. Each group's drawRoute calls use hard-coded indices, so each group must be
        /// added in full before its routes are drawn.
        /// </summary>
        public void init_patch_cables()
        {
            _patch.Add(new Channel_patch_cable(_blocks[4], 0, _blocks[0], 0,RURN_Config_Parent));
            _patch.Add(new Channel_patch_cable(_blocks[5], 0, _blocks[0], 1, RURN_Config_Parent));
            _patch.Add(new Channel_patch_cable(_blocks[6], 0, _blocks[0], 2, RURN_Config_Parent));
            _patch.Add(new Channel_patch_cable(_blocks[7], 0, _blocks[0], 3, RURN_Config_Parent));
            _patch[0].drawRoute();
            _patch[1].drawRoute();
            _patch[2].drawRoute();
            _patch[3].drawRoute();

            // Cables 4 to 7: each mixer's output to its own output block, MX 1 to block 8 through
            // MX 4 to block 11.
            _patch.Add(new Channel_patch_cable(_blocks[0], 0, _blocks[8], 0,RURN_Config_Parent));
            _patch.Add(new Channel_patch_cable(_blocks[1], 0, _blocks[9], 0, RURN_Config_Parent));
            _patch.Add(new Channel_patch_cable(_blocks[2], 0, _blocks[10], 0, RURN_Config_Parent));
            _patch.Add(new Channel_patch_cable(_blocks[3], 0, _blocks[11], 0, RURN_Config_Parent));
            _patch[4].drawRoute();
            _patch[5].drawRoute();
            _patch[6].drawRoute();
            _patch[7].drawRoute();


            // Cables 8 to 19 repeat the first group's pattern for MX 2, MX 3 and MX 4 in turn.
            _patch.Add(new Channel_patch_cable(_blocks[4], 0, _blocks[1], 0, RURN_Config_Parent));
            _patch.Add(new Channel_patch_cable(_blocks[5], 0, _blocks[1], 1, RURN_Config_Parent));
            _patch.Add(new Channel_patch_cable(_blocks[6], 0, _blocks[1], 2, RURN_Config_Parent));
            _patch.Add(new Channel_patch_cable(_blocks[7], 0, _blocks[1], 3, RURN_Config_Parent));
            _patch[8].drawRoute();
            _patch[9].drawRoute();
            _patch[10].drawRoute();
            _patch[11].drawRoute();

            _patch.Add(new Channel_patch_cable(_blocks[4], 0, _blocks[2], 0, RURN_Config_Parent));
            _patch.Add(new Channel_patch_cable(_blocks[5], 0, _blocks[2], 1, RURN_Config_Parent));
            _patch.Add(new Channel_patch_cable(_blocks[6], 0, _blocks[2], 2, RURN_Config_Parent));
            _patch.Add(new Channel_patch_cable(_blocks[7], 0, _blocks[2], 3, RURN_Config_Parent));
            _patch[12].drawRoute();
            _patch[13].drawRoute();
            _patch[14].drawRoute();
            _patch[15].drawRoute();

            _patch.Add(new Channel_patch_cable(_blocks[4], 0, _blocks[3], 0, RURN_Config_Parent));
            _patch.Add(new Channel_patch_cable(_blocks[5], 0, _blocks[3], 1, RURN_Config_Parent));
            _patch.Add(new Channel_patch_cable(_blocks[6], 0, _blocks[3], 2, RURN_Config_Parent));
            _patch.Add(new Channel_patch_cable(_blocks[7], 0, _blocks[3], 3, RURN_Config_Parent));
            _patch[16].drawRoute();
            _patch[17].drawRoute();
            _patch[18].drawRoute();
            _patch[19].drawRoute();
        }
        /// <summary>
        /// Fills _blocks in the order the rest of the class relies on. Each mixer input def seeds
        /// _MXLevel from _r._mix at the same [instance, chan] pair that mx_updated later reads, so
        /// both must stay equal or a live update would land on a different slot. Heights of 140 and
        /// 75 are set here, while vertical spacing is computed separately in draw_blocks.
        /// </summary>
        public void init_blocks()
        {
            _blocks.Add(new Channel_block("MX 1"));
            _blocks[0].Height = 140;
            _blocks[0].Width = 135;
            // Mixer inputs take the instance from the block (MX 1 is instance 0) and the channel
            // from the input position, 0 to 3.
            _blocks[0].Channel_def_add(new Channel_def("mx_1_in_1", _r, true, false, false, _blocks[0]) { 
                hasMXLevel = true,
                _MXLevel = (ushort)_r._mix[0, 0],
                _mx_prop_id = 1056, 
                _mixer_instance = 0,
                _mixer_chan = 0
            });
            _blocks[0].Channel_def_add(new Channel_def("mx_1_in_2", _r, true, false, false, _blocks[0]) { 
                hasMXLevel = true, 
                _MXLevel = (ushort)_r._mix[0, 1],
                _mx_prop_id = 1056, 
                _mixer_instance = 0,
                _mixer_chan = 1
            });
            _blocks[0].Channel_def_add(new Channel_def("mx_1_in_3", _r, true, false, false, _blocks[0]) {
                hasMXLevel = true,
                _MXLevel = (ushort)_r._mix[0, 2],
                _mx_prop_id = 1056, 
                _mixer_instance = 0,
                _mixer_chan = 2
            }) ;
            _blocks[0].Channel_def_add(new Channel_def("mx_1_in_4", _r, true, false, false, _blocks[0]) {
                hasMXLevel = true,
                _MXLevel = (ushort)_r._mix[0, 3],
                _mx_prop_id = 1056, 
                _mixer_instance = 0,
                _mixer_chan = 3 
            });
            _blocks[0].Channel_def_add(new Channel_def("mx_1_out_1", _r, false, true, true, _blocks[0]) { _center_right = true });

            _blocks.Add(new Channel_block("MX 2"));
            _blocks[1].Height = 140;
            _blocks[1].Width = 135;
            _blocks[1].Channel_def_add(new Channel_def("mx_2_in_1", _r, true, false, false, _blocks[1]) {
                hasMXLevel = true,
                _MXLevel = (ushort)_r._mix[1, 0],
                _mx_prop_id = 1056, 
                _mixer_instance = 1, 
                _mixer_chan = 0
            });
            _blocks[1].Channel_def_add(new Channel_def("mx_2_in_2", _r, true, false, false, _blocks[1]) { 
                hasMXLevel = true,
                _MXLevel = (ushort)_r._mix[1, 1],
                _mx_prop_id = 1056, 
                _mixer_instance = 1,
                _mixer_chan = 1
            });
            _blocks[1].Channel_def_add(new Channel_def("mx_2_in_3", _r, true, false, false, _blocks[1]) {
                hasMXLevel = true,
                _MXLevel = (ushort)_r._mix[1, 2],
                _mx_prop_id = 1056, 
                _mixer_instance = 1,
                _mixer_chan = 2
            });
            _blocks[1].Channel_def_add(new Channel_def("mx_2_in_4", _r, true, false, false, _blocks[1]) {
                hasMXLevel = true,
                _MXLevel = (ushort)_r._mix[1, 3],
                _mx_prop_id = 1056, 
                _mixer_instance = 1,
                _mixer_chan = 3
            });
            _blocks[1].Channel_def_add(new Channel_def("mx_2_out_1", _r, false, true, true, _blocks[1]));

            _blocks.Add(new Channel_block("MX 3"));
            _blocks[2].Height = 140;
            _blocks[2].Width = 135;
            _blocks[2].Channel_def_add(new Channel_def("mx_3_in_1", _r, true, false, false, _blocks[2]) { 
                hasMXLevel = true,
                _MXLevel = (ushort)_r._mix[2, 0],
                _mx_prop_id = 1056,
                _mixer_instance = 2,
                _mixer_chan = 0
            });
            _blocks[2].Channel_def_add(new Channel_def("mx_3_in_2", _r, true, false, false, _blocks[2]) {
                hasMXLevel = true,
                _MXLevel = (ushort)_r._mix[2, 1],
                _mx_prop_id = 1056, 
                _mixer_instance = 2,
                _mixer_chan = 1
            });
            _blocks[2].Channel_def_add(new Channel_def("mx_3_in_3", _r, true, false, false, _blocks[2]) {
                hasMXLevel = true,
                _MXLevel = (ushort)_r._mix[2, 2],
                _mx_prop_id = 1056, 
                _mixer_instance = 2,
                _mixer_chan = 2
            });
            _blocks[2].Channel_def_add(new Channel_def("mx_3_in_4", _r, true, false, false, _blocks[2]) {
                hasMXLevel = true,
                _MXLevel = (ushort)_r._mix[2, 3],
                _mx_prop_id = 1056, 
                _mixer_instance = 2,
                _mixer_chan = 3
            });
            _blocks[2].Channel_def_add(new Channel_def("mx_3_out_1", _r, false, true, true, _blocks[2]));

            _blocks.Add(new Channel_block("MX 4"));
            _blocks[3].Height = 140;
            _blocks[3].Width = 135;
            _blocks[3].Channel_def_add(new Channel_def("mx_4_in_1", _r, true, false, false, _blocks[3]) {
                hasMXLevel = true,
                _MXLevel = (ushort)_r._mix[3, 0],
                _mx_prop_id = 1056, 
                _mixer_instance = 3,
                _mixer_chan = 0
            });
            _blocks[3].Channel_def_add(new Channel_def("mx_4_in_2", _r, true, false, false, _blocks[3]) { 
                hasMXLevel = true,
                _MXLevel = (ushort)_r._mix[3, 1],
                _mx_prop_id = 1056, 
                _mixer_instance = 3,
                _mixer_chan = 1
            });
            _blocks[3].Channel_def_add(new Channel_def("mx_4_in_3", _r, true, false, false, _blocks[3]) {
                hasMXLevel = true,
                _MXLevel = (ushort)_r._mix[3, 2],
                _mx_prop_id = 1056, 
                _mixer_instance = 3,
                _mixer_chan = 2
            });
            _blocks[3].Channel_def_add(new Channel_def("mx_4_in_4", _r, true, false, false, _blocks[3]) {
                hasMXLevel = true,
                _MXLevel = (ushort)_r._mix[3, 3],
                _mx_prop_id = 1056, 
                _mixer_instance = 3,
                _mixer_chan = 3
            });
            _blocks[3].Channel_def_add(new Channel_def("mx_4_out_1", _r, false, true, true, _blocks[3]));
            // Input blocks carry one def each, with phantom, gain and limiter channel indices
            // equal to the block's offset from index 4. Those indices select which array slots the
            // update handlers read, independent of the def's name.
            _blocks.Add(new Channel_block("M/L Input 1"));
            _blocks[4].Height = 75;
            _blocks[4].Width = 225;
            _blocks[4].Channel_def_add(new Channel_def("ch_3_in_1",_r,false,true,false,_blocks[4]) { 
                hasPhantom = true,
                _phantom_set_cmd = 772,
                _phantom_prop_id = 1039, 
                _phantom_chan = 0,
                _phantom_val  = (ushort)_r._p[0],
                _phantom_instance = 0,
                hasGain = true,
                _gain_instance = 0,
                _gain_set_cmd = 770,
                _gain_prop_id =  1034,
                _gain_chan = 0,
                _gain_val = (ushort)_r._g[0],
                hasLimiter = true,
                _limiter_set_cmd = 778,
                _limiter_prop_id = 1072,
                _limiter_chan = 0,
                _limiter_val = (ushort)_r._limiter[0],
                _limiter_instance = 0,
                hasFilter = true,
                _filter_instance = 2
            });




            _blocks.Add(new Channel_block("M/L Input 2"));
            _blocks[5].Height = 75;
            _blocks[5].Width = 225;
            _blocks[5].Channel_def_add(new Channel_def("ch_4_in_1", _r, false, true, false, _blocks[5]) { 
                hasPhantom = true,
                _phantom_set_cmd = 772,
                _phantom_prop_id = 1039,
                _phantom_chan = 1,
                _phantom_val = (ushort)_r._p[1],
                _phantom_instance = 0,
                hasGain = true,
                _gain_instance = 0,
                _gain_set_cmd = 770,
                _gain_prop_id = 1034,
                _gain_chan = 1,
                _gain_val = (ushort)_r._g[1],
                hasLimiter = true,
                _limiter_set_cmd = 778,
                _limiter_prop_id = 1072,
                _limiter_chan = 1,
                _limiter_val = (ushort)_r._limiter[1],
                _limiter_instance = 0,
                hasFilter = true,
                _filter_instance = 3
            });
            _blocks.Add(new Channel_block("M/L Input 3"));
            _blocks[6].Height = 75;
            _blocks[6].Width = 225;
            _blocks[6].Channel_def_add(new Channel_def("ch_1_in_1", _r, false, true, false, _blocks[6]) {
                hasPhantom = true,
                _phantom_set_cmd = 772,
                _phantom_prop_id = 1039,
                _phantom_chan = 2,
                _phantom_val = (ushort)_r._p[2],
                _phantom_instance = 0,
                hasGain = true,
                _gain_instance = 0,
                _gain_set_cmd = 770,
                _gain_prop_id = 1034,
                _gain_chan = 2,
                _gain_val = (ushort)_r._g[2],
                hasLimiter = true,
                _limiter_set_cmd = 778,
                _limiter_prop_id = 1072,
                _limiter_chan = 2,
                _limiter_val = (ushort)_r._limiter[2],
                _limiter_instance = 0,
                hasFilter = true,
                _filter_instance = 0
            });
            _blocks.Add(new Channel_block("M/L Input 4"));
            _blocks[7].Height = 75;
            _blocks[7].Width = 225;
            _blocks[7].Channel_def_add(new Channel_def("ch_2_in_1", _r, false, true, false, _blocks[7]) {
                hasPhantom = true,
                _phantom_set_cmd = 772,
                _phantom_prop_id = 1039,
                _phantom_chan = 3,
                _phantom_val = (ushort)_r._p[3],
                _phantom_instance = 0,
                hasGain = true,
                _gain_instance = 0,
                _gain_set_cmd = 770,
                _gain_prop_id = 1034,
                _gain_chan = 3,
                _gain_val = (ushort)_r._g[3],
                hasLimiter = true,
                _limiter_set_cmd = 778,
                _limiter_prop_id = 1072,
                _limiter_chan = 3,
                _limiter_val = (ushort)_r._limiter[3],
                _limiter_instance = 0,
                hasFilter = true,
                _filter_instance = 1
            }); 
            // Output blocks carry one def each, with _level_chan equal to the block's offset from
            // index 8, which lv_updated uses to pick the slot in _l.
            _blocks.Add(new Channel_block("Dante TX 1"));
            _blocks[8].Height = 75;
            _blocks[8].Width = 225;
            _blocks[8].Channel_def_add(new Channel_def("ch_1_out_1", _r, true, false, false, _blocks[8])
            {
                hasFilter = true,
                _filter_instance = 4,
                hasLevel = true,
                _level_instance = 0,
                _level_chan = 0,
                _level_val = (ushort)_r._l[0],
            }) ;

            _blocks.Add(new Channel_block("Dante TX 2"));
            _blocks[9].Height = 75;
            _blocks[9].Width = 225;
            _blocks[9].Channel_def_add(new Channel_def("ch_2_out_1", _r, true, false, false, _blocks[9])
            {
                hasFilter = true,
                _filter_instance = 7,
                hasLevel = true,
                _level_instance = 0,
                _level_chan = 1,
                _level_val = (ushort)_r._l[1],
            });
            _blocks.Add(new Channel_block("Dante TX 3"));
            _blocks[10].Height = 75;
            _blocks[10].Width = 225;
            _blocks[10].Channel_def_add(new Channel_def("ch_3_out_1", _r, true, false, false, _blocks[10]) {
                hasFilter = true,
                _filter_instance = 10,
                hasLevel = true,
                _level_instance = 0,
                _level_chan = 2,
                _level_val = (ushort)_r._l[2],
            }) ;
            _blocks.Add(new Channel_block("Dante TX 4"));
            _blocks[11].Height = 75;
            _blocks[11].Width = 225;
            _blocks[11].Channel_def_add(new Channel_def("ch_4_out_1", _r, true, false, false, _blocks[11])
            {
                hasFilter = true,
                _filter_instance = 13,
                hasLevel = true,
                _level_instance = 0,
                _level_chan = 3,
                _level_val = (ushort)_r._l[3],
            });
        }
        /// <summary>
        /// Places blocks in three columns: mixers at left 450, inputs at 75, outputs at 650.
        /// Vertical spacing scales with each block's def count wl. A mixer has 5 defs, so its top
        /// is 50 + j·175, giving 50, 225, 400 and 575. Input and output blocks have 1 def, so their
        /// tops are 50 + n·160, giving 50, 210, 370 and 530. Adding defs to a block therefore moves
        /// the blocks below it in that column. Every block gets the same click handler.
        /// </summary>
        public void draw_blocks()
        {
            int wl;
            for(int j = 0; j<4; j++)
            {
                RURN_Config_Parent.Children.Add(_blocks[j]);
                wl = _blocks[j]._channel_defs.Count;
                Canvas.SetLeft(_blocks[j], 450);
                Canvas.SetTop(_blocks[j], 50+(j*wl*35));
                _blocks[j].MouseLeftButtonDown += new MouseButtonEventHandler(this.channel_block_click);
            }
            for (int j = 4; j < 8; j++)
            {
                RURN_Config_Parent.Children.Add(_blocks[j]);
                wl = _blocks[j]._channel_defs.Count;
                Canvas.SetLeft(_blocks[j], 75);
                Canvas.SetTop(_blocks[j], 50+((j-4)*wl*160));
                _blocks[j].MouseLeftButtonDown += new MouseButtonEventHandler(this.channel_block_click);
            }
            for (int j = 8; j < 12; j++)
            {
                RURN_Config_Parent.Children.Add(_blocks[j]);
                wl = _blocks[j]._channel_defs.Count;
                Canvas.SetLeft(_blocks[j], 650);
                Canvas.SetTop(_blocks[j], 50+((j-8)*wl*160));
                _blocks[j].MouseLeftButtonDown += new MouseButtonEventHandler(this.channel_block_click);
            }


        }
        /// <summary>
        /// Resets then highlights in two passes. Every block goes to Grey1. Every path on the
        /// canvas turns white and dashed with thickness 0, which hides it. Then each def on the
        /// clicked block's canvas is matched against every cable's a and b jacks by reference. A
        /// matched cable whose jack belongs to a mixer def turns green at thickness 4 when _MXLevel
        /// is below 40 (so 39 is green and 40 is black at thickness 2). A matched cable on any
        /// other def gets panel_shade_1 at thickness 2. A match also clears the dashes, and the
        /// clicked block takes panel_shade_1 last.
        /// </summary>
        void channel_block_click(object sender, MouseButtonEventArgs e)
        {
            // One dash collection is shared by every reset path.
            DoubleCollection COff = new DoubleCollection() { 4,4 };
            foreach (Channel_block b in RURN_Config_Parent.Children.OfType<Channel_block>())
            {
                // The background is reset for every Channel_block on the canvas, not only those in
                // _blocks.
                b.Channel_block_canvas.Background = new SolidColorBrush((Color)Application.Current.Resources["Grey1"]);
            }
            // Every Path on the canvas is reset, whether or not it belongs to a cable in _patch.
            foreach (System.Windows.Shapes.Path p in RURN_Config_Parent.Children.OfType<Path>())
            {
                p.Stroke = new SolidColorBrush((Color)Application.Current.Resources["White1"]);
                p.StrokeDashArray = COff;
                p.StrokeThickness = 0;
            }
            // sender is the block the handler was attached to in draw_blocks, so the cast yields
            // the clicked block.
            foreach (Channel_def d in (sender as Channel_block).Channel_block_canvas.Children.OfType<Channel_def>())
            {
                foreach(Channel_patch_cable pc in _patch)
                {
                    if(pc._a_jack == d._a_jack)
                    {
                        if (pc._a_jack._parent_def.hasMXLevel)
                        {
                            if (pc._a_jack._parent_def._MXLevel < 40)
                            {
                                pc.path.Stroke =(SolidColorBrush)Application.Current.Resources["GreenButtonBrush"];
                                pc.path.StrokeThickness = 4;
                            }
                            else
                            {
                                pc.path.Stroke = (SolidColorBrush)Application.Current.Resources["BlackButtonBrush"];
                                pc.path.StrokeThickness = 2;
                            }                       
                        }
                        else
                        {
                            pc.path.Stroke = new SolidColorBrush((Color)Application.Current.Resources["panel_shade_1"]);
                            pc.path.StrokeThickness = 2;
                        }
                        pc.path.StrokeDashArray = null;
                    }
                    // Checked separately from the a jack, so a cable is highlighted from either
                    // end, and the b branch colours it when both ends sit on the clicked block.
                    if (pc._b_jack== d._b_jack)
                    {
                        if (pc._b_jack._parent_def.hasMXLevel)
                        {
                            if (pc._b_jack._parent_def._MXLevel < 40)
                            {
                                pc.path.Stroke = (SolidColorBrush)Application.Current.Resources["GreenButtonBrush"];
                                pc.path.StrokeThickness = 4;
                            }
                            else
                            {
                                pc.path.Stroke = (SolidColorBrush)Application.Current.Resources["BlackButtonBrush"];
                                pc.path.StrokeThickness = 2;
                            }                                                       
                        }
                        else
                        {
                            pc.path.Stroke = new SolidColorBrush((Color)Application.Current.Resources["panel_shade_1"]);
                            pc.path.StrokeThickness = 2;
                        } 
                        pc.path.StrokeDashArray = null;
                    }

                }                
            }
            (sender as Channel_block).Channel_block_canvas.Background = new SolidColorBrush((Color)Application.Current.Resources["panel_shade_1"]);
        }
        /// <summary>
        /// Shows the given mixer name prefixed with "MX: " in a message box.
        /// </summary>
        public void mixer_select(string _mx)
        {
            MessageBox.Show("MX: " + _mx);
        }
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Cables are built at the first Loaded, after draw_blocks has placed the blocks. Loaded
            // fires again whenever the control re-enters the visual tree, and the cables stay.
            if (_patch.Count == 0) init_patch_cables();
        }
    }
}
