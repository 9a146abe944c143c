/*
 * Builds and runs a routing view for one remote unit. Twenty-four channel blocks are created from
 * the unit's current values and placed on the RURN_Config_Parent canvas in three columns. Patch
 * cables join them once the control has loaded. Eight mixer blocks sit between eight source blocks
 * and eight destination blocks; the mixers overlap on screen, so clicks show one at a time. Seven
 * update events from the RemoteUnit push fresh values into the matching channel definitions by
 * walking every block. Clicking a block highlights it, hides every cable, then redraws only the
 * cables touching its channels and shows the mixer at the far end; init_blocks, draw_blocks and
 * init_patch_cables must run in that order because each indexes _blocks by position.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;

using MahApps;
using MahApps.Metro;
using MahApps.Metro.Controls;

namespace WpfApp3
{
    /// <summary>
    /// Interaction logic for Config_RURN44_1.xaml
    /// </summary>
    public partial class Config_RURN44_1 : UserControl
    {
        /// <summary>
        /// Takes the unit whose arrays hold every displayed value; the same reference is handed to
        /// each Channel_def built in init_blocks, so the defs and this control read one shared
        /// unit.
        /// </summary>
        public Config_RURN44_1(RemoteUnit r)
        {
            InitializeComponent();
            _r = r;
            // Each of the seven subscriptions maps to one handler below. No handler is detached
            // here, so the unit holds a reference to this control through its events.
            _r.mixerLevelsUpdated += mx_updated;
            _r.phantomsUpdated += ph_updated;
            _r.limitersUpdated += lim_updated;
            _r.invertersUpdated += inv_updated;
            _r.outAttensUpdated += oa_updated;
            _r.gainsUpdated += ga_updated;
            _r.levelsUpdated += lv_updated;

            // Order matters: init_blocks fills _blocks and _mixers, draw_blocks indexes _blocks[0]
            // to _blocks[23] and adds them to the canvas, and mixer_display_hidden then collapses
            // the eight mixers, so the control opens with no mixer shown. Cables are left to
            // UserControl_Loaded.
            init_blocks();
            draw_blocks();
            mixer_display_hidden();
        }


        /// <summary>
        /// Collapses every block in _mixers; callers then set a single mixer to Visible, which is
        /// how the eight overlapping mixer blocks are shown one at a time.
        /// </summary>
        public void mixer_display_hidden()
        {
            foreach (Channel_block _cb in _mixers)                            // Hide setting display boxes
            {
                _cb.Visibility = Visibility.Collapsed;
            }

        }


        #region Events

        /// <summary>
        /// Refreshes every mixer input from the unit's two-dimensional mix table. Only the 64 mixer
        /// input defs set hasMXLevel, so mixer outputs and all source and destination defs are
        /// skipped; for example the third input of MX 2 reads _r._mix[1, 2].
        /// </summary>
        private void mx_updated(object sender, EventArgs e)               // Mixer level update handler
        {
            // Every event visits all 24 blocks and their 88 defs (72 in the mixers, one in each
            // other block), and the flag check filters them.
            foreach (Channel_block _cb in _blocks)
            {
                foreach (Channel_def _cd in _cb._channel_defs)
                {
                    if (_cd.hasMXLevel)
                    {
                        _cd.set_mx_level((ushort)_r._mix[_cd._mixer_instance, _cd._mixer_chan]);
                    }

                }
            }
        }


        /// <summary>
        /// Pushes levels to the eight destination blocks, the only defs with hasLevel: Dante TX 1–4
        /// read _r._l[4] to _r._l[7], and M/L Out 1–4 read _r._l[0] to _r._l[3].
        /// </summary>
        private void lv_updated(object sender, EventArgs e)
        {
            foreach (Channel_block _cb in _blocks)
            {
                foreach (Channel_def _cd in _cb._channel_defs)
                {
                    if (_cd.hasLevel)
                    {
                        _cd.set_level((ushort)_r._l[_cd._level_chan]);
                    }

                }
            }
        }


        /// <summary>
        /// Only M/L Out 1–4 set hasOutAtten, with channels 0 to 3, so each event updates four defs
        /// from _r._oa[0] to _r._oa[3].
        /// </summary>
        private void oa_updated(object sender, EventArgs e)               // Output attenuation update handler
        {
            foreach (Channel_block _cb in _blocks)
            {
                foreach (Channel_def _cd in _cb._channel_defs)
                {
                    if (_cd.hasOutAtten)
                    {
                        _cd.set_oa_level((ushort)_r._oa[_cd._outatten_chan]);
                    }

                }
            }
        }


        /// <summary>
        /// Gain exists only on M/L Input 1–4, channels 0 to 3, and each def reads _r._g at its own
        /// _gain_chan.
        /// </summary>
        private void ga_updated(object sender, EventArgs e)               // Gain update handler
        {
            foreach (Channel_block _cb in _blocks)
            {
                foreach (Channel_def _cd in _cb._channel_defs)
                {
                    if (_cd.hasGain)
                    {
                        _cd.set_ga_level((ushort)_r._g[_cd._gain_chan]);
                    }

                }
            }
        }


        /// <summary>
        /// Same walk for phantom: the four M/L Input defs read _r._p[0] to _r._p[3], and any def
        /// without hasPhantom is left unchanged.
        /// </summary>
        private void ph_updated(object sender, EventArgs e)               // Phantom update handler
        {
            foreach (Channel_block _cb in _blocks)
            {
                foreach (Channel_def _cd in _cb._channel_defs)
                {
                    if (_cd.hasPhantom)
                    {
                        _cd.set_ph_level((ushort)_r._p[_cd._phantom_chan]);
                    }

                }
            }
        }


        /// <summary>
        /// Limiter values for the four M/L Inputs come from _r._limiter at _limiter_chan 0 to 3, in
        /// block order.
        /// </summary>
        private void lim_updated(object sender, EventArgs e)               // Limiter update handler
        {
            foreach (Channel_block _cb in _blocks)
            {
                foreach (Channel_def _cd in _cb._channel_defs)
                {
                    if (_cd.hasLimiter)
                    {
                        _cd.set_lim_level((ushort)_r._limiter[_cd._limiter_chan]);
                    }

                }

            }


        }


        /// <summary>
        /// Polarity exists only on M/L Out 1–4; each def reads _r._inverter at its _polarity_chan,
        /// 0 to 3 in block order.
        /// </summary>
        private void inv_updated(object sender, EventArgs e)               // Inveter (Phase) update handler
        {
            foreach (Channel_block _cb in _blocks)
            {
                foreach (Channel_def _cd in _cb._channel_defs)
                {
                    if (_cd.hasPolarity)
                    {
                        _cd.set_inv_level((ushort)_r._inverter[_cd._polarity_chan]);
                    }

                }

            }


        }

        #endregion

        #region Config Init

        /// <summary>
        /// Builds the 72 fixed routes, then draws each one. Rows 1–8 connect all eight source
        /// blocks (_blocks[8] to [15]) to one mixer per row. In row r the second block is
        /// _blocks[r-1], and the number after it equals the source index minus 8, so source
        /// _blocks[8+k] always goes to slot k of every mixer. The last eight cables take index 0 of
        /// each mixer to one destination block. init_blocks and draw_blocks must already have run.
        /// </summary>
        public void init_patch_cables()
        {
            // Create all patch cables

            // Row 1
            _patch.Add(new Channel_patch_cable(_blocks[8], 0, _blocks[0], 0, RURN_Config_Parent));
            // For example, _blocks[9] (M/L Input 2) feeds slot 1 of MX 1; the same pairing repeats
            // in every row below.
            _patch.Add(new Channel_patch_cable(_blocks[9], 0, _blocks[0], 1, RURN_Config_Parent));
            _patch.Add(new Channel_patch_cable(_blocks[10], 0, _blocks[0], 2, RURN_Config_Parent));
            _patch.Add(new Channel_patch_cable(_blocks[11], 0, _blocks[0], 3, RURN_Config_Parent));
            _patch.Add(new Channel_patch_cable(_blocks[12], 0, _blocks[0], 4, RURN_Config_Parent));
            _patch.Add(new Channel_patch_cable(_blocks[13], 0, _blocks[0], 5, RURN_Config_Parent));
            _patch.Add(new Channel_patch_cable(_blocks[14], 0, _blocks[0], 6, RURN_Config_Parent));
            _patch.Add(new Channel_patch_cable(_blocks[15], 0, _blocks[0], 7, RURN_Config_Parent));

            // Row 2
            _patch.Add(new Channel_patch_cable(_blocks[8], 0, _blocks[1], 0, RURN_Config_Parent));
            _patch.Add(new Channel_patch_cable(_blocks[9], 0, _blocks[1], 1, RURN_Config_Parent));
            _patch.Add(new Channel_patch_cable(_blocks[10], 0, _blocks[1], 2, RURN_Config_Parent));
            _patch.Add(new Channel_patch_cable(_blocks[11], 0, _blocks[1], 3, RURN_Config_Parent));
            _patch.Add(new Channel_patch_cable(_blocks[12], 0, _blocks[1], 4, RURN_Config_Parent));
            _patch.Add(new Channel_patch_cable(_blocks[13], 0, _blocks[1], 5, RURN_Config_Parent));
            _patch.Add(new Channel_patch_cable(_blocks[14], 0, _blocks[1], 6, RURN_Config_Parent));
            _patch.Add(new Channel_patch_cable(_blocks[15], 0, _blocks[1], 7, RURN_Config_Parent));

            // Row 3
            _patch.Add(new Channel_patch_cable(_blocks[8], 0, _blocks[2], 0, RURN_Config_Parent));
            _patch.Add(new Channel_patch_cable(_blocks[9], 0, _blocks[2], 1, RURN_Config_Parent));
            _patch.Add(new Channel_patch_cable(_blocks[10], 0, _blocks[2], 2, RURN_Config_Parent));
            _patch.Add(new Channel_patch_cable(_blocks[11], 0, _blocks[2], 3, RURN_Config_Parent));
            _patch.Add(new Channel_patch_cable(_blocks[12], 0, _blocks[2], 4, RURN_Config_Parent));
            _patch.Add(new Channel_patch_cable(_blocks[13], 0, _blocks[2], 5, RURN_Config_Parent));
            _patch.Add(new Channel_patch_cable(_blocks[14], 0, _blocks[2], 6, RURN_Config_Parent));
            _patch.Add(new Channel_patch_cable(_blocks[15], 0, _blocks[2], 7, RURN_Config_Parent));

            // Row 4
            _patch.Add(new Channel_patch_cable(_blocks[8], 0, _blocks[3], 0, RURN_Config_Parent));
            _patch.Add(new Channel_patch_cable(_blocks[9], 0, _blocks[3], 1, RURN_Config_Parent));
            _patch.Add(new Channel_patch_cable(_blocks[10], 0, _blocks[3], 2, RURN_Config_Parent));
            _patch.Add(new Channel_patch_cable(_blocks[11], 0, _blocks[3], 3, RURN_Config_Parent));
            _patch.Add(new Channel_patch_cable(_blocks[12], 0, _blocks[3], 4, RURN_Config_Parent));
            _patch.Add(new Channel_patch_cable(_blocks[13], 0, _blocks[3], 5, RURN_Config_Parent));
            _patch.Add(new Channel_patch_cable(_blocks[14], 0, _blocks[3], 6, RURN_Config_Parent));
            _patch.Add(new Channel_patch_cable(_blocks[15], 0, _blocks[3], 7, RURN_Config_Parent));

            // Row 5
            _patch.Add(new Channel_patch_cable(_blocks[8], 0, _blocks[4], 0, RURN_Config_Parent));
            _patch.Add(new Channel_patch_cable(_blocks[9], 0, _blocks[4], 1, RURN_Config_Parent));
            _patch.Add(new Channel_patch_cable(_blocks[10], 0, _blocks[4], 2, RURN_Config_Parent));
            _patch.Add(new Channel_patch_cable(_blocks[11], 0, _blocks[4], 3, RURN_Config_Parent));
            _patch.Add(new Channel_patch_cable(_blocks[12], 0, _blocks[4], 4, RURN_Config_Parent));
            _patch.Add(new Channel_patch_cable(_blocks[13], 0, _blocks[4], 5, RURN_Config_Parent));
            _patch.Add(new Channel_patch_cable(_blocks[14], 0, _blocks[4], 6, RURN_Config_Parent));
            _patch.Add(new Channel_patch_cable(_blocks[15], 0, _blocks[4], 7, RURN_Config_Parent));

            // Row 6
            _patch.Add(new Channel_patch_cable(_blocks[8], 0, _blocks[5], 0, RURN_Config_Parent));
            _patch.Add(new Channel_patch_cable(_blocks[9], 0, _blocks[5], 1, RURN_Config_Parent));
            _patch.Add(new Channel_patch_cable(_blocks[10], 0, _blocks[5], 2, RURN_Config_Parent));
            _patch.Add(new Channel_patch_cable(_blocks[11], 0, _blocks[5], 3, RURN_Config_Parent));
            _patch.Add(new Channel_patch_cable(_blocks[12], 0, _blocks[5], 4, RURN_Config_Parent));
            _patch.Add(new Channel_patch_cable(_blocks[13], 0, _blocks[5], 5, RURN_Config_Parent));
            _patch.Add(new Channel_patch_cable(_blocks[14], 0, _blocks[5], 6, RURN_Config_Parent));
            _patch.Add(new Channel_patch_cable(_blocks[15], 0, _blocks[5], 7, RURN_Config_Parent));

            // Row 7
            _patch.Add(new Channel_patch_cable(_blocks[8], 0, _blocks[6], 0, RURN_Config_Parent));
            _patch.Add(new Channel_patch_cable(_blocks[9], 0, _blocks[6], 1, RURN_Config_Parent));
            _patch.Add(new Channel_patch_cable(_blocks[10], 0, _blocks[6], 2, RURN_Config_Parent));
            _patch.Add(new Channel_patch_cable(_blocks[11], 0, _blocks[6], 3, RURN_Config_Parent));
            _patch.Add(new Channel_patch_cable(_blocks[12], 0, _blocks[6], 4, RURN_Config_Parent));
            _patch.Add(new Channel_patch_cable(_blocks[13], 0, _blocks[6], 5, RURN_Config_Parent));
            _patch.Add(new Channel_patch_cable(_blocks[14], 0, _blocks[6], 6, RURN_Config_Parent));
            _patch.Add(new Channel_patch_cable(_blocks[15], 0, _blocks[6], 7, RURN_Config_Parent));

            // Row 8
            _patch.Add(new Channel_patch_cable(_blocks[8], 0, _blocks[7], 0, RURN_Config_Parent));
            _patch.Add(new Channel_patch_cable(_blocks[9], 0, _blocks[7], 1, RURN_Config_Parent));
            _patch.Add(new Channel_patch_cable(_blocks[10], 0, _blocks[7], 2, RURN_Config_Parent));
            _patch.Add(new Channel_patch_cable(_blocks[11], 0, _blocks[7], 3, RURN_Config_Parent));
            _patch.Add(new Channel_patch_cable(_blocks[12], 0, _blocks[7], 4, RURN_Config_Parent));
            _patch.Add(new Channel_patch_cable(_blocks[13], 0, _blocks[7], 5, RURN_Config_Parent));
            _patch.Add(new Channel_patch_cable(_blocks[14], 0, _blocks[7], 6, RURN_Config_Parent));
            _patch.Add(new Channel_patch_cable(_blocks[15], 0, _blocks[7], 7, RURN_Config_Parent));

            // Dante TX
            _patch.Add(new Channel_patch_cable(_blocks[0], 0, _blocks[16], 0, RURN_Config_Parent));
            // Here the mixers are the first block of each cable, the reverse of the rows above. MX
            // 1–4 feed Dante TX 1–4 one to one, so MX 2 feeds _blocks[17].
            _patch.Add(new Channel_patch_cable(_blocks[1], 0, _blocks[17], 0, RURN_Config_Parent));
            _patch.Add(new Channel_patch_cable(_blocks[2], 0, _blocks[18], 0, RURN_Config_Parent));
            _patch.Add(new Channel_patch_cable(_blocks[3], 0, _blocks[19], 0, RURN_Config_Parent));

            // M/L Out
            _patch.Add(new Channel_patch_cable(_blocks[4], 0, _blocks[20], 0, RURN_Config_Parent));
            // MX 5–8 feed M/L Out 1–4 in order, so each destination block has exactly one incoming
            // cable.
            _patch.Add(new Channel_patch_cable(_blocks[5], 0, _blocks[21], 0, RURN_Config_Parent));
            _patch.Add(new Channel_patch_cable(_blocks[6], 0, _blocks[22], 0, RURN_Config_Parent));
            _patch.Add(new Channel_patch_cable(_blocks[7], 0, _blocks[23], 0, RURN_Config_Parent));


            // Each cable is drawn only after the whole list of 72 exists.
            foreach (Channel_patch_cable _pc in _patch)
            {
                _pc.drawRoute();
            }
        }

        /// <summary>
        /// Creates the 24 blocks in a fixed index order that draw_blocks and init_patch_cables rely
        /// on: 0–7 are MX 1–8, 8–11 M/L Input 1–4, 12–15 Dante RX 1–4, 16–19 Dante TX 1–4 and 20–23
        /// M/L Out 1–4. Starting values are read from the unit's arrays here; later changes reach
        /// the defs only through the update handlers. Reordering any Add shifts every index used by
        /// those two methods.
        /// </summary>
        public void init_blocks()
        {
            // First 8 blocks are the mixers

            _blocks.Add(new Channel_block("MX 1"));
            // _mixers holds the same objects as _blocks[0] to [7]. mixer_display_hidden and
            // get_block_from_b_jack search this list, so a mixer not added here can never be shown
            // by a click.
            _mixers.Add(_blocks[0]);
            // Mixer blocks are 210 tall, but draw_blocks stacks them only 75 apart, so they
            // overlap on the canvas.
            _blocks[0].Height = 210;
            _blocks[0].Width = 144;
            // Each input carries its place in the mix table as (_mixer_instance, _mixer_chan),
            // here (0, 0), and starts from _r._mix at that same pair. mx_updated refreshes it from
            // those two fields, so they must match the index used here. The names repeat
            // "mx_1_in_k" in every mixer below, so only the instance number tells the mixers
            // apart.
            _blocks[0].Channel_def_add(new Channel_def("mx_1_in_1", _r, true, false, false, _blocks[0]) { hasMXLevel = true, _MXLevel = (ushort)_r._mix[0, 0], _mx_prop_id = 1056, _mixer_instance = 0, _mixer_chan = 0 });
            _blocks[0].Channel_def_add(new Channel_def("mx_1_in_2", _r, true, false, false, _blocks[0]) { hasMXLevel = true, _MXLevel = (ushort)_r._mix[0, 1], _mx_prop_id = 1056, _mixer_instance = 0, _mixer_chan = 1 });
            _blocks[0].Channel_def_add(new Channel_def("mx_1_in_3", _r, true, false, false, _blocks[0]) { hasMXLevel = true, _MXLevel = (ushort)_r._mix[0, 2], _mx_prop_id = 1056, _mixer_instance = 0, _mixer_chan = 2 });
            _blocks[0].Channel_def_add(new Channel_def("mx_1_in_4", _r, true, false, false, _blocks[0]) { hasMXLevel = true, _MXLevel = (ushort)_r._mix[0, 3], _mx_prop_id = 1056, _mixer_instance = 0, _mixer_chan = 3 });
            _blocks[0].Channel_def_add(new Channel_def("mx_1_in_5", _r, true, false, false, _blocks[0]) { hasMXLevel = true, _MXLevel = (ushort)_r._mix[0, 4], _mx_prop_id = 1056, _mixer_instance = 0, _mixer_chan = 4 });
            _blocks[0].Channel_def_add(new Channel_def("mx_1_in_6", _r, true, false, false, _blocks[0]) { hasMXLevel = true, _MXLevel = (ushort)_r._mix[0, 5], _mx_prop_id = 1056, _mixer_instance = 0, _mixer_chan = 5 });
            _blocks[0].Channel_def_add(new Channel_def("mx_1_in_7", _r, true, false, false, _blocks[0]) { hasMXLevel = true, _MXLevel = (ushort)_r._mix[0, 6], _mx_prop_id = 1056, _mixer_instance = 0, _mixer_chan = 6 });
            _blocks[0].Channel_def_add(new Channel_def("mx_1_in_8", _r, true, false, false, _blocks[0]) { hasMXLevel = true, _MXLevel = (ushort)_r._mix[0, 7], _mx_prop_id = 1056, _mixer_instance = 0, _mixer_chan = 7 });

            // The ninth def has the flag pattern (false, true, true) instead of the inputs' (true,
            // false, false). It carries no level and sets _center_right, and it is the only def in
            // the block without hasMXLevel.
            _blocks[0].Channel_def_add(new Channel_def("mx_1_out_1", _r, false, true, true, _blocks[0]) { _center_right = true });

            _blocks.Add(new Channel_block("MX 2"));
            _mixers.Add(_blocks[1]);
            _blocks[1].Height = 210;
            _blocks[1].Width = 144;
            // MX 2 repeats the MX 1 layout with _mixer_instance 1 and row 1 of _r._mix; the
            // pattern continues through MX 8 with instance 7.
            _blocks[1].Channel_def_add(new Channel_def("mx_1_in_1", _r, true, false, false, _blocks[1]) { hasMXLevel = true, _MXLevel = (ushort)_r._mix[1, 0], _mx_prop_id = 1056, _mixer_instance = 1, _mixer_chan = 0 });
            _blocks[1].Channel_def_add(new Channel_def("mx_1_in_2", _r, true, false, false, _blocks[1]) { hasMXLevel = true, _MXLevel = (ushort)_r._mix[1, 1], _mx_prop_id = 1056, _mixer_instance = 1, _mixer_chan = 1 });
            _blocks[1].Channel_def_add(new Channel_def("mx_1_in_3", _r, true, false, false, _blocks[1]) { hasMXLevel = true, _MXLevel = (ushort)_r._mix[1, 2], _mx_prop_id = 1056, _mixer_instance = 1, _mixer_chan = 2 });
            _blocks[1].Channel_def_add(new Channel_def("mx_1_in_4", _r, true, false, false, _blocks[1]) { hasMXLevel = true, _MXLevel = (ushort)_r._mix[1, 3], _mx_prop_id = 1056, _mixer_instance = 1, _mixer_chan = 3 });
            _blocks[1].Channel_def_add(new Channel_def("mx_1_in_5", _r, true, false, false, _blocks[1]) { hasMXLevel = true, _MXLevel = (ushort)_r._mix[1, 4], _mx_prop_id = 1056, _mixer_instance = 1, _mixer_chan = 4 });
            _blocks[1].Channel_def_add(new Channel_def("mx_1_in_6", _r, true, false, false, _blocks[1]) { hasMXLevel = true, _MXLevel = (ushort)_r._mix[1, 5], _mx_prop_id = 1056, _mixer_instance = 1, _mixer_chan = 5 });
            _blocks[1].Channel_def_add(new Channel_def("mx_1_in_7", _r, true, false, false, _blocks[1]) { hasMXLevel = true, _MXLevel = (ushort)_r._mix[1, 6], _mx_prop_id = 1056, _mixer_instance = 1, _mixer_chan = 6 });
            _blocks[1].Channel_def_add(new Channel_def("mx_1_in_8", _r, true, false, false, _blocks[1]) { hasMXLevel = true, _MXLevel = (ushort)_r._mix[1, 7], _mx_prop_id = 1056, _mixer_instance = 1, _mixer_chan = 7 });

            _blocks[1].Channel_def_add(new Channel_def("mx_1_out_1", _r, false, true, true, _blocks[1]) { _center_right = true });

            _blocks.Add(new Channel_block("MX 3"));
            _mixers.Add(_blocks[2]);
            _blocks[2].Height = 210;
            _blocks[2].Width = 144;
            _blocks[2].Channel_def_add(new Channel_def("mx_1_in_1", _r, true, false, false, _blocks[2]) { hasMXLevel = true, _MXLevel = (ushort)_r._mix[2, 0], _mx_prop_id = 1056, _mixer_instance = 2, _mixer_chan = 0 });
            _blocks[2].Channel_def_add(new Channel_def("mx_1_in_2", _r, true, false, false, _blocks[2]) { hasMXLevel = true, _MXLevel = (ushort)_r._mix[2, 1], _mx_prop_id = 1056, _mixer_instance = 2, _mixer_chan = 1 });
            _blocks[2].Channel_def_add(new Channel_def("mx_1_in_3", _r, true, false, false, _blocks[2]) { hasMXLevel = true, _MXLevel = (ushort)_r._mix[2, 2], _mx_prop_id = 1056, _mixer_instance = 2, _mixer_chan = 2 });
            _blocks[2].Channel_def_add(new Channel_def("mx_1_in_4", _r, true, false, false, _blocks[2]) { hasMXLevel = true, _MXLevel = (ushort)_r._mix[2, 3], _mx_prop_id = 1056, _mixer_instance = 2, _mixer_chan = 3 });
            _blocks[2].Channel_def_add(new Channel_def("mx_1_in_5", _r, true, false, false, _blocks[2]) { hasMXLevel = true, _MXLevel = (ushort)_r._mix[2, 4], _mx_prop_id = 1056, _mixer_instance = 2, _mixer_chan = 4 });
            _blocks[2].Channel_def_add(new Channel_def("mx_1_in_6", _r, true, false, false, _blocks[2]) { hasMXLevel = true, _MXLevel = (ushort)_r._mix[2, 5], _mx_prop_id = 1056, _mixer_instance = 2, _mixer_chan = 5 });
            _blocks[2].Channel_def_add(new Channel_def("mx_1_in_7", _r, true, false, false, _blocks[2]) { hasMXLevel = true, _MXLevel = (ushort)_r._mix[2, 6], _mx_prop_id = 1056, _mixer_instance = 2, _mixer_chan = 6 });
            _blocks[2].Channel_def_add(new Channel_def("mx_1_in_8", _r, true, false, false, _blocks[2]) { hasMXLevel = true, _MXLevel = (ushort)_r._mix[2, 7], _mx_prop_id = 1056, _mixer_instance = 2, _mixer_chan = 7 });

            _blocks[2].Channel_def_add(new Channel_def("mx_1_out_1", _r, false, true, true, _blocks[2]) { _center_right = true });

            _blocks.Add(new Channel_block("MX 4"));
            _mixers.Add(_blocks[3]);
            _blocks[3].Height = 210;
            _blocks[3].Width = 144;
            _blocks[3].Channel_def_add(new Channel_def("mx_1_in_1", _r, true, false, false, _blocks[3]) { hasMXLevel = true, _MXLevel = (ushort)_r._mix[3, 0], _mx_prop_id = 1056, _mixer_instance = 3, _mixer_chan = 0 });
            _blocks[3].Channel_def_add(new Channel_def("mx_1_in_2", _r, true, false, false, _blocks[3]) { hasMXLevel = true, _MXLevel = (ushort)_r._mix[3, 1], _mx_prop_id = 1056, _mixer_instance = 3, _mixer_chan = 1 });
            _blocks[3].Channel_def_add(new Channel_def("mx_1_in_3", _r, true, false, false, _blocks[3]) { hasMXLevel = true, _MXLevel = (ushort)_r._mix[3, 2], _mx_prop_id = 1056, _mixer_instance = 3, _mixer_chan = 2 });
            _blocks[3].Channel_def_add(new Channel_def("mx_1_in_4", _r, true, false, false, _blocks[3]) { hasMXLevel = true, _MXLevel = (ushort)_r._mix[3, 3], _mx_prop_id = 1056, _mixer_instance = 3, _mixer_chan = 3 });
            _blocks[3].Channel_def_add(new Channel_def("mx_1_in_5", _r, true, false, false, _blocks[3]) { hasMXLevel = true, _MXLevel = (ushort)_r._mix[3, 4], _mx_prop_id = 1056, _mixer_instance = 3, _mixer_chan = 4 });
            _blocks[3].Channel_def_add(new Channel_def("mx_1_in_6", _r, true, false, false, _blocks[3]) { hasMXLevel = true, _MXLevel = (ushort)_r._mix[3, 5], _mx_prop_id = 1056, _mixer_instance = 3, _mixer_chan = 5 });
            _blocks[3].Channel_def_add(new Channel_def("mx_1_in_7", _r, true, false, false, _blocks[3]) { hasMXLevel = true, _MXLevel = (ushort)_r._mix[3, 6], _mx_prop_id = 1056, _mixer_instance = 3, _mixer_chan = 6 });
            _blocks[3].Channel_def_add(new Channel_def("mx_1_in_8", _r, true, false, false, _blocks[3]) { hasMXLevel = true, _MXLevel = (ushort)_r._mix[3, 7], _mx_prop_id = 1056, _mixer_instance = 3, _mixer_chan = 7 });

            _blocks[3].Channel_def_add(new Channel_def("mx_1_out_1", _r, false, true, true, _blocks[3]) { _center_right = true });

            _blocks.Add(new Channel_block("MX 5"));
            _mixers.Add(_blocks[4]);
            _blocks[4].Height = 210;
            _blocks[4].Width = 144;
            _blocks[4].Channel_def_add(new Channel_def("mx_1_in_1", _r, true, false, false, _blocks[4]) { hasMXLevel = true, _MXLevel = (ushort)_r._mix[4, 0], _mx_prop_id = 1056, _mixer_instance = 4, _mixer_chan = 0 });
            _blocks[4].Channel_def_add(new Channel_def("mx_1_in_2", _r, true, false, false, _blocks[4]) { hasMXLevel = true, _MXLevel = (ushort)_r._mix[4, 1], _mx_prop_id = 1056, _mixer_instance = 4, _mixer_chan = 1 });
            _blocks[4].Channel_def_add(new Channel_def("mx_1_in_3", _r, true, false, false, _blocks[4]) { hasMXLevel = true, _MXLevel = (ushort)_r._mix[4, 2], _mx_prop_id = 1056, _mixer_instance = 4, _mixer_chan = 2 });
            _blocks[4].Channel_def_add(new Channel_def("mx_1_in_4", _r, true, false, false, _blocks[4]) { hasMXLevel = true, _MXLevel = (ushort)_r._mix[4, 3], _mx_prop_id = 1056, _mixer_instance = 4, _mixer_chan = 3 });
            _blocks[4].Channel_def_add(new Channel_def("mx_1_in_5", _r, true, false, false, _blocks[4]) { hasMXLevel = true, _MXLevel = (ushort)_r._mix[4, 4], _mx_prop_id = 1056, _mixer_instance = 4, _mixer_chan = 4 });
            _blocks[4].Channel_def_add(new Channel_def("mx_1_in_6", _r, true, false, false, _blocks[4]) { hasMXLevel = true, _MXLevel = (ushort)_r._mix[4, 5], _mx_prop_id = 1056, _mixer_instance = 4, _mixer_chan = 5 });
            _blocks[4].Channel_def_add(new Channel_def("mx_1_in_7", _r, true, false, false, _blocks[4]) { hasMXLevel = true, _MXLevel = (ushort)_r._mix[4, 6], _mx_prop_id = 1056, _mixer_instance = 4, _mixer_chan = 6 });
            _blocks[4].Channel_def_add(new Channel_def("mx_1_in_8", _r, true, false, false, _blocks[4]) { hasMXLevel = true, _MXLevel = (ushort)_r._mix[4, 7], _mx_prop_id = 1056, _mixer_instance = 4, _mixer_chan = 7 });

            _blocks[4].Channel_def_add(new Channel_def("mx_1_out_1", _r, false, true, true, _blocks[4]) { _center_right = true });

            _blocks.Add(new Channel_block("MX 6"));
            _mixers.Add(_blocks[5]);
            _blocks[5].Height = 210;
            _blocks[5].Width = 144;
            _blocks[5].Channel_def_add(new Channel_def("mx_1_in_1", _r, true, false, false, _blocks[5]) { hasMXLevel = true, _MXLevel = (ushort)_r._mix[5, 0], _mx_prop_id = 1056, _mixer_instance = 5, _mixer_chan = 0 });
            _blocks[5].Channel_def_add(new Channel_def("mx_1_in_2", _r, true, false, false, _blocks[5]) { hasMXLevel = true, _MXLevel = (ushort)_r._mix[5, 1], _mx_prop_id = 1056, _mixer_instance = 5, _mixer_chan = 1 });
            _blocks[5].Channel_def_add(new Channel_def("mx_1_in_3", _r, true, false, false, _blocks[5]) { hasMXLevel = true, _MXLevel = (ushort)_r._mix[5, 2], _mx_prop_id = 1056, _mixer_instance = 5, _mixer_chan = 2 });
            _blocks[5].Channel_def_add(new Channel_def("mx_1_in_4", _r, true, false, false, _blocks[5]) { hasMXLevel = true, _MXLevel = (ushort)_r._mix[5, 3], _mx_prop_id = 1056, _mixer_instance = 5, _mixer_chan = 3 });
            _blocks[5].Channel_def_add(new Channel_def("mx_1_in_5", _r, true, false, false, _blocks[5]) { hasMXLevel = true, _MXLevel = (ushort)_r._mix[5, 4], _mx_prop_id = 1056, _mixer_instance = 5, _mixer_chan = 4 });
            _blocks[5].Channel_def_add(new Channel_def("mx_1_in_6", _r, true, false, false, _blocks[5]) { hasMXLevel = true, _MXLevel = (ushort)_r._mix[5, 5], _mx_prop_id = 1056, _mixer_instance = 5, _mixer_chan = 5 });
            _blocks[5].Channel_def_add(new Channel_def("mx_1_in_7", _r, true, false, false, _blocks[5]) { hasMXLevel = true, _MXLevel = (ushort)_r._mix[5, 6], _mx_prop_id = 1056, _mixer_instance = 5, _mixer_chan = 6 });
            _blocks[5].Channel_def_add(new Channel_def("mx_1_in_8", _r, true, false, false, _blocks[5]) { hasMXLevel = true, _MXLevel = (ushort)_r._mix[5, 7], _mx_prop_id = 1056, _mixer_instance = 5, _mixer_chan = 7 });

            _blocks[5].Channel_def_add(new Channel_def("mx_1_out_1", _r, false, true, true, _blocks[5]) { _center_right = true });

            _blocks.Add(new Channel_block("MX 7"));
            _mixers.Add(_blocks[6]);
            _blocks[6].Height = 210;
            _blocks[6].Width = 144;
            _blocks[6].Channel_def_add(new Channel_def("mx_1_in_1", _r, true, false, false, _blocks[6]) { hasMXLevel = true, _MXLevel = (ushort)_r._mix[6, 0], _mx_prop_id = 1056, _mixer_instance = 6, _mixer_chan = 0 });
            _blocks[6].Channel_def_add(new Channel_def("mx_1_in_2", _r, true, false, false, _blocks[6]) { hasMXLevel = true, _MXLevel = (ushort)_r._mix[6, 1], _mx_prop_id = 1056, _mixer_instance = 6, _mixer_chan = 1 });
            _blocks[6].Channel_def_add(new Channel_def("mx_1_in_3", _r, true, false, false, _blocks[6]) { hasMXLevel = true, _MXLevel = (ushort)_r._mix[6, 2], _mx_prop_id = 1056, _mixer_instance = 6, _mixer_chan = 2 });
            _blocks[6].Channel_def_add(new Channel_def("mx_1_in_4", _r, true, false, false, _blocks[6]) { hasMXLevel = true, _MXLevel = (ushort)_r._mix[6, 3], _mx_prop_id = 1056, _mixer_instance = 6, _mixer_chan = 3 });
            _blocks[6].Channel_def_add(new Channel_def("mx_1_in_5", _r, true, false, false, _blocks[6]) { hasMXLevel = true, _MXLevel = (ushort)_r._mix[6, 4], _mx_prop_id = 1056, _mixer_instance = 6, _mixer_chan = 4 });
            _blocks[6].Channel_def_add(new Channel_def("mx_1_in_6", _r, true, false, false, _blocks[6]) { hasMXLevel = true, _MXLevel = (ushort)_r._mix[6, 5], _mx_prop_id = 1056, _mixer_instance = 6, _mixer_chan = 5 });
            _blocks[6].Channel_def_add(new Channel_def("mx_1_in_7", _r, true, false, false, _blocks[6]) { hasMXLevel = true, _MXLevel = (ushort)_r._mix[6, 6], _mx_prop_id = 1056, _mixer_instance = 6, _mixer_chan = 6 });
            _blocks[6].Channel_def_add(new Channel_def("mx_1_in_8", _r, true, false, false, _blocks[6]) { hasMXLevel = true, _MXLevel = (ushort)_r._mix[6, 7], _mx_prop_id = 1056, _mixer_instance = 6, _mixer_chan = 7 });

            _blocks[6].Channel_def_add(new Channel_def("mx_1_out_1", _r, false, true, true, _blocks[6]) { _center_right = true });

            _blocks.Add(new Channel_block("MX 8"));
            _mixers.Add(_blocks[7]);
            _blocks[7].Height = 210;
            _blocks[7].Width = 144;
            _blocks[7].Channel_def_add(new Channel_def("mx_1_in_1", _r, true, false, false, _blocks[7]) { hasMXLevel = true, _MXLevel = (ushort)_r._mix[7, 0], _mx_prop_id = 1056, _mixer_instance = 7, _mixer_chan = 0 });
            _blocks[7].Channel_def_add(new Channel_def("mx_1_in_2", _r, true, false, false, _blocks[7]) { hasMXLevel = true, _MXLevel = (ushort)_r._mix[7, 1], _mx_prop_id = 1056, _mixer_instance = 7, _mixer_chan = 1 });
            _blocks[7].Channel_def_add(new Channel_def("mx_1_in_3", _r, true, false, false, _blocks[7]) { hasMXLevel = true, _MXLevel = (ushort)_r._mix[7, 2], _mx_prop_id = 1056, _mixer_instance = 7, _mixer_chan = 2 });
            _blocks[7].Channel_def_add(new Channel_def("mx_1_in_4", _r, true, false, false, _blocks[7]) { hasMXLevel = true, _MXLevel = (ushort)_r._mix[7, 3], _mx_prop_id = 1056, _mixer_instance = 7, _mixer_chan = 3 });
            _blocks[7].Channel_def_add(new Channel_def("mx_1_in_5", _r, true, false, false, _blocks[7]) { hasMXLevel = true, _MXLevel = (ushort)_r._mix[7, 4], _mx_prop_id = 1056, _mixer_instance = 7, _mixer_chan = 4 });
            _blocks[7].Channel_def_add(new Channel_def("mx_1_in_6", _r, true, false, false, _blocks[7]) { hasMXLevel = true, _MXLevel = (ushort)_r._mix[7, 5], _mx_prop_id = 1056, _mixer_instance = 7, _mixer_chan = 5 });
            _blocks[7].Channel_def_add(new Channel_def("mx_1_in_7", _r, true, false, false, _blocks[7]) { hasMXLevel = true, _MXLevel = (ushort)_r._mix[7, 6], _mx_prop_id = 1056, _mixer_instance = 7, _mixer_chan = 6 });
            _blocks[7].Channel_def_add(new Channel_def("mx_1_in_8", _r, true, false, false, _blocks[7]) { hasMXLevel = true, _MXLevel = (ushort)_r._mix[7, 7], _mx_prop_id = 1056, _mixer_instance = 7, _mixer_chan = 7 });

            _blocks[7].Channel_def_add(new Channel_def("mx_1_out_1", _r, false, true, true, _blocks[7]) { _center_right = true });

            // Source blocks are 75 by 225 and each holds one def with the flag pattern (false,
            // true, false).
            _blocks.Add(new Channel_block("M/L Input 1"));
            _blocks[8].Height = 75;
            _blocks[8].Width = 225;
            // Phantom, gain and limiter all use channel 0 here, the block's position among the M/L
            // Inputs, and start from _r._p, _r._g and _r._limiter at that index. _filter_instance
            // follows a different order: 2, 3, 0, 1 for inputs 1–4.
            _blocks[8].Channel_def_add(new Channel_def("ch_3_in_1", _r, false, true, false, _blocks[8]) {
                hasPhantom = true, _phantom_set_cmd = 772, _phantom_prop_id = 1039, _phantom_chan = 0, _phantom_val = (ushort)_r._p[0], _phantom_instance = 0,
                hasGain = true, _gain_instance = 0, _gain_set_cmd = 770, _gain_prop_id = 1034, _gain_chan = 0, _gain_val = (ushort)_r._g[0],
                hasLimiter = true, _limiter_set_cmd = 778, _limiter_prop_id = 1072, _limiter_chan = 0, _limiter_val = (ushort)_r._limiter[0], _limiter_instance = 0,
                hasFilter = true, _filter_instance = 2 });

            _blocks.Add(new Channel_block("M/L Input 2"));
            _blocks[9].Height = 75;
            _blocks[9].Width = 225;
            _blocks[9].Channel_def_add(new Channel_def("ch_4_in_1", _r, false, true, false, _blocks[9]) {
                hasPhantom = true, _phantom_set_cmd = 772, _phantom_prop_id = 1039, _phantom_chan = 1, _phantom_val = (ushort)_r._p[1], _phantom_instance = 0,
                hasGain = true, _gain_instance = 0, _gain_set_cmd = 770, _gain_prop_id = 1034, _gain_chan = 1, _gain_val = (ushort)_r._g[1],
                hasLimiter = true, _limiter_set_cmd = 778, _limiter_prop_id = 1072, _limiter_chan = 1, _limiter_val = (ushort)_r._limiter[1], _limiter_instance = 0,
                hasFilter = true, _filter_instance = 3 });

            _blocks.Add(new Channel_block("M/L Input 3"));
            _blocks[10].Height = 75;
            _blocks[10].Width = 225;
            // Channel indices are 2, following block order, while the def name and filter instance
            // 0 follow the other order noted above.
            _blocks[10].Channel_def_add(new Channel_def("ch_1_in_1", _r, false, true, false, _blocks[10]) {
                hasPhantom = true, _phantom_set_cmd = 772, _phantom_prop_id = 1039, _phantom_chan = 2, _phantom_val = (ushort)_r._p[2], _phantom_instance = 0,
                hasGain = true, _gain_instance = 0, _gain_set_cmd = 770, _gain_prop_id = 1034, _gain_chan = 2, _gain_val = (ushort)_r._g[2],
                hasLimiter = true, _limiter_set_cmd = 778, _limiter_prop_id = 1072, _limiter_chan = 2, _limiter_val = (ushort)_r._limiter[2], _limiter_instance = 0,
                hasFilter = true, _filter_instance = 0 });

            _blocks.Add(new Channel_block("M/L Input 4"));
            _blocks[11].Height = 75;
            _blocks[11].Width = 225;
            _blocks[11].Channel_def_add(new Channel_def("ch_2_in_1", _r, false, true, false, _blocks[11]) {
                hasPhantom = true, _phantom_set_cmd = 772, _phantom_prop_id = 1039, _phantom_chan = 3, _phantom_val = (ushort)_r._p[3], _phantom_instance = 0,
                hasGain = true, _gain_instance = 0, _gain_set_cmd = 770, _gain_prop_id = 1034, _gain_chan = 3, _gain_val = (ushort)_r._g[3],
                hasLimiter = true, _limiter_set_cmd = 778, _limiter_prop_id = 1072, _limiter_chan = 3, _limiter_val = (ushort)_r._limiter[3], _limiter_instance = 0,
                hasFilter = true, _filter_instance = 1 });

            // Dante RX sources carry only a filter, with instances 17 to 20, so none of the update
            // handlers ever changes them.
            _blocks.Add(new Channel_block("Dante RX 1"));
            _blocks[12].Height = 75;
            _blocks[12].Width = 225;
            _blocks[12].Channel_def_add(new Channel_def("ch_5_in_1", _r, false, true, false, _blocks[12]) { hasFilter = true, _filter_instance = 17 });
            _blocks.Add(new Channel_block("Dante RX 2"));

            _blocks[13].Height = 75;
            _blocks[13].Width = 225;
            _blocks[13].Channel_def_add(new Channel_def("ch_6_in_1", _r, false, true, false, _blocks[13]) { hasFilter = true, _filter_instance = 18 });

            _blocks.Add(new Channel_block("Dante RX 3"));
            _blocks[14].Height = 75;
            _blocks[14].Width = 225;
            _blocks[14].Channel_def_add(new Channel_def("ch_7_in_1", _r, false, true, false, _blocks[14]) { hasFilter = true, _filter_instance = 19 });

            _blocks.Add(new Channel_block("Dante RX 4"));
            _blocks[15].Height = 75;
            _blocks[15].Width = 225;
            _blocks[15].Channel_def_add(new Channel_def("ch_8_in_1", _r, false, true, false, _blocks[15]) { hasFilter = true, _filter_instance = 20 });

            _blocks.Add(new Channel_block("Dante TX 1"));
            _blocks[16].Height = 75;
            _blocks[16].Width = 225;
            // Destination blocks use the flag pattern (true, false, false). All eight share the
            // name "ch_1_out_1" and _filter_instance 4; Dante TX 1–4 differ only in _level_chan, 4
            // to 7.
            _blocks[16].Channel_def_add(new Channel_def("ch_1_out_1", _r, true, false, false, _blocks[16]) { hasFilter = true, _filter_instance = 4,
                hasLevel = true, _level_instance = 0, _level_chan = 4, _level_val = (ushort)_r._l[4] });

            _blocks.Add(new Channel_block("Dante TX 2"));
            _blocks[17].Height = 75;
            _blocks[17].Width = 225;
            _blocks[17].Channel_def_add(new Channel_def("ch_1_out_1", _r, true, false, false, _blocks[17]) { hasFilter = true, _filter_instance = 4,
                hasLevel = true, _level_instance = 0, _level_chan = 5, _level_val = (ushort)_r._l[5] });

            _blocks.Add(new Channel_block("Dante TX 3"));
            _blocks[18].Height = 75;
            _blocks[18].Width = 225;
            _blocks[18].Channel_def_add(new Channel_def("ch_1_out_1", _r, true, false, false, _blocks[18]) { hasFilter = true, _filter_instance = 4,
                hasLevel = true, _level_instance = 0, _level_chan = 6, _level_val = (ushort)_r._l[6] });

            _blocks.Add(new Channel_block("Dante TX 4"));
            _blocks[19].Height = 75;
            _blocks[19].Width = 225;
            _blocks[19].Channel_def_add(new Channel_def("ch_1_out_1", _r, true, false, false, _blocks[19]) { hasFilter = true, _filter_instance = 4,
                hasLevel = true, _level_instance = 0, _level_chan = 7, _level_val = (ushort)_r._l[7] });


            _blocks.Add(new Channel_block("M/L Out 1"));
            _blocks[20].Height = 75;
            _blocks[20].Width = 225;
            // M/L Outs add polarity and output attenuation on channels 0 to 3, matching their
            // level channel, so lv_updated, inv_updated and oa_updated all reach these four defs.
            _blocks[20].Channel_def_add(new Channel_def("ch_1_out_1", _r, true, false, false, _blocks[20]) { hasFilter = true, _filter_instance = 4,
                hasLevel = true, _level_instance = 0, _level_chan = 0, _level_val = (ushort)_r._l[0],
                hasPolarity = true, _polarity_set_cmd = 780, _polarity_prop_id = 1088, _polarity_chan = 0, _polarity_val = (ushort)_r._inverter[0], _polarity_instance = 0,
                hasOutAtten = true, _outatten_set_cmd = 774, _outatten_prop_id = 1029, _outatten_chan = 0, _outatten_val = (ushort)_r._oa[0], _outatten_instance = 0 });


            _blocks.Add(new Channel_block("M/L Out 2"));
            _blocks[21].Height = 75;
            _blocks[21].Width = 225;
            _blocks[21].Channel_def_add(new Channel_def("ch_1_out_1", _r, true, false, false, _blocks[21]) { hasFilter = true, _filter_instance = 4,
                hasLevel = true, _level_instance = 0, _level_chan = 1, _level_val = (ushort)_r._l[1],
                hasPolarity = true, _polarity_set_cmd = 780, _polarity_prop_id = 1088, _polarity_chan = 1, _polarity_val = (ushort)_r._inverter[1], _polarity_instance = 0,
                hasOutAtten = true, _outatten_set_cmd = 774, _outatten_prop_id = 1029, _outatten_chan = 1, _outatten_val = (ushort)_r._oa[1], _outatten_instance = 0 });

            _blocks.Add(new Channel_block("M/L Out 3"));
            _blocks[22].Height = 75;
            _blocks[22].Width = 225;
            _blocks[22].Channel_def_add(new Channel_def("ch_1_out_1", _r, true, false, false, _blocks[22]) { hasFilter = true, _filter_instance = 4,
                hasLevel = true, _level_instance = 0, _level_chan = 2, _level_val = (ushort)_r._l[2],
                hasPolarity = true, _polarity_set_cmd = 780, _polarity_prop_id = 1088, _polarity_chan = 2, _polarity_val = (ushort)_r._inverter[2], _polarity_instance = 0,
                hasOutAtten = true, _outatten_set_cmd = 774, _outatten_prop_id = 1029, _outatten_chan = 2, _outatten_val = (ushort)_r._oa[2], _outatten_instance = 0 });


            _blocks.Add(new Channel_block("M/L Out 4"));
            _blocks[23].Height = 75;
            _blocks[23].Width = 225;
            _blocks[23].Channel_def_add(new Channel_def("ch_1_out_1", _r, true, false, false, _blocks[23]) { hasFilter = true, _filter_instance = 4,
                hasLevel = true, _level_instance = 0, _level_chan = 3, _level_val = (ushort)_r._l[3],
                hasPolarity = true, _polarity_set_cmd = 780, _polarity_prop_id = 1088, _polarity_chan = 3, _polarity_val = (ushort)_r._inverter[3], _polarity_instance = 0,
                hasOutAtten = true, _outatten_set_cmd = 774, _outatten_prop_id = 1029, _outatten_chan = 3, _outatten_val = (ushort)_r._oa[3], _outatten_instance = 0 });
        }

        /// <summary>
        /// Places the blocks in three canvas columns and wires each one to channel_block_click.
        /// Mixers sit at x 450 and y = 50 + 75·i (50, 125 … 575). Inputs sit at x 75, y 50, 160,
        /// 270, 380, stepping by the height of 75 plus 35. Dante RX continue that column at 490,
        /// 600, 710 and 820. Destinations sit at x 700, y 50 to 820 in the same 110 steps.
        /// </summary>
        public void draw_blocks()
        {
            // Vertical cursor for the column being filled, in canvas units.
            int _block_panel_y = 50;
            // Draw Mixers
            for (int i = 0; i < 8; i++)
            {
                // Adding the block to RURN_Config_Parent is what lets channel_block_click find it
                // through Children.OfType; a block left off the canvas is never reset or
                // highlighted.
                RURN_Config_Parent.Children.Add(_blocks[i]);
                int _count = _blocks[i]._channel_defs.Count;

                // Canvas.SetLeft and SetTop place only children of a Canvas, so RURN_Config_Parent
                // must be one.
                Canvas.SetLeft(_blocks[i], 450);
                Canvas.SetTop(_blocks[i], _block_panel_y);

                _block_panel_y = _block_panel_y + 75;
                // Mixers get the click handler too; clicking one checks its nine defs against
                // every cable.
                _blocks[i].MouseLeftButtonDown += channel_block_click;
            }

            // The left column starts again at the top. The RX loop below does not reset y, so the
            // RX blocks continue under the inputs.
            _block_panel_y = 50;
            // Draw Mid/Low channel links
            for (int i = 8; i < 12; i++)
            {
                RURN_Config_Parent.Children.Add(_blocks[i]);
                int _count = _blocks[i]._channel_defs.Count;

                Canvas.SetLeft(_blocks[i], 75);
                Canvas.SetTop(_blocks[i], _block_panel_y);

                // Height is the 75 set in init_blocks, so each step is 110 units.
                _block_panel_y = _block_panel_y + (int)_blocks[i].Height + 35;
                _blocks[i].MouseLeftButtonDown += channel_block_click;
            }

            // Draw Dante RX
            for (int i = 12; i < 16; i++)
            {
                RURN_Config_Parent.Children.Add(_blocks[i]);
                int _count = _blocks[i]._channel_defs.Count;

                Canvas.SetLeft(_blocks[i], 75);
                Canvas.SetTop(_blocks[i], _block_panel_y);

                _block_panel_y = _block_panel_y + (int)_blocks[i].Height + 35;
                _blocks[i].MouseLeftButtonDown += channel_block_click;
            }

            // Destinations start a new column, again from the top.
            _block_panel_y = 50;
            // Draw Dante TX/Out

            for (int i = 16; i < 24; i++)
            {
                RURN_Config_Parent.Children.Add(_blocks[i]);
                int _count = _blocks[i]._channel_defs.Count;

                Canvas.SetLeft(_blocks[i], 700);
                Canvas.SetTop(_blocks[i], _block_panel_y);

                _block_panel_y = _block_panel_y + (int)_blocks[i].Height + 35;
                _blocks[i].MouseLeftButtonDown += channel_block_click;
            }


        }

        #endregion

        #region User Interaction

        /// <summary>
        /// Click flow: clear all block highlights, hide every path, then reveal and colour each
        /// cable that shares an A or B jack with a def on the clicked block. For A-side matches it
        /// also shows the mixer at the far end. Last, it highlights the clicked block.
        /// </summary>
        private void channel_block_click(object sender, MouseButtonEventArgs e)
        {
            // Four units on, four off; every path gets this pattern before matching cables are
            // made solid.
            var _dash_double = new DoubleCollection { 4, 4 };
            DoubleCollection _dash_triple = new DoubleCollection();
            _dash_triple.Add(2);
            _dash_triple.Add(2);
            _dash_triple.Add(1);

            // Every block background returns to Grey1, so only the clicked one ends highlighted;
            // that one is recoloured after these loops.
            foreach (Channel_block _cb in RURN_Config_Parent.Children.OfType<Channel_block>())
            {
                _cb.Channel_block_canvas.Background = new SolidColorBrush((Color)Application.Current.Resources["Grey1"]);
            }

            // Thickness 0 makes every path on the canvas invisible. The loops below set thickness
            // back to 2 or 4 only for cables tied to the clicked block, so all other cables stay
            // hidden.
            foreach (Path _p in RURN_Config_Parent.Children.OfType<Path>())
            {
                _p.Stroke = new SolidColorBrush((Color)Application.Current.Resources["White1"]);
                _p.StrokeDashArray = _dash_double;
                _p.StrokeThickness = 0;
            }


            // Walks the defs that are children of the block's canvas, not its _channel_defs list,
            // so a def must be on that canvas to match. Each def is checked against all 72 cables;
            // a mixer with nine defs costs 648 comparisons per click.
            foreach (Channel_def _cd in ((Channel_block)sender).Channel_block_canvas.Children.OfType<Channel_def>())
            {
                foreach (Channel_patch_cable _pc in _patch)
                {
                    if (_pc._a_jack == _cd._a_jack)             // Check if Channel Def jack is A side patch
                    {
                        // A null result means the cable's B jack belongs to no mixer def, and the
                        // mixer display is left as it was.
                        Channel_block _cb_from_comparison = get_block_from_b_jack(_pc._b_jack);

                        if (_cb_from_comparison != null)
                        {
                            // When several cables match, each match repeats this hide-then-show,
                            // so the mixer reached through the last matching cable in _patch order
                            // stays visible.
                            mixer_display_hidden();
                            _cb_from_comparison.Visibility = Visibility.Visible;
                            // The colouring below runs after this call, so for this cable the
                            // level-based colour set below replaces the plain black set here.
                            draw_channel_block_patch_cords(_cb_from_comparison);

                        }


                        // Colour depends on the mixer level of the def at this end. Below 40 gives
                        // a green cable 4 wide; 40 or more gives a black cable 2 wide. For
                        // example, a level of 39 draws green and 40 draws black. Ends without a
                        // mixer level use panel_shade_1.
                        if (_pc._a_jack._parent_def.hasMXLevel)
                        {
                            if (_pc._a_jack._parent_def._MXLevel < 40)
                            {
                                _pc.path.Stroke = (SolidColorBrush)Application.Current.Resources["GreenButtonBrush"];
                                _pc.path.StrokeThickness = 4;
                            }
                            else
                            {
                                _pc.path.Stroke = (SolidColorBrush)Application.Current.Resources["BlackButtonBrush"];
                                _pc.path.StrokeThickness = 2;
                            }


                        }
                        else
                        {
                            // panel_shade_1 is unboxed as a Color and wrapped in a new brush,
                            // while the green and black keys are cast straight to brushes, so each
                            // key must hold a value of that type.
                            _pc.path.Stroke = new SolidColorBrush((Color)Application.Current.Resources["panel_shade_1"]);
                            _pc.path.StrokeThickness = 2;
                        }
                        // Clearing the dash array turns the dashed pattern set above into a solid
                        // line.
                        _pc.path.StrokeDashArray = null;

                    }

                    // Checked independently of the A test, so a cable whose both jacks match defs
                    // on the clicked block is coloured twice, and the B-side colour wins. B-side
                    // matches never change which mixer is shown.
                    if (_pc._b_jack == _cd._b_jack)             // Check if Channel Def jack is B side patch
                    {
                        // Same threshold rule as the A side, but read from the def that owns the B
                        // jack.
                        if (_pc._b_jack._parent_def.hasMXLevel)
                        {
                            if (_pc._b_jack._parent_def._MXLevel < 40)
                            {
                                _pc.path.Stroke = (SolidColorBrush)Application.Current.Resources["GreenButtonBrush"];
                                _pc.path.StrokeThickness = 4;
                            }
                            else
                            {
                                _pc.path.Stroke = (SolidColorBrush)Application.Current.Resources["BlackButtonBrush"];
                                _pc.path.StrokeThickness = 2;
                            }


                        }
                        else
                        {
                            _pc.path.Stroke = new SolidColorBrush((Color)Application.Current.Resources["panel_shade_1"]);
                            _pc.path.StrokeThickness = 2;
                        }
                        _pc.path.StrokeDashArray = null;

                    }

                }

            }

            ((Channel_block)sender).Channel_block_canvas.Background = new SolidColorBrush((Color)Application.Current.Resources["panel_shade_1"]);

        }

        /// <summary>
        /// Makes every cable whose A jack belongs to a def on the given block solid, black and 2
        /// wide, with no level-based colour. Earlier colours on those cables are replaced, and
        /// cables matched only by their B jack are not touched.
        /// </summary>
        public void draw_channel_block_patch_cords(Channel_block _cb)        // Update channel block patch cords
        {
            foreach (Channel_def _cd in _cb.Channel_block_canvas.Children.OfType<Channel_def>())
            {
                foreach (Channel_patch_cable _pc in _patch)
                {
                    if (_pc._a_jack == _cd._a_jack)             // Check if Channel Def jack is A side patch
                    {
                        _pc.path.StrokeDashArray = null;
                        _pc.path.Stroke = (SolidColorBrush)Application.Current.Resources["BlackButtonBrush"];
                        _pc.path.StrokeThickness = 2;
                    }
                }
            }
        }


        /// <summary>
        /// Linear search over the eight mixers' _channel_defs lists, not their canvases. It returns
        /// the first mixer holding this B jack, or null when no mixer def holds it.
        /// </summary>
        public Channel_block get_block_from_b_jack(Channel_jack _b_jack)    // Return Channel block base upon B side channel def jack
        {
            foreach (Channel_block _cb in _mixers)
            {
                foreach (Channel_def _cd in _cb._channel_defs)
                {
                    if (_cd._b_jack == _b_jack)
                        return _cb;
                }
            }


            return null;
        }


        #endregion

        #region Test
        /// <summary>
        /// Shows the given text after "MX: " in a modal message box and returns once the box is
        /// closed.
        /// </summary>
        public void mixer_select(string _mx)
        {
            MessageBox.Show("MX: " + _mx);
        }





        #endregion

        #region Variables

        /// <summary>
        /// Provides every value shown and the seven update events; set once in the constructor.
        /// </summary>
        RemoteUnit _r;
        _app_graphics _g = new _app_graphics();
        /// <summary>
        /// Index order is fixed by init_blocks; draw_blocks and init_patch_cables address entries
        /// by position.
        /// </summary>
        List<Channel_block> _blocks = new List<Channel_block>();
        /// <summary>
        /// Filled on the first load; channel_block_click scans all of it on every click.
        /// </summary>
        List<Channel_patch_cable> _patch = new List<Channel_patch_cable>();

        /// <summary>
        /// Holds the same objects as _blocks[0] to [7], kept apart so hiding and searching touch
        /// mixers only.
        /// </summary>
        List<Channel_block> _mixers = new List<Channel_block>();

        #endregion

        /// <summary>
        /// Cables are built on load, not in the constructor. The count check means a later Loaded,
        /// which WPF raises again when the control is re-added to the visual tree, does not add a
        /// second set of 72 routes.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            if (_patch.Count == 0) init_patch_cables();
        }
    }
}
