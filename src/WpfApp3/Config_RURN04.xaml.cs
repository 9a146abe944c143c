/*
 * Builds and runs an interactive routing diagram for a remote unit. Twelve channel blocks (four
 * mixers, four receive inputs and four outputs) are created in a fixed order and placed on the
 * RURN_Config_Parent canvas. Twenty patch cables are added to join them once the control loads.
 * The blocks' definitions take their starting values from arrays on the RemoteUnit, and seven
 * update events from that unit push fresh array values back into the matching definitions.
 * Clicking a block hides every line, then redraws only the cables touching that block's
 * definitions, coloured by mixer level.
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
    /// Interaction logic for Config_RURN04.xaml
    /// </summary>
    public partial class Config_RURN04 : UserControl
    {
        /// <summary>
        /// Source of every starting value and of the update events; its arrays (_mix, _l, _oa, _g,
        /// _p, _limiter, _inverter) are read by index both in init_blocks and in the handlers
        /// below.
        /// </summary>
        private RemoteUnit _r;
        private _app_graphics _g = new _app_graphics();

        /// <summary>
        /// Holds the twelve blocks in RURN04_BLOCK_ID order; position in the list is the block's
        /// identity, since every lookup casts an enum value to an index.
        /// </summary>
        private List<Channel_block> _blocks = new List<Channel_block>();

        /// <summary>
        /// Patch cables in creation order: 0-3 run from the four receive blocks into MX 1, 4-7 from
        /// each mixer to its output block, and 8-11, 12-15 and 16-19 feed MX 2, MX 3 and MX 4.
        /// Stays empty until the control's Loaded event.
        /// </summary>
        private List<Channel_patch_cable> _patch = new List<Channel_patch_cable>();

        public Config_RURN04(RemoteUnit r)
        {
            InitializeComponent();

            _r = r;

            // Subscribing before init_blocks does no harm: each handler walks _blocks, which is an
            // empty list until init_blocks fills it, so an early event changes nothing.
            _r.mixerLevelsUpdated += mx_updated;
            _r.phantomsUpdated += ph_updated;
            _r.limitersUpdated += lim_updated;
            _r.invertersUpdated += inv_updated;
            _r.outAttensUpdated += oa_updated;
            _r.gainsUpdated += ga_updated;
            _r.levelsUpdated += lv_updated;

            // Must run before draw_blocks, which reads _blocks[0] to _blocks[11] by index and
            // would throw on an empty list.
            init_blocks();

            // Only places blocks; cables are drawn later from UserControl_Loaded, when the blocks
            // they join are already on the canvas.
            draw_blocks();
        }

        //--- 20241127
        private void lv_updated(object sender, EventArgs e)
        {
            // Pushes fresh level values into every definition that has a level: each def names its
            // own slot through _level_chan, so an output def with _level_chan 2 receives _r._l[2].
            // Defs without the flag are skipped, so one pass over all blocks is enough.
            foreach (var b in _blocks)
            {
                foreach (var c in b._channel_defs)
                {
                    if (c.hasLevel)
                    {
                        c.set_level((ushort)_r._l[c._level_chan]);
                    }

                    //... our parent will update the line colors ...
                }
            }
        }
        //--- 20241127
        private void mx_updated(object sender, EventArgs e)
        {
            // Same walk for mixer gains, indexed in two dimensions: the def's _mixer_instance
            // picks the mixer and _mixer_chan picks the input, so mx_3_in_2 (instance 2, chan 1)
            // receives _r._mix[2, 1]. Only defs flagged hasMXLevel take part.
            foreach(var b in _blocks)
            {
                foreach (var c in b._channel_defs)
                {
                    if (c.hasMXLevel)
                    {
                        c.set_mx_level((ushort)_r._mix[c._mixer_instance,c._mixer_chan]);
                    }

                    //... our parent will update the line colors ...
                }
            }
        }
        //--- 20241127
        private void oa_updated(object sender, EventArgs e)
        {
            // Output-attenuation refresh: each def flagged hasOutAtten takes _r._oa at its own
            // _outatten_chan, so the four output blocks read slots 0 to 3.
            foreach (var b in _blocks)
            {
                foreach (var c in b._channel_defs)
                {
                    if (c.hasOutAtten)
                    {
                        c.set_oa_level((ushort)_r._oa[c._outatten_chan]);
                    }

                    //... our parent will update the line colors ...
                }
            }
        }
        //--- 20241127
        private void ga_updated(object sender, EventArgs e)
        {
            // Gain refresh: defs flagged hasGain take _r._g at their _gain_chan. No initializer in
            // init_blocks sets hasGain.
            foreach (var b in _blocks)
            {
                foreach (var c in b._channel_defs)
                {
                    if (c.hasGain)
                    {
                        c.set_ga_level((ushort)_r._g[c._gain_chan]);
                    }

                    //... our parent will update the line colors ...
                }
            }
        }
        //--- 20241127
        private void ph_updated(object sender, EventArgs e)
        {
            // Phantom refresh: defs flagged hasPhantom take _r._p at their _phantom_chan. No
            // initializer in init_blocks sets hasPhantom.
            foreach (var b in _blocks)
            {
                foreach (var c in b._channel_defs)
                {
                    if (c.hasPhantom)
                    {
                        c.set_ph_level((ushort)_r._p[c._phantom_chan]);
                    }

                    //... our parent will update the line colors ...
                }
            }
        }
        //--- 20241127
        private void lim_updated(object sender, EventArgs e)
        {
            // Limiter refresh: defs flagged hasLimiter take _r._limiter at their _limiter_chan. No
            // initializer in init_blocks sets hasLimiter.
            foreach (var b in _blocks)
            {
                foreach (var c in b._channel_defs)
                {
                    if (c.hasLimiter)
                    {
                        c.set_lim_level((ushort)_r._limiter[c._limiter_chan]);
                    }

                    //... our parent will update the line colors ...
                }
            }
        }
        //--- 20241127
        private void inv_updated(object sender, EventArgs e)
        {
            // Polarity refresh: the flag is hasPolarity, but the value comes from the _inverter
            // array at _polarity_chan. This matches how init_blocks seeds _polarity_val from
            // _r._inverter at the same index.
            foreach (var b in _blocks)
            {
                foreach (var c in b._channel_defs)
                {
                    if (c.hasPolarity)
                    {
                        c.set_inv_level((ushort)_r._inverter[c._polarity_chan]);
                    }

                    //... our parent will update the line colors ...
                }
            }
        }

        //
        public void init_patch_cables()
        {
            //... "attach"  a single channel to all four send busses
            _patch.Add(new Channel_patch_cable(
            _blocks[(int)RURN04_BLOCK_ID.BLOCK_ID_AES4_RX_1],0,   //... send block
            _blocks[(int)RURN04_BLOCK_ID.BLOCK_ID_MX_1],0,        //... channel output
            RURN_Config_Parent));                                 //... definition of parent canvas
            // Each cable takes a source block and def index, a destination block and def index,
            // and the canvas. The source index is 0 because every receive block holds a single
            // def, while the destination index 0-3 picks the mixer input, so RX 2 lands on input
            // index 1.
            _patch.Add(new Channel_patch_cable(
            _blocks[(int)RURN04_BLOCK_ID.BLOCK_ID_AES4_RX_2], 0,   //... send block
            _blocks[(int)RURN04_BLOCK_ID.BLOCK_ID_MX_1], 1,        //... channel output
            RURN_Config_Parent));                                  //... definition of parent canvas
            _patch.Add(new Channel_patch_cable(
            _blocks[(int)RURN04_BLOCK_ID.BLOCK_ID_AES4_RX_3], 0,   //... send block
            _blocks[(int)RURN04_BLOCK_ID.BLOCK_ID_MX_1], 2,        //... channel output
            RURN_Config_Parent));                                  //... definition of parent canvas
            _patch.Add(new Channel_patch_cable(
            _blocks[(int)RURN04_BLOCK_ID.BLOCK_ID_AES4_RX_4], 0,   //... send block
            _blocks[(int)RURN04_BLOCK_ID.BLOCK_ID_MX_1], 3,        //... channel output
            RURN_Config_Parent));                                  //... definition of parent canvas
            // Routes are drawn in batches right after each group is added. The hard-coded indexes
            // 0-3 assume _patch was empty on entry, which UserControl_Loaded ensures with its
            // Count check.
            _patch[0].drawRoute();
            _patch[1].drawRoute();
            _patch[2].drawRoute();
            _patch[3].drawRoute();


            //... "attach" mixer outs to output jacks
            _patch.Add(new Channel_patch_cable(
            _blocks[(int)RURN04_BLOCK_ID.BLOCK_ID_MX_1], 0,        //... mixer block
            _blocks[(int)RURN04_BLOCK_ID.BLOCK_ID_CHAN_1], 0,      //... channel output
            RURN_Config_Parent));                                 //... definition of parent canvas
            _patch.Add(new Channel_patch_cable(
            _blocks[(int)RURN04_BLOCK_ID.BLOCK_ID_MX_2], 0,        //... mixer block
            _blocks[(int)RURN04_BLOCK_ID.BLOCK_ID_CHAN_2], 0,      //... channel output
            RURN_Config_Parent));
            _patch.Add(new Channel_patch_cable(
            _blocks[(int)RURN04_BLOCK_ID.BLOCK_ID_MX_3], 0,        //... mixer block
            _blocks[(int)RURN04_BLOCK_ID.BLOCK_ID_CHAN_3], 0,      //... channel output
            RURN_Config_Parent));
            _patch.Add(new Channel_patch_cable(
            _blocks[(int)RURN04_BLOCK_ID.BLOCK_ID_MX_4], 0,        //... mixer block
            _blocks[(int)RURN04_BLOCK_ID.BLOCK_ID_CHAN_4], 0,      //... channel output
            RURN_Config_Parent));
            // Indexes 4-7 are the mixer-to-output cables, one per mixer, each landing on its
            // output block's only def.
            _patch[4].drawRoute();
            _patch[5].drawRoute();
            _patch[6].drawRoute();
            _patch[7].drawRoute();

            //... each mics input jacks are "attached" all mixers
            //----------------------------------------------------
            //... "attach" a single channel to all four send busses
            _patch.Add(new Channel_patch_cable(
            _blocks[(int)RURN04_BLOCK_ID.BLOCK_ID_AES4_RX_1], 0,   //... send block
            _blocks[(int)RURN04_BLOCK_ID.BLOCK_ID_MX_2], 0,        //... channel output
            RURN_Config_Parent));                                  //... definition of parent canvas
            // Same four-way fan-in as the MX 1 group, now onto MX 2's inputs 0-3. MX 3 and MX 4
            // follow, giving every receive block a cable to every mixer.
            _patch.Add(new Channel_patch_cable(
            _blocks[(int)RURN04_BLOCK_ID.BLOCK_ID_AES4_RX_2], 0,   //... send block
            _blocks[(int)RURN04_BLOCK_ID.BLOCK_ID_MX_2], 1,         //... channel output
            RURN_Config_Parent));                                  //... definition of parent canvas
            _patch.Add(new Channel_patch_cable(
            _blocks[(int)RURN04_BLOCK_ID.BLOCK_ID_AES4_RX_3], 0,   //... send block
            _blocks[(int)RURN04_BLOCK_ID.BLOCK_ID_MX_2], 2,         //... channel output
            RURN_Config_Parent));                                  //... definition of parent canvas
            _patch.Add(new Channel_patch_cable(
            _blocks[(int)RURN04_BLOCK_ID.BLOCK_ID_AES4_RX_4], 0,   //... send block
            _blocks[(int)RURN04_BLOCK_ID.BLOCK_ID_MX_2], 3,         //... channel output
            RURN_Config_Parent));                                  //... definition of parent canvas
            // Cables 8-11. Indexes keep counting from the previous batches, so reordering the
            // groups means renumbering every drawRoute line below.
            _patch[8].drawRoute();
            _patch[9].drawRoute();
            _patch[10].drawRoute();
            _patch[11].drawRoute();

            //... each mics input jacks are "attached" all mixers
            //----------------------------------------------------
            //... "attach" a single channel to all four send busses
            _patch.Add(new Channel_patch_cable(
            _blocks[(int)RURN04_BLOCK_ID.BLOCK_ID_AES4_RX_1], 0,   //... send block
            _blocks[(int)RURN04_BLOCK_ID.BLOCK_ID_MX_3], 0,        //... channel output
            RURN_Config_Parent));                                  //... definition of parent canvas
            _patch.Add(new Channel_patch_cable(
            _blocks[(int)RURN04_BLOCK_ID.BLOCK_ID_AES4_RX_2], 0,   //... send block
            _blocks[(int)RURN04_BLOCK_ID.BLOCK_ID_MX_3], 1,         //... channel output
            RURN_Config_Parent));                                  //... definition of parent canvas
            _patch.Add(new Channel_patch_cable(
            _blocks[(int)RURN04_BLOCK_ID.BLOCK_ID_AES4_RX_3], 0,   //... send block
            _blocks[(int)RURN04_BLOCK_ID.BLOCK_ID_MX_3], 2,         //... channel output
            RURN_Config_Parent));                                  //... definition of parent canvas
            _patch.Add(new Channel_patch_cable(
            _blocks[(int)RURN04_BLOCK_ID.BLOCK_ID_AES4_RX_4], 0,   //... send block
            _blocks[(int)RURN04_BLOCK_ID.BLOCK_ID_MX_3], 3,         //... channel output
            RURN_Config_Parent));                                  //... definition of parent canvas
            // Cables 12-15 into MX 3.
            _patch[12].drawRoute();
            _patch[13].drawRoute();
            _patch[14].drawRoute();
            _patch[15].drawRoute();

            //... each mics input jacks are "attached" all mixers
            //----------------------------------------------------
            //... "attach" a single channel to all four send busses
            _patch.Add(new Channel_patch_cable(
            _blocks[(int)RURN04_BLOCK_ID.BLOCK_ID_AES4_RX_1], 0,   //... send block
            _blocks[(int)RURN04_BLOCK_ID.BLOCK_ID_MX_4], 0,        //... channel output
            RURN_Config_Parent));                                  //... definition of parent canvas
            _patch.Add(new Channel_patch_cable(
            _blocks[(int)RURN04_BLOCK_ID.BLOCK_ID_AES4_RX_2], 0,   //... send block
            _blocks[(int)RURN04_BLOCK_ID.BLOCK_ID_MX_4], 1,         //... channel output
            RURN_Config_Parent));                                  //... definition of parent canvas
            _patch.Add(new Channel_patch_cable(
            _blocks[(int)RURN04_BLOCK_ID.BLOCK_ID_AES4_RX_3], 0,   //... send block
            _blocks[(int)RURN04_BLOCK_ID.BLOCK_ID_MX_4], 2,         //... channel output
            RURN_Config_Parent));                                  //... definition of parent canvas
            _patch.Add(new Channel_patch_cable(
            _blocks[(int)RURN04_BLOCK_ID.BLOCK_ID_AES4_RX_4], 0,   //... send block
            _blocks[(int)RURN04_BLOCK_ID.BLOCK_ID_MX_4], 3,         //... channel output
            RURN_Config_Parent));                                  //... definition of parent canvas
            // Cables 16-19 into MX 4, bringing the total to twenty.
            _patch[16].drawRoute();
            _patch[17].drawRoute();
            _patch[18].drawRoute();
            _patch[19].drawRoute();

        }

        
        /// <summary>
        /// Values double as indexes into _blocks, so the member order must equal the order of the
        /// Add calls in init_blocks: mixers 0-3, receive blocks 4-7, outputs 8-11. draw_blocks
        /// loops over the same three ranges.
        /// </summary>
        private enum RURN04_BLOCK_ID
        {
            BLOCK_ID_MX_1,
            BLOCK_ID_MX_2,
            BLOCK_ID_MX_3,
            BLOCK_ID_MX_4,

            BLOCK_ID_AES4_RX_1,
            BLOCK_ID_AES4_RX_2,
            BLOCK_ID_AES4_RX_3,
            BLOCK_ID_AES4_RX_4,

            BLOCK_ID_CHAN_1,
            BLOCK_ID_CHAN_2,
            BLOCK_ID_CHAN_3,
            BLOCK_ID_CHAN_4,
        }
        /// <summary>
        /// Builds all twelve blocks. Each Add is followed at once by lookups with its enum value,
        /// which only works because the list grows in enum order; moving an Add breaks every later
        /// lookup. Starting values are read from _r here, so _mix must be at least 4 by 4, and _l,
        /// _inverter and _oa at least 4 long.
        /// </summary>
        public void init_blocks()
        {

            //... 20241125 => a few collections/lists need to be "in-sync"

            //... mixers blocks
            _blocks.Add(new Channel_block("MX 1"));
            // Mixer blocks are 135 wide and 140 tall, taller than the 75-high single-def blocks
            // because each holds five defs.
            _blocks[(int)RURN04_BLOCK_ID.BLOCK_ID_MX_1].Height = 140;
            _blocks[(int)RURN04_BLOCK_ID.BLOCK_ID_MX_1].Width = 135;
            // Four input defs per mixer, each storing its mixer and input position. Those two
            // numbers are what mx_updated later uses to index _r._mix, so they must agree with the
            // indexes used for _MXLevel here.
            _blocks[(int)RURN04_BLOCK_ID.BLOCK_ID_MX_1]
                .Channel_def_add(new Channel_def("mx_1_in_1", _r, true, false, false, _blocks[(int)RURN04_BLOCK_ID.BLOCK_ID_MX_1])
                { hasMXLevel = true, _MXLevel = (ushort)_r._mix[0, 0],_mx_prop_id = (int)_app_parameter_dictionary.PROP_ID_MIXER_GAIN, _mixer_instance = 0, _mixer_chan = 0 });
            _blocks[(int)RURN04_BLOCK_ID.BLOCK_ID_MX_1]
                .Channel_def_add(new Channel_def("mx_1_in_2", _r, true, false, false, _blocks[(int)RURN04_BLOCK_ID.BLOCK_ID_MX_1])
                { hasMXLevel = true, _MXLevel = (ushort)_r._mix[0, 1], _mx_prop_id = (int)_app_parameter_dictionary.PROP_ID_MIXER_GAIN, _mixer_instance = 0, _mixer_chan = 1 });
            _blocks[(int)RURN04_BLOCK_ID.BLOCK_ID_MX_1]
                .Channel_def_add(new Channel_def("mx_1_in_3", _r, true, false, false, _blocks[(int)RURN04_BLOCK_ID.BLOCK_ID_MX_1])
                { hasMXLevel = true, _MXLevel = (ushort)_r._mix[0, 2], _mx_prop_id = (int)_app_parameter_dictionary.PROP_ID_MIXER_GAIN, _mixer_instance = 0, _mixer_chan = 2 });
            _blocks[(int)RURN04_BLOCK_ID.BLOCK_ID_MX_1]
                .Channel_def_add(new Channel_def("mx_1_in_4", _r, true, false, false, _blocks[(int)RURN04_BLOCK_ID.BLOCK_ID_MX_1])
                { hasMXLevel = true, _MXLevel = (ushort)_r._mix[0, 3], _mx_prop_id = (int)_app_parameter_dictionary.PROP_ID_MIXER_GAIN, _mixer_instance = 0, _mixer_chan = 3 });
            // Fifth def, at index 4, carries no mixer level, so mx_updated skips it.
            _blocks[(int)RURN04_BLOCK_ID.BLOCK_ID_MX_1]
                .Channel_def_add(new Channel_def("mx_1_out_1", _r, false, true, true, _blocks[(int)RURN04_BLOCK_ID.BLOCK_ID_MX_1])
                { _center_right = true });
            //... ...
            _blocks.Add(new Channel_block("MX 2"));
            // MX 2 to MX 4 repeat MX 1 with the instance number raised by one, so MX 2's inputs
            // read row 1 of _r._mix.
            _blocks[(int)RURN04_BLOCK_ID.BLOCK_ID_MX_2].Height = 140;
            _blocks[(int)RURN04_BLOCK_ID.BLOCK_ID_MX_2].Width = 135;
            _blocks[(int)RURN04_BLOCK_ID.BLOCK_ID_MX_2]
                .Channel_def_add(new Channel_def("mx_2_in_1", _r, true, false, false, _blocks[(int)RURN04_BLOCK_ID.BLOCK_ID_MX_2])
                { hasMXLevel = true, _MXLevel = (ushort)_r._mix[1, 0],_mx_prop_id = (int)_app_parameter_dictionary.PROP_ID_MIXER_GAIN, _mixer_instance = 1, _mixer_chan = 0 });
            _blocks[(int)RURN04_BLOCK_ID.BLOCK_ID_MX_2]
                .Channel_def_add(new Channel_def("mx_2_in_2", _r, true, false, false, _blocks[(int)RURN04_BLOCK_ID.BLOCK_ID_MX_2])
                {hasMXLevel = true, _MXLevel = (ushort)_r._mix[1, 1], _mx_prop_id = (int)_app_parameter_dictionary.PROP_ID_MIXER_GAIN, _mixer_instance = 1, _mixer_chan = 1 });
            _blocks[(int)RURN04_BLOCK_ID.BLOCK_ID_MX_2]
                .Channel_def_add(new Channel_def("mx_2_in_3", _r, true, false, false, _blocks[(int)RURN04_BLOCK_ID.BLOCK_ID_MX_2])
                { hasMXLevel = true, _MXLevel = (ushort)_r._mix[1, 2], _mx_prop_id = (int)_app_parameter_dictionary.PROP_ID_MIXER_GAIN, _mixer_instance = 1, _mixer_chan = 2 });
            _blocks[(int)RURN04_BLOCK_ID.BLOCK_ID_MX_2]
                .Channel_def_add(new Channel_def("mx_2_in_4", _r, true, false, false, _blocks[(int)RURN04_BLOCK_ID.BLOCK_ID_MX_2])
                { hasMXLevel = true, _MXLevel = (ushort)_r._mix[1, 3], _mx_prop_id = (int)_app_parameter_dictionary.PROP_ID_MIXER_GAIN, _mixer_instance = 1, _mixer_chan = 3 });
            _blocks[(int)RURN04_BLOCK_ID.BLOCK_ID_MX_2]
                .Channel_def_add(new Channel_def("mx_2_out_1", _r, false, true, true, _blocks[(int)RURN04_BLOCK_ID.BLOCK_ID_MX_2]));
            //... ...
            _blocks.Add(new Channel_block("MX 3"));
            _blocks[(int)RURN04_BLOCK_ID.BLOCK_ID_MX_3].Height = 140;
            _blocks[(int)RURN04_BLOCK_ID.BLOCK_ID_MX_3].Width = 135;
            _blocks[(int)RURN04_BLOCK_ID.BLOCK_ID_MX_3]
                .Channel_def_add(new Channel_def("mx_3_in_1", _r, true, false, false, _blocks[(int)RURN04_BLOCK_ID.BLOCK_ID_MX_3])
                { hasMXLevel = true, _MXLevel = (ushort)_r._mix[2, 0], _mx_prop_id = (int)_app_parameter_dictionary.PROP_ID_MIXER_GAIN, _mixer_instance = 2, _mixer_chan = 0 });
            _blocks[(int)RURN04_BLOCK_ID.BLOCK_ID_MX_3]
                .Channel_def_add(new Channel_def("mx_3_in_2", _r, true, false, false, _blocks[(int)RURN04_BLOCK_ID.BLOCK_ID_MX_3])
                { hasMXLevel = true, _MXLevel = (ushort)_r._mix[2, 1], _mx_prop_id = (int)_app_parameter_dictionary.PROP_ID_MIXER_GAIN, _mixer_instance = 2, _mixer_chan = 1 });
            _blocks[(int)RURN04_BLOCK_ID.BLOCK_ID_MX_3]
                .Channel_def_add(new Channel_def("mx_3_in_3", _r, true, false, false, _blocks[(int)RURN04_BLOCK_ID.BLOCK_ID_MX_3])
                { hasMXLevel = true, _MXLevel = (ushort)_r._mix[2, 2], _mx_prop_id = (int)_app_parameter_dictionary.PROP_ID_MIXER_GAIN, _mixer_instance = 2, _mixer_chan = 2 });
            _blocks[(int)RURN04_BLOCK_ID.BLOCK_ID_MX_3]
                .Channel_def_add(new Channel_def("mx_3_in_4", _r, true, false, false, _blocks[(int)RURN04_BLOCK_ID.BLOCK_ID_MX_3])
                { hasMXLevel = true, _MXLevel = (ushort)_r._mix[2, 3], _mx_prop_id = (int)_app_parameter_dictionary.PROP_ID_MIXER_GAIN, _mixer_instance = 2, _mixer_chan = 3 });
            _blocks[(int)RURN04_BLOCK_ID.BLOCK_ID_MX_3]
                .Channel_def_add(new Channel_def("mx_3_out_1", _r, false, true, true, _blocks[(int)RURN04_BLOCK_ID.BLOCK_ID_MX_3]));
            //... ...
            _blocks.Add(new Channel_block("MX 4"));
            _blocks[(int)RURN04_BLOCK_ID.BLOCK_ID_MX_4].Height = 140;
            _blocks[(int)RURN04_BLOCK_ID.BLOCK_ID_MX_4].Width = 135;
            _blocks[(int)RURN04_BLOCK_ID.BLOCK_ID_MX_4]
                .Channel_def_add(new Channel_def("mx_4_in_1", _r, true, false, false, _blocks[(int)RURN04_BLOCK_ID.BLOCK_ID_MX_4])
                { hasMXLevel = true, _MXLevel = (ushort)_r._mix[3, 0], _mx_prop_id = (int)_app_parameter_dictionary.PROP_ID_MIXER_GAIN, _mixer_instance = 3, _mixer_chan = 0 });
            _blocks[(int)RURN04_BLOCK_ID.BLOCK_ID_MX_4]
                .Channel_def_add(new Channel_def("mx_4_in_2", _r, true, false, false, _blocks[(int)RURN04_BLOCK_ID.BLOCK_ID_MX_4])
                { hasMXLevel = true, _MXLevel = (ushort)_r._mix[3, 1], _mx_prop_id = (int)_app_parameter_dictionary.PROP_ID_MIXER_GAIN, _mixer_instance = 3, _mixer_chan = 1 });
            _blocks[(int)RURN04_BLOCK_ID.BLOCK_ID_MX_4]
                .Channel_def_add(new Channel_def("mx_4_in_3", _r, true, false, false, _blocks[(int)RURN04_BLOCK_ID.BLOCK_ID_MX_4])
                { hasMXLevel = true, _MXLevel = (ushort)_r._mix[3, 2], _mx_prop_id = (int)_app_parameter_dictionary.PROP_ID_MIXER_GAIN, _mixer_instance = 3, _mixer_chan = 2 });
            _blocks[(int)RURN04_BLOCK_ID.BLOCK_ID_MX_4]
                .Channel_def_add(new Channel_def("mx_4_in_4", _r, true, false, false, _blocks[(int)RURN04_BLOCK_ID.BLOCK_ID_MX_4])
                { hasMXLevel = true, _MXLevel = (ushort)_r._mix[3, 3], _mx_prop_id = (int)_app_parameter_dictionary.PROP_ID_MIXER_GAIN, _mixer_instance = 3, _mixer_chan = 3 });
            _blocks[(int)RURN04_BLOCK_ID.BLOCK_ID_MX_4]
                .Channel_def_add(new Channel_def("mx_4_out_1", _r, false, true, true, _blocks[(int)RURN04_BLOCK_ID.BLOCK_ID_MX_4]));

            //... Dante Receive Blocks
            _blocks.Add(new Channel_block("Dante RX 1"));
            // Receive blocks hold one def each, with filter instances 0-3. No level-style flag is
            // set in these initializers.
            _blocks[(int)RURN04_BLOCK_ID.BLOCK_ID_AES4_RX_1].Height = 75;
            _blocks[(int)RURN04_BLOCK_ID.BLOCK_ID_AES4_RX_1].Width = 225;
            _blocks[(int)RURN04_BLOCK_ID.BLOCK_ID_AES4_RX_1]
                .Channel_def_add(new Channel_def("ch_1_in_1", _r, false, true, false, _blocks[(int)RURN04_BLOCK_ID.BLOCK_ID_AES4_RX_1])
                { hasFilter = true, _filter_instance = 0,});
            //... ...
            _blocks.Add(new Channel_block("Dante RX 2"));
            _blocks[(int)RURN04_BLOCK_ID.BLOCK_ID_AES4_RX_2].Height = 75;
            _blocks[(int)RURN04_BLOCK_ID.BLOCK_ID_AES4_RX_2].Width = 225;
            _blocks[(int)RURN04_BLOCK_ID.BLOCK_ID_AES4_RX_2]
                .Channel_def_add(new Channel_def("ch_2_in_1", _r, false, true, false, _blocks[(int)RURN04_BLOCK_ID.BLOCK_ID_AES4_RX_2])
                { hasFilter = true, _filter_instance = 1 });
            //... ...
            _blocks.Add(new Channel_block("Dante RX 3"));
            _blocks[(int)RURN04_BLOCK_ID.BLOCK_ID_AES4_RX_3].Height = 75;
            _blocks[(int)RURN04_BLOCK_ID.BLOCK_ID_AES4_RX_3].Width = 225;
            _blocks[(int)RURN04_BLOCK_ID.BLOCK_ID_AES4_RX_3]
                .Channel_def_add(new Channel_def("ch_3_in_1", _r, false, true, false, _blocks[(int)RURN04_BLOCK_ID.BLOCK_ID_AES4_RX_3])
                { hasFilter = true, _filter_instance = 2 });
            //... ...
            _blocks.Add(new Channel_block("Dante RX 4"));
            _blocks[(int)RURN04_BLOCK_ID.BLOCK_ID_AES4_RX_4].Height = 75;
            _blocks[(int)RURN04_BLOCK_ID.BLOCK_ID_AES4_RX_4].Width = 225;
            _blocks[(int)RURN04_BLOCK_ID.BLOCK_ID_AES4_RX_4]
                .Channel_def_add(new Channel_def("ch_4_in_1", _r, false, true, false, _blocks[(int)RURN04_BLOCK_ID.BLOCK_ID_AES4_RX_4])
                { hasFilter = true, _filter_instance = 3 });

            //... config blocks, done this way to allow for adding a $input pad
            _blocks.Add(new Channel_block("M/L Output 1"));
            _blocks[(int)RURN04_BLOCK_ID.BLOCK_ID_CHAN_1].Height = 75;
            _blocks[(int)RURN04_BLOCK_ID.BLOCK_ID_CHAN_1].Width = 225;
            // Each output def combines level, filter, polarity and output attenuation. The chan
            // fields index _r._l, _r._inverter and _r._oa, both here and in the matching update
            // handlers. The filter instances step by three (4, 7, 10, 13).
            _blocks[(int)RURN04_BLOCK_ID.BLOCK_ID_CHAN_1]
                .Channel_def_add(new Channel_def("ch_3_out_1", _r, true, false, false, _blocks[(int)RURN04_BLOCK_ID.BLOCK_ID_CHAN_1])
                {
                    //... log level
                    hasLevel = true, _level_instance = 0, _level_chan = 0, _level_val = (ushort)_r._l[0],

                    //... filter
                    hasFilter = true, _filter_instance = 4,

                    //... polarity
                    hasPolarity = true, _polarity_set_cmd = (int)RURN04_CMD.SET_CHANNEL_POLARITY, _polarity_prop_id = (int)_app_parameter_dictionary.PROP_ID_CHAN_LIN_SIGN, _polarity_chan = 0, _polarity_val = (ushort)_r._inverter[0], _polarity_instance = 0,

                    //... output atten
                    hasOutAtten = true, _outatten_set_cmd = (int)RURN04_CMD.SET_CHANNEL_ATTENUATION, _outatten_prop_id = (int)_app_parameter_dictionary.PROP_ID_CHAN_PRE_FADER_ATT, _outatten_chan = 0, _outatten_val = (ushort)_r._oa[0], _outatten_instance = 0


                });

            // Second output block; its def uses slot 1 in every per-channel array.
            _blocks.Add(new Channel_block("M/L Output 2"));
            _blocks[(int)RURN04_BLOCK_ID.BLOCK_ID_CHAN_2].Height = 75;
            _blocks[(int)RURN04_BLOCK_ID.BLOCK_ID_CHAN_2].Width = 225;
            _blocks[(int)RURN04_BLOCK_ID.BLOCK_ID_CHAN_2]
                .Channel_def_add(new Channel_def("ch_4_out_1", _r, true, false, false, _blocks[(int)RURN04_BLOCK_ID.BLOCK_ID_CHAN_2])
                {                    
                    //... log level
                    hasLevel = true, _level_instance = 0, _level_chan = 1, _level_val = (ushort)_r._l[1],

                    //... filter
                    hasFilter = true, _filter_instance = 7,

                    //... polarity
                    hasPolarity = true, _polarity_set_cmd = (int)RURN04_CMD.SET_CHANNEL_POLARITY, _polarity_prop_id = (int)_app_parameter_dictionary.PROP_ID_CHAN_LIN_SIGN, _polarity_chan = 1, _polarity_val = (ushort)_r._inverter[1], _polarity_instance = 0,

                    //... output atten
                    hasOutAtten = true, _outatten_set_cmd = (int)RURN04_CMD.SET_CHANNEL_ATTENUATION, _outatten_prop_id = (int)_app_parameter_dictionary.PROP_ID_CHAN_PRE_FADER_ATT, _outatten_chan = 1, _outatten_val = (ushort)_r._oa[1], _outatten_instance = 0
                });

            // Third output block; slot 2 in every per-channel array.
            _blocks.Add(new Channel_block("M/L Output 3"));
            _blocks[(int)RURN04_BLOCK_ID.BLOCK_ID_CHAN_3].Height = 75;
            _blocks[(int)RURN04_BLOCK_ID.BLOCK_ID_CHAN_3].Width = 225;
            _blocks[(int)RURN04_BLOCK_ID.BLOCK_ID_CHAN_3]
                .Channel_def_add(new Channel_def("ch_3_out_1", _r, true, false, false, _blocks[(int)RURN04_BLOCK_ID.BLOCK_ID_CHAN_3])
                {
                    //... log level
                    hasLevel = true, _level_instance = 0, _level_chan = 2, _level_val = (ushort)_r._l[2],

                    //... filter
                    hasFilter = true, _filter_instance = 10,

                    //... polarity
                    hasPolarity = true, _polarity_set_cmd = (int)RURN04_CMD.SET_CHANNEL_POLARITY, _polarity_prop_id = (int)_app_parameter_dictionary.PROP_ID_CHAN_LIN_SIGN, _polarity_chan = 2, _polarity_val = (ushort)_r._inverter[2], _polarity_instance = 0,

                    //... output atten
                    hasOutAtten = true, _outatten_set_cmd = (int)RURN04_CMD.SET_CHANNEL_ATTENUATION, _outatten_prop_id = (int)_app_parameter_dictionary.PROP_ID_CHAN_PRE_FADER_ATT, _outatten_chan = 2, _outatten_val = (ushort)_r._oa[2], _outatten_instance = 0
                });

            // Fourth output block; slot 3 in every per-channel array.
            _blocks.Add(new Channel_block("M/L Output 4"));
            _blocks[(int)RURN04_BLOCK_ID.BLOCK_ID_CHAN_4].Height = 75;
            _blocks[(int)RURN04_BLOCK_ID.BLOCK_ID_CHAN_4].Width = 225;
            _blocks[(int)RURN04_BLOCK_ID.BLOCK_ID_CHAN_4]
                .Channel_def_add(new Channel_def("ch_4_out_1", _r, true, false, false, _blocks[(int)RURN04_BLOCK_ID.BLOCK_ID_CHAN_4])
                {
                    //... log level
                    hasLevel = true, _level_instance = 0, _level_chan = 3, _level_val = (ushort)_r._l[3],

                    //... filter
                    hasFilter = true, _filter_instance = 13,

                    //... polarity
                    hasPolarity = true, _polarity_set_cmd = (int)RURN04_CMD.SET_CHANNEL_POLARITY, _polarity_prop_id = (int)_app_parameter_dictionary.PROP_ID_CHAN_LIN_SIGN, _polarity_chan = 3, _polarity_val = (ushort)_r._inverter[3], _polarity_instance = 0,

                    //... output atten
                    hasOutAtten = true, _outatten_set_cmd = (int)RURN04_CMD.SET_CHANNEL_ATTENUATION, _outatten_prop_id = (int)_app_parameter_dictionary.PROP_ID_CHAN_PRE_FADER_ATT, _outatten_chan = 3, _outatten_val = (ushort)_r._oa[3], _outatten_instance = 0

                });


        }

        /// <summary>
        /// Adds each block to the canvas, positions it and hooks the click handler. Blocks fall
        /// into three columns by index range: mixers at x 450, receive blocks at x 75, outputs at x
        /// 650. Vertical spacing scales with the block's def count, so adding a def to a block
        /// shifts every later block in that column.
        /// </summary>
        public void draw_blocks()
        {
            int f_defs;

            //... blocks 0, 1, 2, and 3 will be the mixers
            for (int i = 0; i < 4; i++)
            {
                RURN_Config_Parent.Children.Add(_blocks[i]);
                f_defs = _blocks[i]._channel_defs.Count;
                Canvas.SetLeft(_blocks[i], 450);
                // Mixers have five defs, so top = 50 + i*5*35, giving 50, 225, 400 and 575 and
                // leaving 35 pixels between the 140-high blocks.
                Canvas.SetTop(_blocks[i], 50 + i * f_defs * 35);
                // Every block shares one click handler, which relies on the sender being the
                // clicked Channel_block.
                _blocks[i].MouseLeftButtonDown += Channel_block_click;
            }

            for (int i = 4; i < 8; i++)
            {
                RURN_Config_Parent.Children.Add(_blocks[i]);
                f_defs = _blocks[i]._channel_defs.Count;
                Canvas.SetLeft(_blocks[i], 75);
                // With one def each, top = 50 + (i-4)*160, giving 50, 210, 370 and 530 for the
                // 75-high receive blocks.
                Canvas.SetTop(_blocks[i], 50 + (i - 4) * f_defs * 160);
                _blocks[i].MouseLeftButtonDown += Channel_block_click;
            }

            for (int i = 8; i < 12; i++)
            {
                RURN_Config_Parent.Children.Add(_blocks[i]);
                f_defs = _blocks[i]._channel_defs.Count;
                Canvas.SetLeft(_blocks[i], 650);
                // Outputs use the same 160 step from 50 as the receive column, so each output
                // lines up with the receive block of the same number.
                Canvas.SetTop(_blocks[i], 50 + (i - 8) * f_defs * 160);
                _blocks[i].MouseLeftButtonDown += Channel_block_click;
            }
        }

        /// <summary>
        /// Highlights the clicked block and its cables. Everything is first reset to the idle look,
        /// then only the cables whose jacks match a def in the clicked block are redrawn solid and
        /// coloured.
        /// </summary>
        private void Channel_block_click(object sender, MouseButtonEventArgs e)
        {


            // Dash pattern applied to every reset line; with a thickness of 0, these lines are not
            // drawn at all.
            var c = new DoubleCollection() { 4, 4 };

            //... -in my- expeirance, doubles don't like simple 2's - YMMV
            var normallWidthLine = new DoubleCollection();
            normallWidthLine.Add(2);
            normallWidthLine.Add(2);
            normallWidthLine.Add(1);

            // Resets every block to Grey1 so that only the clicked one ends up shaded.
            foreach(Channel_block child in RURN_Config_Parent.Children.OfType<Channel_block>())
            {
                child.Channel_block_canvas.Background = new SolidColorBrush((Color)Application.Current.Resources["Grey1"]);
            }
            // Every Path that is a direct child of the canvas is reset. Zero thickness hides it
            // until a match below restores a width.
            foreach (Path child in RURN_Config_Parent.Children.OfType<Path>())
            {
                child.Stroke = new SolidColorBrush((Color)Application.Current.Resources["White1"]);
                child.StrokeDashArray = c;
                child.StrokeThickness = 0;
            }

            // Defs are found through the clicked block's canvas children, whereas the update
            // handlers walk _channel_defs. Each def is compared with all twenty cables, so one
            // cable can be restyled more than once.
            foreach (Channel_def child in (sender as Channel_block).Channel_block_canvas.Children.OfType<Channel_def>())
            {
                foreach (var live in _patch)
                {

                    // Source-side match by reference: the cable's a jack is the same object as
                    // this def's a jack.
                    if(live._a_jack==child._a_jack)
                    {
                        //... change line color based on parent and value
                        if (live._a_jack._parent_def.hasMXLevel)
                        {
                            // Colour follows the matched jack's owning def: a mixer level of 30
                            // gives a green line of width 4, while 40 or more gives a black line
                            // of width 2.
                            if (live._a_jack._parent_def._MXLevel < 40)
                            {
                                live.path.Stroke = (SolidColorBrush)Application.Current.Resources["GreenButtonBrush"];
                                live.path.StrokeThickness = 4;
                            }
                            else
                            {
                                live.path.Stroke = (SolidColorBrush)Application.Current.Resources["BlackButtonBrush"];
                                live.path.StrokeThickness = 2;
                            }
                        }
                        else
                        {
                            // Jacks whose owning def has no mixer level get a plain panel_shade_1
                            // line of width 2.
                            live.path.Stroke = new SolidColorBrush((Color)Application.Current.Resources["panel_shade_1"]);
                            live.path.StrokeThickness = 2;
                        }
                        // Clearing the dash array makes the line solid again after the reset step
                        // dashed it.
                        live.path.StrokeDashArray = null;
                    }

                    // Destination-side match, checked on its own, so if both jacks match, this
                    // branch runs last and its style wins.
                    if (live._b_jack == child._b_jack)
                    {
                        //... change line color based on parent and value
                        if (live._b_jack._parent_def.hasMXLevel)
                        {
                            // Same threshold of 40 as the source side, applied to the b jack's
                            // owning def.
                            if (live._b_jack._parent_def._MXLevel < 40)
                            {
                                live.path.Stroke = (SolidColorBrush)Application.Current.Resources["GreenButtonBrush"];
                                live.path.StrokeThickness = 4;
                            }
                            else
                            {
                                live.path.Stroke = (SolidColorBrush)Application.Current.Resources["BlackButtonBrush"];
                                live.path.StrokeThickness = 2;
                            }
                        }
                        else
                        {
                            live.path.Stroke = new SolidColorBrush((Color)Application.Current.Resources["panel_shade_1"]);
                            live.path.StrokeThickness = 2;
                        }
                        live.path.StrokeDashArray = null;

                    }
                }
            }

            (sender as Channel_block).Channel_block_canvas.Background = new SolidColorBrush((Color)Application.Current.Resources["panel_shade_1"]);
        }


        public void mixer_select(string _mx)
        {
            // Shows the passed name in a modal message box, prefixed with "MX: ", and changes no
            // state.
            MessageBox.Show("MX: " + _mx);


        }

        /// <summary>
        /// Creates the cables on first load only. Loaded can fire again when the control re-enters
        /// the visual tree, and the Count check stops the twenty cables from being added and drawn
        /// twice. It also keeps the fixed indexes in init_patch_cables pointing at the cables just
        /// added.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            //... then our lines for already set things
            if (_patch.Count == 0) init_patch_cables();


        }
    }
}
