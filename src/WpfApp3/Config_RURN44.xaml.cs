/*
 * Shows the signal routing of one remote unit as blocks on a canvas and keeps each block's channel
 * settings in step with that unit. The constructor subscribes to the unit's update events, builds
 * twenty blocks in a fixed order in init_blocks, places sixteen of them on RURN_Config_Parent in
 * draw_blocks, and collapses the four mixer blocks. The patch cables between blocks are made on
 * Loaded. Clicking a placed block resets every block background and every cable path, then
 * highlights the cables that touch the clicked block's channels. The block list and the cable list
 * are both addressed by position, so their order is part of the contract.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Collections.Generic;
using System.Windows.Shapes;
using System.Linq;
using Path = System.Windows.Shapes.Path;

namespace WpfApp3
{
    public partial class Config_RURN44 : UserControl
    {
        _app_graphics _g = new _app_graphics();
        /// <summary>
        /// Positions matter: 0–3 are the mixers, 4–7 the mic/line inputs, 8–11 Dante receive, 12–15
        /// Dante transmit and 16–19 mic/line outputs. Both draw_blocks and init_patch_cables index
        /// this list directly, so inserting a block shifts every later index.
        /// </summary>
        List<Channel_block> _blocks = new List<Channel_block>();
        /// <summary>
        /// Filled only by init_patch_cables in the order the cables are added, so that method's
        /// drawRoute calls by index (0–23) rely on that order. The click handler walks the whole
        /// list.
        /// </summary>
        List<Channel_patch_cable> _patch = new List<Channel_patch_cable>();
        /// <summary>
        /// Holds the same four block objects as _blocks[0] to _blocks[3]. It is kept separately so
        /// their visibility can be changed without knowing their indices.
        /// </summary>
        List<Channel_block> _mixers = new List<Channel_block>();
        /// <summary>
        /// Source of every value shown. init_blocks reads its arrays (_mix, _p, _g, _limiter, _l)
        /// for the starting values, and the update handlers read them again whenever the unit
        /// raises its events.
        /// </summary>
        RemoteUnit _r;

        /// <summary>
        /// InitializeComponent must run first so RURN_Config_Parent exists before draw_blocks adds
        /// children to it. _r must be set before init_blocks, which reads its arrays. If an event
        /// fires before init_blocks has run, its handler just loops over an empty _blocks list.
        /// </summary>
        public Config_RURN44(RemoteUnit r)
        {
            InitializeComponent();
            _r = r;

            // Each unit event has its own handler. Each handler pushes one array of the unit into
            // the matching setting of every channel that carries that setting.
            _r.mixerLevelsUpdated         += mx_updated;
            _r.phantomsUpdated            += ph_updated;
            _r.limitersUpdated            += lim_updated;
            _r.invertersUpdated           += inv_updated;
            _r.outAttensUpdated           += oa_updated;
            _r.gainsUpdated               += ga_updated;

            // init_blocks must come before draw_blocks, because draw_blocks indexes _blocks[0] to
            // _blocks[15] and would throw on an empty list.
            init_blocks();
            draw_blocks();
            // Runs after the mixers are added to the canvas. The collapsed mixers stay among the
            // canvas children, so the click handler's OfType scan still finds and recolours them.
            mixer_display_hidden();
        }

        /// <summary>
        /// Sets Collapsed on each block in _mixers. Nothing in this class sets them visible again.
        /// </summary>
        public void mixer_display_hidden()
        {
            foreach (Channel_block c in _mixers)
            {
                c.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Visits every channel of every block, but only channels flagged hasMXLevel (the 32 mixer
        /// inputs from init_blocks) are touched. Each reads the cell picked by its own mixer
        /// instance and channel. For example, mx_2_in_3 has instance 1 and channel 2, so it reads
        /// _r._mix[1,2].
        /// </summary>
        private void mx_updated(object sender, EventArgs e)
        {
            foreach (Channel_block b in _blocks)
            {
                foreach (Channel_def c in b._channel_defs)
                {
                    if( c.hasMXLevel )
                    {
                        // The value is converted to ushort before it is handed to the channel,
                        // matching the ushort _MXLevel given at construction.
                        c.set_mx_level( (ushort)_r._mix[ c._mixer_instance, c._mixer_chan ] );
                    }
                }
            }
        }

        /// <summary>
        /// Same walk as mx_updated, keyed by _outatten_chan into _r._oa. None of the channels built
        /// in init_blocks sets hasOutAtten.
        /// </summary>
        private void oa_updated(object sender, EventArgs e)
        {
            foreach (Channel_block b in _blocks)
            {
                foreach (Channel_def c in b._channel_defs)
                {
                    if( c.hasOutAtten )
                    {
                        c.set_oa_level( (ushort)_r._oa[ c._outatten_chan ] );
                    }
                }
            }
        }

        /// <summary>
        /// Only the four mic/line input channels set hasGain. Their _gain_chan values 0–3 follow
        /// block order, so M/L Input 1 reads _r._g[0] and M/L Input 4 reads _r._g[3].
        /// </summary>
        private void ga_updated(object sender, EventArgs e)
        {
            foreach (Channel_block b in _blocks)
            {
                foreach (Channel_def c in b._channel_defs)
                {
                    if( c.hasGain )
                    {
                        c.set_ga_level( (ushort)_r._g[ c._gain_chan ] );
                    }
                }
            }
        }

        /// <summary>
        /// Phantom values come from _r._p, indexed by _phantom_chan. Only the mic/line inputs
        /// (channels 0–3) carry hasPhantom here.
        /// </summary>
        private void ph_updated(object sender, EventArgs e)
        {
            foreach (Channel_block b in _blocks)
            {
                foreach (Channel_def c in b._channel_defs)
                {
                    if( c.hasPhantom )
                    {
                        c.set_ph_level( (ushort)_r._p[ c._phantom_chan ] );
                    }
                }
            }
        }

        /// <summary>
        /// Limiter values come from _r._limiter, indexed by _limiter_chan. They are set on the same
        /// four mic/line inputs as gain and phantom.
        /// </summary>
        private void lim_updated(object sender, EventArgs e)
        {
            foreach (Channel_block b in _blocks)
            {
                foreach (Channel_def c in b._channel_defs)
                {
                    if( c.hasLimiter )
                    {
                        c.set_lim_level( (ushort)_r._limiter[ c._limiter_chan ] );
                    }
                }
            }
        }

        /// <summary>
        /// Inverter values come from _r._inverter, indexed by _polarity_chan. None of the channels
        /// built in init_blocks sets hasPolarity.
        /// </summary>
        private void inv_updated(object sender, EventArgs e)
        {
            foreach (Channel_block b in _blocks)
            {
                foreach (Channel_def c in b._channel_defs)
                {
                    if( c.hasPolarity )
                    {
                        c.set_inv_level( (ushort)_r._inverter[ c._polarity_chan ] );
                    }
                }
            }
        }



        /// <summary>
        /// Makes 24 cables and draws each one. Each constructor takes a source block and a position
        /// within it, then a destination block and a position within it, plus the canvas to draw
        /// on. Cables 0–7 run from blocks 4–11 (four mic/line inputs, then four Dante receives)
        /// into positions 0–7 of MX 1. Cables 8–11 join each mixer to one Dante transmit block.
        /// Cables 12–23 feed only the four mic/line inputs into positions 0–3 of MX 2, MX 3 and MX
        /// 4.
        /// </summary>
        public void init_patch_cables()
        {
            // Mic / Line and Dante Inputs to Mixer 1
            _patch.Add( new Channel_patch_cable( _blocks[4], 0, _blocks[0], 0, RURN_Config_Parent ) );
            // The destination position moves up by one with each source block: block 5 goes to
            // position 1, and so on up to block 11 at position 7.
            _patch.Add( new Channel_patch_cable( _blocks[5], 0, _blocks[0], 1, RURN_Config_Parent ) );
            _patch.Add( new Channel_patch_cable( _blocks[6], 0, _blocks[0], 2, RURN_Config_Parent ) );
            _patch.Add( new Channel_patch_cable( _blocks[7], 0, _blocks[0], 3, RURN_Config_Parent ) );
            _patch.Add( new Channel_patch_cable( _blocks[8], 0, _blocks[0], 4, RURN_Config_Parent ) );
            _patch.Add( new Channel_patch_cable( _blocks[9], 0, _blocks[0], 5, RURN_Config_Parent ) );
            _patch.Add( new Channel_patch_cable( _blocks[10], 0, _blocks[0], 6, RURN_Config_Parent ) );
            _patch.Add( new Channel_patch_cable( _blocks[11], 0, _blocks[0], 7, RURN_Config_Parent ) );
            // These indices assume _patch was empty on entry. UserControl_Loaded guarantees that,
            // so the first eight cables sit at 0–7.
            _patch[0].drawRoute();
            _patch[1].drawRoute();
            _patch[2].drawRoute();
            _patch[3].drawRoute();
            _patch[4].drawRoute();
            _patch[5].drawRoute();
            _patch[6].drawRoute();
            _patch[7].drawRoute();

            // Mixer to Dante Transmit
            _patch.Add( new Channel_patch_cable( _blocks[0], 0, _blocks[12], 0, RURN_Config_Parent ) );
            _patch.Add( new Channel_patch_cable( _blocks[1], 0, _blocks[13], 0, RURN_Config_Parent ) );
            _patch.Add( new Channel_patch_cable( _blocks[2], 0, _blocks[14], 0, RURN_Config_Parent ) );
            _patch.Add( new Channel_patch_cable( _blocks[3], 0, _blocks[15], 0, RURN_Config_Parent ) );
            // These four cables were appended after the first eight, so they are at 8–11.
            _patch[8].drawRoute();
            _patch[9].drawRoute();
            _patch[10].drawRoute();
            _patch[11].drawRoute();

            // Mic / Line Inputs to Mixer 2
            _patch.Add( new Channel_patch_cable( _blocks[4], 0, _blocks[1], 0, RURN_Config_Parent ) );
            _patch.Add( new Channel_patch_cable( _blocks[5], 0, _blocks[1], 1, RURN_Config_Parent ) );
            _patch.Add( new Channel_patch_cable( _blocks[6], 0, _blocks[1], 2, RURN_Config_Parent ) );
            _patch.Add( new Channel_patch_cable( _blocks[7], 0, _blocks[1], 3, RURN_Config_Parent ) );
            // Cables 12–15, continuing the running index.
            _patch[12].drawRoute();
            _patch[13].drawRoute();
            _patch[14].drawRoute();
            _patch[15].drawRoute();

            // Mic / Line Inputs to Mixer 3
            _patch.Add( new Channel_patch_cable( _blocks[4], 0, _blocks[2], 0, RURN_Config_Parent ) );
            _patch.Add( new Channel_patch_cable( _blocks[5], 0, _blocks[2], 1, RURN_Config_Parent ) );
            _patch.Add( new Channel_patch_cable( _blocks[6], 0, _blocks[2], 2, RURN_Config_Parent ) );
            _patch.Add( new Channel_patch_cable( _blocks[7], 0, _blocks[2], 3, RURN_Config_Parent ) );
            // Cables 16–19.
            _patch[16].drawRoute();
            _patch[17].drawRoute();
            _patch[18].drawRoute();
            _patch[19].drawRoute();

            // Mic / Line Inputs to Mixer 4
            _patch.Add( new Channel_patch_cable( _blocks[4], 0, _blocks[3], 0, RURN_Config_Parent ) );
            _patch.Add( new Channel_patch_cable( _blocks[5], 0, _blocks[3], 1, RURN_Config_Parent ) );
            _patch.Add( new Channel_patch_cable( _blocks[6], 0, _blocks[3], 2, RURN_Config_Parent ) );
            _patch.Add( new Channel_patch_cable( _blocks[7], 0, _blocks[3], 3, RURN_Config_Parent ) );
            // Cables 20–23, the last of the 24.
            _patch[20].drawRoute();
            _patch[21].drawRoute();
            _patch[22].drawRoute();
            _patch[23].drawRoute();
        }

        /// <summary>
        /// Builds all twenty blocks in the index order listed on _blocks. Each Channel_def receives
        /// a name, the unit, three flags, and the block that owns it. Object initialisers turn on
        /// the settings a channel carries and snapshot their starting values from _r's arrays at
        /// that moment. Later changes arrive only through the update handlers. Block heights set
        /// here also drive the vertical stacking in draw_blocks.
        /// </summary>
        public void init_blocks()
        {
            // mixer channel blocks
            _blocks.Add( new Channel_block( "MX 1" ) );
            _mixers.Add( _blocks[0] );
            // MX 1 is 210 high and the other mixers are 130. draw_blocks adds each height plus 35
            // to place the next mixer.
            _blocks[0].Height = 210;
            _blocks[0].Width = 144;
            _blocks[0].Channel_def_add( new Channel_def( "mx_1_in_1", _r, true, false, false, _blocks[0] ) 
                { hasMXLevel = true, _MXLevel = (ushort)_r._mix[0,0], _mx_prop_id = 1056, _mixer_instance = 0, _mixer_chan = 0 } );
            _blocks[0].Channel_def_add( new Channel_def( "mx_1_in_2", _r, true, false, false, _blocks[0] ) 
                { hasMXLevel = true, _MXLevel = (ushort)_r._mix[0,1], _mx_prop_id = 1056, _mixer_instance = 0, _mixer_chan = 1 } );
            _blocks[0].Channel_def_add( new Channel_def( "mx_1_in_3", _r, true, false, false, _blocks[0] ) 
                { hasMXLevel = true, _MXLevel = (ushort)_r._mix[0,2], _mx_prop_id = 1056, _mixer_instance = 0, _mixer_chan = 2 } );
            _blocks[0].Channel_def_add( new Channel_def( "mx_1_in_4", _r, true, false, false, _blocks[0] ) 
                { hasMXLevel = true, _MXLevel = (ushort)_r._mix[0,3], _mx_prop_id = 1056, _mixer_instance = 0, _mixer_chan = 3 } );
            _blocks[0].Channel_def_add( new Channel_def( "mx_1_in_5", _r, true, false, false, _blocks[0] ) 
                { hasMXLevel = true, _MXLevel = (ushort)_r._mix[0,4], _mx_prop_id = 1056, _mixer_instance = 0, _mixer_chan = 4 } );
            _blocks[0].Channel_def_add( new Channel_def( "mx_1_in_6", _r, true, false, false, _blocks[0] ) 
                { hasMXLevel = true, _MXLevel = (ushort)_r._mix[0,5], _mx_prop_id = 1056, _mixer_instance = 0, _mixer_chan = 5 } );
            _blocks[0].Channel_def_add( new Channel_def( "mx_1_in_7", _r, true, false, false, _blocks[0] ) 
                { hasMXLevel = true, _MXLevel = (ushort)_r._mix[0,6], _mx_prop_id = 1056, _mixer_instance = 0, _mixer_chan = 6 } );
            _blocks[0].Channel_def_add( new Channel_def( "mx_1_in_8", _r, true, false, false, _blocks[0] ) 
                { hasMXLevel = true, _MXLevel = (ushort)_r._mix[0,7], _mx_prop_id = 1056, _mixer_instance = 0, _mixer_chan = 7 } );
            // This output uses the flags false, true, true, unlike the inputs' true, false, false.
            // Only MX 1's output sets _center_right.
            _blocks[0].Channel_def_add( new Channel_def( "mx_1_out_1", _r, false, true, true, _blocks[0] ) { _center_right = true });

            // MX 2 to MX 4 repeat the MX 1 pattern, with mixer instance 1, 2 and 3 in turn.
            _blocks.Add( new Channel_block( "MX 2" ) );
            _mixers.Add( _blocks[1] );
            _blocks[1].Height = 130;
            _blocks[1].Width = 144;
            _blocks[1].Channel_def_add( new Channel_def( "mx_2_in_1", _r, true, false, false, _blocks[1] ) 
                { hasMXLevel = true, _MXLevel = (ushort)_r._mix[1,0], _mx_prop_id = 1056, _mixer_instance = 1, _mixer_chan = 0 } );
            _blocks[1].Channel_def_add( new Channel_def( "mx_2_in_2", _r, true, false, false, _blocks[1] ) 
                { hasMXLevel = true, _MXLevel = (ushort)_r._mix[1,1], _mx_prop_id = 1056, _mixer_instance = 1, _mixer_chan = 1 } );
            _blocks[1].Channel_def_add( new Channel_def( "mx_2_in_3", _r, true, false, false, _blocks[1] ) 
                { hasMXLevel = true, _MXLevel = (ushort)_r._mix[1,2], _mx_prop_id = 1056, _mixer_instance = 1, _mixer_chan = 2 } );
            _blocks[1].Channel_def_add( new Channel_def( "mx_2_in_4", _r, true, false, false, _blocks[1] ) 
                { hasMXLevel = true, _MXLevel = (ushort)_r._mix[1,3], _mx_prop_id = 1056, _mixer_instance = 1, _mixer_chan = 3 } );
            _blocks[1].Channel_def_add( new Channel_def( "mx_2_in_5", _r, true, false, false, _blocks[1] ) 
                { hasMXLevel = true, _MXLevel = (ushort)_r._mix[1,4], _mx_prop_id = 1056, _mixer_instance = 1, _mixer_chan = 4 } );
            _blocks[1].Channel_def_add( new Channel_def( "mx_2_in_6", _r, true, false, false, _blocks[1] ) 
                { hasMXLevel = true, _MXLevel = (ushort)_r._mix[1,5], _mx_prop_id = 1056, _mixer_instance = 1, _mixer_chan = 5 } );
            _blocks[1].Channel_def_add( new Channel_def( "mx_2_in_7", _r, true, false, false, _blocks[1] ) 
                { hasMXLevel = true, _MXLevel = (ushort)_r._mix[1,6], _mx_prop_id = 1056, _mixer_instance = 1, _mixer_chan = 6 } );
            _blocks[1].Channel_def_add( new Channel_def( "mx_2_in_8", _r, true, false, false, _blocks[1] ) 
                { hasMXLevel = true, _MXLevel = (ushort)_r._mix[1,7], _mx_prop_id = 1056, _mixer_instance = 1, _mixer_chan = 7 } );
            // The MX 2 output carries no _center_right, and neither do the MX 3 or MX 4 outputs.
            _blocks[1].Channel_def_add( new Channel_def( "mx_2_out_1", _r, false, true, true, _blocks[1] ) );

            _blocks.Add( new Channel_block( "MX 3" ) );
            _mixers.Add( _blocks[2] );
            _blocks[2].Height = 130;
            _blocks[2].Width = 144;
            _blocks[2].Channel_def_add( new Channel_def( "mx_3_in_1", _r, true, false, false, _blocks[2] ) 
                { hasMXLevel = true, _MXLevel = (ushort)_r._mix[2,0], _mx_prop_id = 1056, _mixer_instance = 2, _mixer_chan = 0 } );
            _blocks[2].Channel_def_add( new Channel_def( "mx_3_in_2", _r, true, false, false, _blocks[2] ) 
                { hasMXLevel = true, _MXLevel = (ushort)_r._mix[2,1], _mx_prop_id = 1056, _mixer_instance = 2, _mixer_chan = 1 } );
            _blocks[2].Channel_def_add( new Channel_def( "mx_3_in_3", _r, true, false, false, _blocks[2] ) 
                { hasMXLevel = true, _MXLevel = (ushort)_r._mix[2,2], _mx_prop_id = 1056, _mixer_instance = 2, _mixer_chan = 2 } );
            _blocks[2].Channel_def_add( new Channel_def( "mx_3_in_4", _r, true, false, false, _blocks[2] ) 
                { hasMXLevel = true, _MXLevel = (ushort)_r._mix[2,3], _mx_prop_id = 1056, _mixer_instance = 2, _mixer_chan = 3 } );
            _blocks[2].Channel_def_add( new Channel_def( "mx_3_in_5", _r, true, false, false, _blocks[2] ) 
                { hasMXLevel = true, _MXLevel = (ushort)_r._mix[2,4], _mx_prop_id = 1056, _mixer_instance = 2, _mixer_chan = 4 } );
            _blocks[2].Channel_def_add( new Channel_def( "mx_3_in_6", _r, true, false, false, _blocks[2] ) 
                { hasMXLevel = true, _MXLevel = (ushort)_r._mix[2,5], _mx_prop_id = 1056, _mixer_instance = 2, _mixer_chan = 5 } );
            _blocks[2].Channel_def_add( new Channel_def( "mx_3_in_7", _r, true, false, false, _blocks[2] ) 
                { hasMXLevel = true, _MXLevel = (ushort)_r._mix[2,6], _mx_prop_id = 1056, _mixer_instance = 2, _mixer_chan = 6 } );
            _blocks[2].Channel_def_add( new Channel_def( "mx_3_in_8", _r, true, false, false, _blocks[2] ) 
                { hasMXLevel = true, _MXLevel = (ushort)_r._mix[2,7], _mx_prop_id = 1056, _mixer_instance = 2, _mixer_chan = 7 } );
            _blocks[2].Channel_def_add( new Channel_def( "mx_3_out_1", _r, false, true, true, _blocks[2] ) );

            _blocks.Add( new Channel_block( "MX 4" ) );
            _mixers.Add( _blocks[3] );
            _blocks[3].Height = 130;
            _blocks[3].Width = 144;
            _blocks[3].Channel_def_add( new Channel_def( "mx_4_in_1", _r, true, false, false, _blocks[3] ) 
                { hasMXLevel = true, _MXLevel = (ushort)_r._mix[3,0], _mx_prop_id = 1056, _mixer_instance = 3, _mixer_chan = 0 } );
            _blocks[3].Channel_def_add( new Channel_def( "mx_4_in_2", _r, true, false, false, _blocks[3] ) 
                { hasMXLevel = true, _MXLevel = (ushort)_r._mix[3,1], _mx_prop_id = 1056, _mixer_instance = 3, _mixer_chan = 1 } );
            _blocks[3].Channel_def_add( new Channel_def( "mx_4_in_3", _r, true, false, false, _blocks[3] ) 
                { hasMXLevel = true, _MXLevel = (ushort)_r._mix[3,2], _mx_prop_id = 1056, _mixer_instance = 3, _mixer_chan = 2 } );
            _blocks[3].Channel_def_add( new Channel_def( "mx_4_in_4", _r, true, false, false, _blocks[3] ) 
                { hasMXLevel = true, _MXLevel = (ushort)_r._mix[3,3], _mx_prop_id = 1056, _mixer_instance = 3, _mixer_chan = 3 } );
            _blocks[3].Channel_def_add( new Channel_def( "mx_4_in_5", _r, true, false, false, _blocks[3] ) 
                { hasMXLevel = true, _MXLevel = (ushort)_r._mix[3,4], _mx_prop_id = 1056, _mixer_instance = 3, _mixer_chan = 4 } );
            _blocks[3].Channel_def_add( new Channel_def( "mx_4_in_6", _r, true, false, false, _blocks[3] ) 
                { hasMXLevel = true, _MXLevel = (ushort)_r._mix[3,5], _mx_prop_id = 1056, _mixer_instance = 3, _mixer_chan = 5 } );
            _blocks[3].Channel_def_add( new Channel_def( "mx_4_in_7", _r, true, false, false, _blocks[3] ) 
                { hasMXLevel = true, _MXLevel = (ushort)_r._mix[3,6], _mx_prop_id = 1056, _mixer_instance = 3, _mixer_chan = 6 } );
            _blocks[3].Channel_def_add( new Channel_def( "mx_4_in_8", _r, true, false, false, _blocks[3] ) 
                { hasMXLevel = true, _MXLevel = (ushort)_r._mix[3,7], _mx_prop_id = 1056, _mixer_instance = 3, _mixer_chan = 7 } );
            _blocks[3].Channel_def_add( new Channel_def( "mx_4_out_1", _r, false, true, true, _blocks[3] ) );



            // mic/line input channel blocks
            _blocks.Add( new Channel_block("M/L Input 1") );
            _blocks[4].Height = 75;
            _blocks[4].Width = 225;
            // The starting values are read from _r._p[0], _r._g[0] and _r._limiter[0]. A too-short
            // array in _r would throw here, during construction.
            _blocks[4].Channel_def_add( new Channel_def( "ch_3_in_1", _r, false, true, false, _blocks[4] ) 
                { 
                    hasPhantom = true, _phantom_set_cmd = 0x0304, _phantom_prop_id = 1039, _phantom_chan = 0, _phantom_val = (ushort)_r._p[0], _phantom_instance = 0,
                    hasGain = true, _gain_instance = 0, _gain_set_cmd = 0x0302, _gain_prop_id = 1034, _gain_chan = 0, _gain_val = (ushort)_r._g[0],
                    hasLimiter = true, _limiter_set_cmd = 0x030A, _limiter_prop_id = 1072, _limiter_chan = 0, _limiter_val = (ushort)_r._limiter[0], _limiter_instance = 0, 
                    hasFilter = true, _filter_instance = 2
                } );
            // Second input: channel index 1 for phantom, gain and limiter, filter instance 3.
            _blocks.Add( new Channel_block( "M/L Input 2" ) );
            _blocks[5].Height = 75;
            _blocks[5].Width = 225;
            _blocks[5].Channel_def_add( new Channel_def( "ch_4_in_1", _r, false, true, false, _blocks[5] ) 
                { 
                    hasPhantom = true, _phantom_set_cmd = 0x0304, _phantom_prop_id = 1039, _phantom_chan = 1, _phantom_val = (ushort)_r._p[1], _phantom_instance = 0,
                    hasGain = true, _gain_instance = 0, _gain_set_cmd = 0x0302, _gain_prop_id = 1034, _gain_chan = 1, _gain_val = (ushort)_r._g[1],
                    hasLimiter = true, _limiter_set_cmd = 0x030A, _limiter_prop_id = 1072, _limiter_chan = 1, _limiter_val = (ushort)_r._limiter[1], _limiter_instance = 0, 
                    hasFilter = true, _filter_instance = 3
                } );
            // Third input: channel index 2, filter instance 0, name ch_1_in_1.
            _blocks.Add( new Channel_block( "M/L Input 3" ) );
            _blocks[6].Height = 75;
            _blocks[6].Width = 225;
            _blocks[6].Channel_def_add( new Channel_def( "ch_1_in_1", _r, false, true, false, _blocks[6] ) 
                { 
                    hasPhantom = true, _phantom_set_cmd = 0x0304, _phantom_prop_id = 1039, _phantom_chan = 2, _phantom_val = (ushort)_r._p[2], _phantom_instance = 0,
                    hasGain = true, _gain_instance = 0, _gain_set_cmd = 0x0302, _gain_prop_id = 1034, _gain_chan = 2, _gain_val = (ushort)_r._g[2],
                    hasLimiter = true, _limiter_set_cmd = 0x030A, _limiter_prop_id = 1072, _limiter_chan = 2, _limiter_val = (ushort)_r._limiter[2], _limiter_instance = 0, 
                    hasFilter = true, _filter_instance = 0
                } );
            // Fourth input: channel index 3, filter instance 1, name ch_2_in_1.
            _blocks.Add( new Channel_block( "M/L Input 4" ) );
            _blocks[7].Height = 75;
            _blocks[7].Width = 225;
            _blocks[7].Channel_def_add( new Channel_def( "ch_2_in_1", _r, false, true, false, _blocks[7] ) 
                { 
                    hasPhantom = true, _phantom_set_cmd = 0x0304, _phantom_prop_id = 1039, _phantom_chan = 3, _phantom_val = (ushort)_r._p[3], _phantom_instance = 0,
                    hasGain = true, _gain_instance = 0, _gain_set_cmd = 0x0302, _gain_prop_id = 1034, _gain_chan = 3, _gain_val = (ushort)_r._g[3],
                    hasLimiter = true, _limiter_set_cmd = 0x030A, _limiter_prop_id = 1072, _limiter_chan = 3, _limiter_val = (ushort)_r._limiter[3], _limiter_instance = 0, 
                    hasFilter = true, _filter_instance = 1
                } );



            // Dante channel blocks
            _blocks.Add( new Channel_block("Dante RX 1") );
            _blocks[8].Height = 75;
            _blocks[8].Width = 225;
            _blocks[8].Channel_def_add( new Channel_def( "ch_5_in_1", _r, false, true, false, _blocks[8] ) { hasFilter = true, _filter_instance = 17 } );
            _blocks.Add( new Channel_block( "Dante RX 2" ) );
            _blocks[9].Height = 75;
            _blocks[9].Width = 225;
            _blocks[9].Channel_def_add( new Channel_def( "ch_6_in_1", _r, false, true, false, _blocks[9] ) { hasFilter = true, _filter_instance = 18 } );
            _blocks.Add( new Channel_block( "Dante RX 3" ) );
            _blocks[10].Height = 75;
            _blocks[10].Width = 225;
            _blocks[10].Channel_def_add( new Channel_def( "ch_7_in_1", _r, false, true, false, _blocks[10] ) { hasFilter = true, _filter_instance = 19 } );
            _blocks.Add( new Channel_block( "Dante RX 4" ) );
            _blocks[11].Height = 75;
            _blocks[11].Width = 225;
            _blocks[11].Channel_def_add( new Channel_def( "ch_8_in_1", _r, false, true, false, _blocks[11] ) { hasFilter = true, _filter_instance = 20 } );


            // Dante transmit channels carry a filter and an output level. Filter instances step by
            // three (4, 7, 10, 13), and level channels 0–3 read _r._l[0..3].
            _blocks.Add( new Channel_block("Dante TX 1") );
            _blocks[12].Height = 75;
            _blocks[12].Width = 225;
            _blocks[12].Channel_def_add( new Channel_def( "ch_1_out_1", _r, true, false, false, _blocks[12] ) { hasFilter = true, _filter_instance = 4, hasLevel = true, _level_instance = 0, _level_chan = 0, _level_val = (ushort)_r._l[0] } );
            _blocks.Add( new Channel_block( "Dante TX 2" ) );
            _blocks[13].Height = 75;
            _blocks[13].Width = 225;
            _blocks[13].Channel_def_add( new Channel_def( "ch_2_out_1", _r, true, false, false, _blocks[13] ) { hasFilter = true, _filter_instance = 7, hasLevel = true, _level_instance = 0, _level_chan = 1, _level_val = (ushort)_r._l[1] } );
            _blocks.Add( new Channel_block( "Dante TX 3" ) );
            _blocks[14].Height = 75;
            _blocks[14].Width = 225;
            _blocks[14].Channel_def_add( new Channel_def( "ch_3_out_1", _r, true, false, false, _blocks[14] ) { hasFilter = true, _filter_instance = 10, hasLevel = true, _level_instance = 0, _level_chan = 2, _level_val = (ushort)_r._l[2] } );
            _blocks.Add( new Channel_block( "Dante TX 4" ) );
            _blocks[15].Height = 75;
            _blocks[15].Width = 225;
            _blocks[15].Channel_def_add( new Channel_def( "ch_4_out_1", _r, true, false, false, _blocks[15] ) { hasFilter = true, _filter_instance = 13, hasLevel = true, _level_instance = 0, _level_chan = 3, _level_val = (ushort)_r._l[3] } );


            // The mic/line output blocks are built like Dante TX 1–4, with the same filter
            // instances (4, 7, 10, 13) and the same level channels and _l values.
            _blocks.Add( new Channel_block("M/L Out 1") );
            _blocks[16].Height = 75;
            _blocks[16].Width = 225;
            _blocks[16].Channel_def_add( new Channel_def( "ch_5_out_1", _r, true, false, false, _blocks[16] ) { hasFilter = true, _filter_instance = 4, hasLevel = true, _level_instance = 0, _level_chan = 0, _level_val = (ushort)_r._l[0] } );
            _blocks.Add( new Channel_block( "M/L Out 2" ) );
            _blocks[17].Height = 75;
            _blocks[17].Width = 225;
            _blocks[17].Channel_def_add( new Channel_def( "ch_6_out_1", _r, true, false, false, _blocks[17] ) { hasFilter = true, _filter_instance = 7, hasLevel = true, _level_instance = 0, _level_chan = 1, _level_val = (ushort)_r._l[1] } );
            _blocks.Add( new Channel_block( "M/L Out 3" ) );
            _blocks[18].Height = 75;
            _blocks[18].Width = 225;
            _blocks[18].Channel_def_add( new Channel_def( "ch_7_out_1", _r, true, false, false, _blocks[18] ) { hasFilter = true, _filter_instance = 10, hasLevel = true, _level_instance = 0, _level_chan = 2, _level_val = (ushort)_r._l[2] } );
            _blocks.Add( new Channel_block( "M/L Out 4" ) );
            _blocks[19].Height = 75;
            _blocks[19].Width = 225;
            _blocks[19].Channel_def_add( new Channel_def( "ch_8_out_1", _r, true, false, false, _blocks[19] ) { hasFilter = true, _filter_instance = 13, hasLevel = true, _level_instance = 0, _level_chan = 3, _level_val = (ushort)_r._l[3] } );
        }

        /// <summary>
        /// Adds sixteen blocks to the canvas in three columns and hooks each one to
        /// channel_block_click. Requires init_blocks to have filled at least sixteen blocks. Mixers
        /// sit at x=450, inputs and Dante receive at x=75, and Dante transmit at x=650.
        /// </summary>
        public void draw_blocks()
        {
            int _chans;
            int _t;

            // mixer blocks (center)
            _t = 50;
            // Mixers are stacked by their real heights with a 35 gap. Tops come out as 50,
            // 50+210+35=295, 295+130+35=460 and 460+165=625.
            for (int i = 0; i < 4; i++)
            {
                RURN_Config_Parent.Children.Add(_blocks[i]);
                _chans = _blocks[i]._channel_defs.Count();
                Canvas.SetLeft(_blocks[i], 450);
                Canvas.SetTop(_blocks[i], _t);
                // Height was set explicitly in init_blocks. The cast to int only drops fractions.
                _t += (int)_blocks[i].Height + 35;
                _blocks[i].MouseLeftButtonDown += channel_block_click;
            }

            // mic/line input blocks (left)
            for (int i = 4; i < 8; i++)
            {
                // Top is 50 + (i-4) × channel count × 160. With one channel per block this gives
                // 50, 210, 370 and 530. A block with two channels would double its step.
                RURN_Config_Parent.Children.Add(_blocks[i]);
                _chans = _blocks[i]._channel_defs.Count();
                Canvas.SetLeft(_blocks[i], 75);
                Canvas.SetTop(_blocks[i], 50 + ((i-4) * _chans * 160) );
                _blocks[i].MouseLeftButtonDown += channel_block_click;
            }

            // dante receive blocks (left)
            for (int i = 8; i < 12; i++)
            {
                RURN_Config_Parent.Children.Add(_blocks[i]);
                _chans = _blocks[i]._channel_defs.Count();
                Canvas.SetLeft(_blocks[i], 75);
                // The offset is i-4 rather than i-8, so the receive blocks continue the left
                // column below the inputs: i=8 gives 50+4×160=690, then 850, 1010 and 1170.
                Canvas.SetTop(_blocks[i], 50 + ((i-4) * _chans * 160) );
                _blocks[i].MouseLeftButtonDown += channel_block_click;
            }

            // dante transmit blocks (right)
            for (int i = 12; i < 16; i++)
            {
                RURN_Config_Parent.Children.Add(_blocks[i]);
                _chans = _blocks[i]._channel_defs.Count();
                Canvas.SetLeft(_blocks[i], 650);
                // The transmit column restarts at 50 using i-12, so it lines up with the inputs:
                // 50, 210, 370, 530.
                Canvas.SetTop(_blocks[i], 50 + ((i-12) * _chans * 160));
                _blocks[i].MouseLeftButtonDown += channel_block_click;
            }
        }

        /// <summary>
        /// Clears all highlighting, then lights the cables whose jacks match a channel of the
        /// clicked block, then shades the clicked block. The reset runs first so the new highlight
        /// is not overwritten. Only blocks placed on RURN_Config_Parent raise this event, because
        /// draw_blocks attaches it only there.
        /// </summary>
        private void channel_block_click(object sender, MouseButtonEventArgs e)
        {
            // Stroke pattern of 4 on and 4 off, in stroke-thickness units, given to every reset
            // path.
            DoubleCollection dash = new DoubleCollection() { 4, 4 };
            DoubleCollection dots = new DoubleCollection();
            dots.Add(2);
            dots.Add(2);
            dots.Add(1);

            // first find and turn off all backgrounds
            var t = RURN_Config_Parent.Children.OfType<Channel_block>();
            foreach (Channel_block c in t.ToList())
            {
                // The resource must exist and hold a Color, or the unboxing cast throws.
                c.Channel_block_canvas.Background = new SolidColorBrush ((Color)Application.Current.Resources["Grey1"]);
            }

            // find all the patches and reset them
            var u = RURN_Config_Parent.Children.OfType<Path>();
            // Acts on every Path child of the canvas, not only the cable paths in _patch.
            foreach (Path p in u.ToList())
            {
                p.Stroke = new SolidColorBrush((Color)Application.Current.Resources["White1"]);
                p.StrokeDashArray = dash;
                // Thickness 0 makes the reset paths invisible, so only the cables lit below can be
                // seen.
                p.StrokeThickness = 0;
            }


            // dig thru the channel block clicked on and find all jacks
            // search through patch lines for jacks exposed in the channel block and light up the patch lines
            var l = (sender as Channel_block).Channel_block_canvas.Children.OfType<Channel_def>();
            foreach(Channel_def s in l.ToList())
            {
                foreach(Channel_patch_cable c in _patch)
                {
                    // A cable lights when its a-jack is the same object as this channel's a-jack.
                    // The b-jack test below is separate, so one cable can pass both.
                    if(c._a_jack == s._a_jack)
                    {
                        // if it's a mixer channel, do the color thing
                        if( c._a_jack._parent_def.hasMXLevel )
                        {
                            // The colour follows the level stored on the jack's owning channel.
                            // For example, _MXLevel 39 gives a green stroke 4 thick, while 40 or
                            // more gives black at 2.
                            if( c._a_jack._parent_def._MXLevel < 40)
                            {
                                c.path.Stroke = (SolidColorBrush)Application.Current.Resources["GreenButtonBrush"];
                                c.path.StrokeThickness = 4;
                            }
                            else
                            {
                                c.path.Stroke = (SolidColorBrush)Application.Current.Resources["BlackButtonBrush"];
                                c.path.StrokeThickness = 2;
                            }
                        }
                        // if not, use the panel shade
                        else
                        {
                            // A cable whose a-jack does not belong to a mixer input gets the same
                            // panel shade the clicked block receives, at thickness 2.
                            c.path.Stroke = new SolidColorBrush((Color)Application.Current.Resources["panel_shade_1"]);
                            c.path.StrokeThickness = 2;
                        }
                        // Clearing the dash array draws the lit cable solid, undoing the
                        // 4-on-4-off reset pattern.
                        c.path.StrokeDashArray = null;
                    }

                    // Runs after the a-jack branch. When both match, the b-jack's owning channel
                    // decides the final stroke.
                    if(c._b_jack == s._b_jack)
                    {
                        // if it's a mixer channel, do the color thing
                        if( c._b_jack._parent_def.hasMXLevel )
                        {
                            // Uses the same 40 threshold as the a-jack branch, read from the
                            // b-jack's owning channel.
                            if( c._b_jack._parent_def._MXLevel < 40)
                            {
                                c.path.Stroke = (SolidColorBrush)Application.Current.Resources["GreenButtonBrush"];
                                c.path.StrokeThickness = 4;
                            }
                            else
                            {
                                c.path.Stroke = (SolidColorBrush)Application.Current.Resources["BlackButtonBrush"];
                                c.path.StrokeThickness = 2;
                            }
                        }
                        // if not, use the panel shade
                        else
                        {
                            // Uses the same panel shade and thickness as the a-jack fallback.
                            c.path.Stroke = new SolidColorBrush((Color)Application.Current.Resources["panel_shade_1"]);
                            c.path.StrokeThickness = 2;
                        }
                        // The lit cable is made solid here as well.
                        c.path.StrokeDashArray = null;
                    }
                }
            }

            (sender as Channel_block).Channel_block_canvas.Background = new SolidColorBrush((Color)Application.Current.Resources["panel_shade_1"]);

        }

        /// <summary>
        /// Shows a modal box reading "MX: " followed by the argument. The call blocks until the box
        /// is dismissed.
        /// </summary>
        public void mixer_select( string _mx )
        {
            MessageBox.Show("MX: " + _mx );
        }

        /// <summary>
        /// Loaded can fire more than once, for example each time the control rejoins the visual
        /// tree. The count check builds the 24 cables only once. Without it, a second call would
        /// append cables 24–47 and redraw 0–23 by index. Building the cables here means the blocks
        /// are already placed on the canvas.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            if (_patch.Count == 0) init_patch_cables();
        }
    }
}
