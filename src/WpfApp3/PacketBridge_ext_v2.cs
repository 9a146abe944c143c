/*
 * Decodes the payloads of mixer, filter and property report frames into a RemoteUnit's fields and
 * raises that unit's matching update event after each change. The mixer and filter handlers check
 * the payload against the unit's current array sizes and return without change when it does not
 * fit. The property handler walks a list of id/length/value records on the main window's
 * dispatcher and passes each one to v2_update_rn_properties. The mixer geometry record that it
 * stores sets the row and column counts that later mixer reports are checked against.
 */
using System;
using System.Linq;
using System.Text;
using System.Windows;

namespace WpfApp3 {
    public static class PacketBridge_ext_v2 {
        /// <summary>
        /// The payload is a row index followed by one byte per column. With _mx_geo at {4, 8}, a
        /// nine-byte payload starting with 2 fills _mix[2,0] to _mix[2,7] from bytes 1 to 8. The
        /// index must be below both the reported row count and the array's first dimension.
        /// </summary>
        public static void v2_process_mixer_report(ushort cur_frame_cmd, ushort cur_frame_len, RemoteUnit rn, byte[] d) {
            if (d == null || d.Length < 1) {
                return;
            }

            int index = d[0];

            if (index >= rn._mx_geo[0] || index >= rn._mix.GetLength(0)) {
                return;
            }

            // Check frame to see if it has correct column count
            if (d.Length != rn._mx_geo[1] + 1) {
                return;
            }

            // Keeps the column loop inside the array when the reported column count exceeds its
            // second dimension.
            if (rn._mx_geo[1] > rn._mix.GetLength(1)) {
                return;
            }

            for (int i = 0; i < rn._mx_geo[1]; i++) {
                rn._mix[index, i] = d[i + 1];
            }

            rn.OnMixerLevelUpdated(EventArgs.Empty);
        }

        /// <summary>
        /// Needs 14 bytes: the index at byte 0, the type at byte 1, then three four-byte floats at
        /// offsets 2, 6 and 10.
        /// </summary>
        public static void v2_process_filter_report(ushort cur_frame_cmd, ushort cur_frame_len, RemoteUnit rn, byte[] d) {
            // Frame carries index, type, q, centre frequency and gain.
            if (d == null || d.Length < 14) {
                return;
            }

            if (d[0] >= rn._filter_params.Count()) {
                return;
            }

            // The whole payload is also copied into the entry's raw buffer, so it may not be
            // longer than that buffer.
            if (d.Length > rn._filter_params[d[0]]._raw_bytes.Length) {
                return;
            }

            rn._filter_params[d[0]]._type = d[1];
            rn._filter_params[d[0]]._q = rn._m.DU.danteGetFloat(2, d);
            rn._filter_params[d[0]]._center_freq = rn._m.DU.danteGetFloat(6, d);
            rn._filter_params[d[0]]._gain = rn._m.DU.danteGetFloat(10, d);

            Array.Copy(d, rn._filter_params[d[0]]._raw_bytes, d.Length);

            rn.OnInputFilterUpdated(EventArgs.Empty);
        }

        /// <summary>
        /// Parsing is queued with BeginInvoke, so this method returns before any property is
        /// applied, and the handlers and their events run on the dispatcher's thread.
        /// </summary>
        public static void v2_process_property_report(ushort cur_frame_cmd, ushort cur_frame_len, RemoteUnit rn, byte[] d) {
            // Process list of incoming properties (such as bootloader version) 
            // we send off to a handlers to update the RemoteUnit, and they are responsible for triggering
            // the event to refresh the interface.

            rn._m.Dispatcher.BeginInvoke(new Action(() => {

                ushort prop_id;
                ushort prop_len;

                int ptr = 0;
                
                // Each record is a two-byte id, a two-byte length and then the value. With
                // cur_frame_len 16 and a first record of length 4, ptr reaches 8, which is still
                // below 12, so a second header is read.
                while (ptr < cur_frame_len - 4 && ptr + 4 <= d.Length) {
                    prop_id = (ushort)rn._m.DU.danteGet16bitInt(ptr, d);
                    ptr += 2;
                    prop_len = (ushort)rn._m.DU.danteGet16bitInt(ptr, d);
                    ptr += 2;
                    v2_update_rn_properties(rn, prop_id, prop_len, ptr, d);
                    // Advancing by the declared length skips the value whether or not its id was
                    // recognised.
                    ptr += prop_len;
                }
                Console.Write("Hello");
            }));
        }

        private static bool has_bytes(byte[] d, int ptr, int count) {
            // True when count bytes starting at ptr lie inside d. For a ten-byte array, ptr 2 with
            // count 8 passes and ptr 3 fails.
            return d != null && ptr >= 0 && ptr <= d.Length - count;
        }

        /// <summary>
        /// Unknown ids fall through the switch. Each known id is ignored when its value would run
        /// past the array.
        /// </summary>
        public static void v2_update_rn_properties(RemoteUnit _r, ushort _prop_id, uint _prop_len, int _ptr, byte[] _d) { 
            switch (_prop_id) {

                case 8: // bootloader version
                    if (!has_bytes(_d, _ptr, 4)) break;
                    _r._bl_version = _r._m.DU.danteGet32bitInt(_ptr, _d);
                    _r.OnBootloaderUpdated(EventArgs.Empty);
                    break;

                case 1039: // phantom power
                    if (!has_bytes(_d, _ptr, 8)) break;
                    // Four channel values are taken from the second byte of each two-byte slot.
                    // Limiters, inverters, attenuation, gains and levels below use the same
                    // layout.
                    _r._p[0] = _d[_ptr + 1];
                    _r._p[1] = _d[_ptr + 3];
                    _r._p[2] = _d[_ptr + 5];
                    _r._p[3] = _d[_ptr + 7];
                    _r.OnPhantomsUpdated(EventArgs.Empty);
                    break;

                case 1072: // limiters
                    if (!has_bytes(_d, _ptr, 8)) break;
                    _r._limiter[0] = _d[_ptr + 1];
                    _r._limiter[1] = _d[_ptr + 3];
                    _r._limiter[2] = _d[_ptr + 5];
                    _r._limiter[3] = _d[_ptr + 7];
                    _r.OnLimitersUpdated(EventArgs.Empty);
                    break;

                case (ushort)_app_parameter_dictionary.PROP_ID_CHAN_LIN_SIGN: // inverters
                    if (!has_bytes(_d, _ptr, 8)) break;
                    _r._inverter[0] = _d[_ptr + 1];
                    _r._inverter[1] = _d[_ptr + 3];
                    _r._inverter[2] = _d[_ptr + 5];
                    _r._inverter[3] = _d[_ptr + 7];
                    _r.OnInvertersUpdated(EventArgs.Empty);
                    break;

                case (ushort)_app_parameter_dictionary.PROP_ID_CHAN_PRE_FADER_ATT: // output attenuation
                    if (!has_bytes(_d, _ptr, 8)) break;
                    _r._oa[0] = _d[_ptr + 1];
                    _r._oa[1] = _d[_ptr + 3];
                    _r._oa[2] = _d[_ptr + 5];
                    _r._oa[3] = _d[_ptr + 7];
                    _r.OnOutAttensUpdated(EventArgs.Empty);
                    break;

                case 1034: // gains
                    if (!has_bytes(_d, _ptr, 8)) break;
                    _r._g[0] = _d[_ptr + 1];
                    _r._g[1] = _d[_ptr + 3];
                    _r._g[2] = _d[_ptr + 5];
                    _r._g[3] = _d[_ptr + 7];
                    _r.OnGainsUpdated(EventArgs.Empty);
                    break;

                case 1024: // levels
                    if (!has_bytes(_d, _ptr, 8)) break;
                    _r._l[0] = _d[_ptr + 1];
                    _r._l[1] = _d[_ptr + 3];
                    _r._l[2] = _d[_ptr + 5];
                    _r._l[3] = _d[_ptr + 7];
                    _r.OnLevelUpdated(EventArgs.Empty);
                    break;

                case 1058: // mixer geometry
                    if (!has_bytes(_d, _ptr, 2)) break;
                    // Stores rows, then columns. v2_process_mixer_report checks its payloads
                    // against these two values.
                    _r._mx_geo[0] = _d[_ptr];
                    _r._mx_geo[1] = _d[_ptr + 1];
                    _r.OnMixerLevelUpdated(EventArgs.Empty);

                    break;

                case 786: // config name
                    // First byte is the name index, followed by a 0x00 terminated ASCII string.
                    try {

                        // A missing terminator makes IndexOf return -1 and gives a negative count,
                        // and an index past the name array also throws. In either case the catch
                        // leaves the names unchanged and raises no event.
                        _r._config_names[_d[_ptr]] = System.Text.Encoding.ASCII.GetString(_d, _ptr + 1, Array.IndexOf<byte>(_d, 0, _ptr + 1) - _ptr - 1);
                        _r.OnConfigNamesUpdated(EventArgs.Empty);
                    } catch (Exception) {
                    };
                    break;
            }
        }
    }
}
