/*
 * Registers the keywords a PacketBridge recognises and supplies the handlers that turn each reply
 * into state on a RemoteUnit. pb_initialization appends RNToken entries, each pairing a keyword
 * and its length with up to three handler delegates. The other methods are those handlers. Most
 * cut fixed-width fields out of rc.data or rc.raw_data, store them on the RemoteUnit, and then
 * raise one of its On...Updated events so listeners can refresh. Binary multi-frame replies go
 * through handleV2, which splits them into frames and passes each to PacketBridge_ext_v2 according
 * to its frame command.
 */
using System;
using System.Linq;
using System.Text;
using System.Windows;
using WpfApp3;



namespace WpfApp3
{
    public static class PacketBridge_ext
    {
        /// <summary>
        /// Fills p.Tokens only by appending, so a second call adds every entry again. In each entry
        /// the numeric second argument equals the keyword's character count, e.g. "PLAYSTAT" with
        /// 8.
        /// </summary>
        public static void pb_initialization (this PacketBridge p)
        {
            // PLAYSTAT, ARTIST and TITLE put their handler in the sixth constructor slot and leave
            // the fourth and fifth null.
            p.Tokens.Add(new RNToken("PLAYSTAT", 8, rnState_t.RN_CMD, null, null, updateBTPlayStat, 0));
            // V2 is the only entry with all three handler slots filled: handleV2 in the fourth and
            // sixth, and v2_nak in the fifth.
            p.Tokens.Add(new RNToken("V2", 2, rnState_t.RN_CMD, handleV2, v2_nak, handleV2, 0));
            p.Tokens.Add(new RNToken("SL", 2, rnState_t.RN_CMD, updateSetLevels, null, null, 0));
            p.Tokens.Add(new RNToken("SLA", 3, rnState_t.RN_CMD, updateSetLevelsAll, null, null, 0));
            p.Tokens.Add(new RNToken("QC", 2, rnState_t.RN_CMD, updateCapabilities, null, null, 0));

            // ACK and NAK are told apart by their rnState_t type rather than by a command handler;
            // NAK uses killnak in the fifth slot.
            p.Tokens.Add(new RNToken("ACK", 3, rnState_t.RN_ACK, null, null, null, 0));

            p.Tokens.Add(new RNToken("NAK", 3, rnState_t.RN_NAK, null, killnak, null, 0));


            p.Tokens.Add(new RNToken("QL", 2, rnState_t.RN_CMD, updateQueryLevels, null, null, 0));
            p.Tokens.Add(new RNToken("QML", 3, rnState_t.RN_CMD, updateQueryMixLevels, null, null, 1));
            p.Tokens.Add(new RNToken("QG", 2, rnState_t.RN_CMD, updateQueryGains, null, null, 0));
            p.Tokens.Add(new RNToken("QP", 2, rnState_t.RN_CMD, updateQueryPhantoms, null, null, 0));
            p.Tokens.Add(new RNToken("SG", 2, rnState_t.RN_CMD, updateSetGains, null, null, 1));
            p.Tokens.Add(new RNToken("SP", 2, rnState_t.RN_CMD, updateSetPhantoms, null, null, 0));
            p.Tokens.Add(new RNToken("MP", 2, rnState_t.RN_CMD, updatePreIndex, null, null, 0));
            p.Tokens.Add(new RNToken("MR", 2, rnState_t.RN_CMD, ackcm, null, null, 0));

            p.Tokens.Add(new RNToken("DS", 2, rnState_t.RN_CMD, updateBTDeviceState, null, null, 1));
            p.Tokens.Add(new RNToken("QDS", 3, rnState_t.RN_CMD, ackcm, null, null, 1));

            // SRCSEL is registered with all three handler slots null, as is SVRT below.
            p.Tokens.Add(new RNToken("SRCSEL", 6, rnState_t.RN_CMD, null, null, null, 1));
            p.Tokens.Add(new RNToken("ARTIST", 6, rnState_t.RN_CMD, null, null, updateBTArtist, 0));
            p.Tokens.Add(new RNToken("TITLE", 5, rnState_t.RN_CMD, null, null, updateBTTitle, 0));
            // The initializer form sets tok, len, opt_len, _type, cmd and ack by name; any field
            // it leaves out keeps RNToken's default.
            p.Tokens.Add(new RNToken { tok = "PEERNAME", len = 8, opt_len = 0, _type = rnState_t.RN_CMD, cmd = updateBTPeername, ack = null });
            p.Tokens.Add(new RNToken { tok = "PAIR", len = 4, opt_len = 0, _type = rnState_t.RN_CMD, cmd = updateBTPairing, ack = null });
            p.Tokens.Add(new RNToken("SM", 2, rnState_t.RN_CMD, ackcm, null, null, 1));
            p.Tokens.Add(new RNToken("SB", 2, rnState_t.RN_CMD, updateBTStatus, null, null, 1));
            p.Tokens.Add(new RNToken("CB", 2, rnState_t.RN_CMD, ackcm, null, null, 1));
            // IF0, SR and QR put their handler in ack with cmd null, unlike the constructor-form
            // entries.
            p.Tokens.Add(new RNToken { tok = "IF0", len = 3, opt_len = 0, _type = rnState_t.RN_CMD, cmd = null, ack = updateVADFilter });
            p.Tokens.Add(new RNToken { tok = "SR", len = 2, opt_len = 1, _type = rnState_t.RN_CMD, cmd = null, ack = updateSetRoute });
            p.Tokens.Add(new RNToken { tok = "QR", len = 2, opt_len = 0, _type = rnState_t.RN_CMD, cmd = null, ack = updateQueryRoute });
            // ML shares the QML handler, so both replies write the same _mix table and raise the
            // same event.
            p.Tokens.Add(new RNToken("ML", 2, rnState_t.RN_CMD, updateQueryMixLevels, null, null, 0));
            p.Tokens.Add(new RNToken("VOL", 3, rnState_t.RN_CMD, updateVOutOverrideLevels, null, null, 0));  // this is the query 
            p.Tokens.Add(new RNToken("VRR", 3, rnState_t.RN_CMD, updateVADReleaseRamp, null, null, 0));
            p.Tokens.Add(new RNToken("VPC", 3, rnState_t.RN_CMD, updateVADPriorityChan, null, null, 0));
            p.Tokens.Add(new RNToken("VTH", 3, rnState_t.RN_CMD, updateVADThreshold, null, null, 0));
            p.Tokens.Add(new RNToken("VRT", 3, rnState_t.RN_CMD, updateVADReleaseTime, null, null, 0));
            p.Tokens.Add(new RNToken("SVRT", 4, rnState_t.RN_CMD, null, null, null, 1));
            p.Tokens.Add(new RNToken("VMO", 3, rnState_t.RN_CMD, updateVADMXOverride, null, null, 0));
            p.Tokens.Add(new RNToken("VOO", 3, rnState_t.RN_CMD, updateVADOutOverride, null, null, 0));
            p.Tokens.Add(new RNToken("VVM", 3, rnState_t.RN_CMD, updateVADMXLevels, null, null, 1));
            // This second VMO entry points at updateVADMXLevels, while the earlier one uses
            // updateVADMXOverride; both stay in the list.
            p.Tokens.Add(new RNToken("VMO", 3, rnState_t.RN_CMD, updateVADMXLevels, null, null, 0));
            p.Tokens.Add(new RNToken("VAD", 3, rnState_t.RN_CMD, updateVADState, null, null, 0));
            p.Tokens.Add(new RNToken("PLV", 3, rnState_t.RN_CMD, ackcm, null, null, 1));
            p.Tokens.Add(new RNToken("PMX", 3, rnState_t.RN_CMD, ackcm, null, null, 2));
            p.Tokens.Add(new RNToken("PME", 3, rnState_t.RN_CMD, ackcm, null, null, 1));
            p.Tokens.Add(new RNToken("CM", 2, rnState_t.RN_CMD, ackcm, null, null, 1));

            p.Tokens.Add(new RNToken("ID", 2, rnState_t.RN_CMD, ackcm, null, null, 1));


            p.Tokens.Add(new RNToken("VUO", 3, rnState_t.RN_CMD, updateMeters, null, null, 0));

            p.Tokens.Add(new RNToken("OUTMODE", 7, rnState_t.RN_CMD, updateOutAttens, null, null, 0));


            // The brace is part of the keyword, which is why the length is 9.
            p.Tokens.Add(new RNToken("GetProps{", 9, rnState_t.RN_CMD, updatePropData, null, null, 0));
            p.Tokens.Add(new RNToken("Var", 3, rnState_t.RN_CMD, updateVarData, null, null, 0));

        }

        /// <summary>
        /// Reads rc.raw_data as a sequence of frames. The byte read at offset 0 gives the frame
        /// count, and the first frame header starts at offset 18. Each frame is a 16-bit command,
        /// then a 16-bit length that counts those four header bytes, then length-4 payload bytes.
        /// Each payload is copied out, applied by _process_v2, and then announced through two
        /// events. Any V2 reply clears nak_v2 and sets bt_legacy_protocol to 2.
        /// </summary>
        public static void handleV2(RemoteUnit rn, RNCommand rc)
        {
            rn._m.DU.danteGet16bitInt(6, rc.raw_data);
            ushort nLen;
            // nFrames only caps the loop; a count larger than the data can hold is cut short by
            // the bounds checks inside it.
            ushort nFrames = rn._m.DU.danteGetByte(0, rc.raw_data);
            ushort argIndex = 18;
            rn.nak_v2 = 0;
            rn.bt_legacy_protocol = 2;

            while (nFrames > 0)
            {
                // Four bytes are needed for the command and length fields; a truncated header ends
                // parsing instead of reading past the array.
                if (argIndex + 4 > rc.raw_data.Length)
                {
                    break;
                }
                ushort nFrameCmd = (ushort)rn._m.DU.danteGet16bitInt(argIndex, rc.raw_data);
                argIndex += 2;
                nLen = (ushort)rn._m.DU.danteGet16bitInt(argIndex, rc.raw_data);
                argIndex += 2;
                // The count drops before the length check, but a rejected frame ends the loop
                // through break anyway.
                nFrames--;
                // Rejects a length below the 4-byte header, which would make the payload size
                // negative. It also rejects a payload that would run past raw_data or push the
                // ushort argIndex past its range and wrap it. Example: with argIndex 22 after the
                // header and nLen 10, the payload is bytes 22..27 and argIndex moves to 28.
                if (nLen < 4 || argIndex + (nLen - 4) > rc.raw_data.Length || argIndex + (nLen - 4) > ushort.MaxValue)
                {
                    break;
                }
                // A frame whose nLen is exactly 4 gets an empty payload, which is still dispatched
                // and announced.
                byte[] d = new byte[nLen - 4];
                Array.Copy(rc.raw_data, argIndex, d, 0, d.Length);
                argIndex += (ushort)(nLen - 4);

                // The same event-args object goes to both events. Both are raised after
                // _process_v2 has applied the frame, so listeners see the updated unit.
                rn_v2_EventArgs fe = new rn_v2_EventArgs(nFrameCmd, nLen, rn, d);
                _process_v2(nFrameCmd, nLen, rn, d);
                rn.OnRnPropUpdate(fe);
                rn.OnRnV2Received(fe);
            }
        }

        /// <summary>
        /// Frame commands not listed here change nothing in this method, though handleV2 still
        /// raises its events for them. 0x8104, 0x8106 and 0x8503 share the property-report parser,
        /// which receives the command value along with the payload.
        /// </summary>
        private static void _process_v2(ushort cur_frame_cmd, ushort cur_frame_len, RemoteUnit rn, byte[] d) {

            switch (cur_frame_cmd) {
                case 0x8309:// show v2 db_rx_mixer_report -- 0x8309, status report from VAD/Mixer setting commands

                    PacketBridge_ext_v2.v2_process_mixer_report(cur_frame_cmd, cur_frame_len, rn, d);
                    break;
                case 0x8800: // show rx_filter_report
                    PacketBridge_ext_v2.v2_process_filter_report(cur_frame_cmd, cur_frame_len, rn, d);
                    break;
                case 0x8104: // show symbol_property_report: dante lock, device id
                    PacketBridge_ext_v2.v2_process_property_report(cur_frame_cmd, cur_frame_len, rn, d);
                    break;
                case 0x8106: // show symbol_property_report: dante lock, device id
                    PacketBridge_ext_v2.v2_process_property_report(cur_frame_cmd, cur_frame_len, rn, d);
                    break;
                case 0x8503:
                    PacketBridge_ext_v2.v2_process_property_report(cur_frame_cmd, cur_frame_len, rn, d);
                    break;
            }

        }

        /// <summary>
        /// Maps a three-letter route tag to a character position in RemoteUnit.route: the M tags
        /// give 0..3 and the R tags 4..7, in the order listed. Any other tag gives -1. Example:
        /// "RLR" gives 6.
        /// </summary>
        public static int tag2idx(String tag)
        {
            int retval = -1;

            switch (tag)
            {
                case "MRR": retval = 0; break;
                case "MRL": retval = 1; break;
                case "MLR": retval = 2; break;
                case "MLL": retval = 3; break;

                case "RRR": retval = 4; break;
                case "RRL": retval = 5; break;
                case "RLR": retval = 6; break;
                case "RLL": retval = 7; break;

                default: retval = -1; break;
            }

            return retval;
        }

        /// <summary>
        /// Reads two-character numeric fields at positions 0, 3, 6 and so on. The count
        /// (length+1)/3 still includes a last field that has no trailing separator. Example:
        /// "10,20,30" has length 8, which gives 3 fields: 10, 20 and 30. A non-numeric field makes
        /// Convert throw.
        /// </summary>
        public static void updateSetLevelsAll(RemoteUnit rn, RNCommand rc)
        {
            int numLevels = (rc.data.Length + 1) / 3;

            rn._m.DU.clearUnitFlag(rn, (ulong)Unit_Status_Flags.LEVEL_IS_STALE);

            for (int i = 0; i < numLevels; i++)
            {
                rn._l[i] = Convert.ToInt16(rc.data.Substring(3 * i, 2));
            }

            rn.OnLevelUpdated(EventArgs.Empty);
        }

        /// <summary>
        /// Handles a "name=value" variable reply. A reply containing "Unknown" is taken as a
        /// rejection: if its third space-separated word is blVersion, the bootloader version
        /// becomes -1, and the bootloader event fires either way. Any other reply is used only when
        /// it splits on '=' into exactly two parts.
        /// </summary>
        public static void updateVarData (RemoteUnit rn, RNCommand rc)
        {
            rn.bt_legacy_protocol = 2;
            // A value that itself contains '=' splits into more than two parts, so that reply
            // raises no event.
            var cv_args = rc.data.Trim().Split('=');
            if (rc.data.Contains("Unknown"))
            {
                // A reply with fewer than three space-separated words makes this index throw.
                if (rc.data.Split(' ')[2] == "blVersion")
                {
                    rn._bl_version = -1;
                }
                rn.OnBootloaderUpdated(EventArgs.Empty);
                return;
            }
            if (cv_args.Length == 2)
            {
                EventArgs ea;
                if (cv_args[0] == "blVersion")
                {
                    byte[] ba = new byte[4];
                    // The ASCII hex text is converted into four bytes, which are then read back as
                    // one 32-bit integer.
                    rn._m.pic.ConvertAsciiToHex(cv_args[1], ba);
                    rn._bl_version = rn._m.DU.danteGet32bitInt(0, ba);
                    // This particular value is stored as -1, the same value an Unknown blVersion
                    // reply produces.
                    if (rn._bl_version == 0x00ff0000)
                    {
                        rn._bl_version = -1;
                    }
                    rn.OnBootloaderUpdated(EventArgs.Empty);
                }
                // blVersion replies raise both the bootloader event and this variable event; other
                // two-part replies raise only this one.
                ea = new rn_v1_var_EventArgs(cv_args[0], cv_args[1], rn);
                rn.OnVarUpdated(ea);
            }

        }

        /// <summary>
        /// Handles a single set-level echo. The first character is the index (0..9) and the rest is
        /// the level, so "3-12" stores -12 at index 3. It also resets _preset_active to 0, and
        /// raises both the level event and the preset event.
        /// </summary>
        public static void updateSetLevels(RemoteUnit rn, RNCommand rc)
        {
            rn._preset_active = 0;
            int idx = Convert.ToInt16(rc.data.Substring(0, 1));
            rn._m.DU.clearUnitFlag(rn, (ulong)Unit_Status_Flags.LEVEL_IS_STALE);
            rn._l[idx] = Convert.ToInt16(rc.data.Substring(1));
            rn.OnLevelUpdated(EventArgs.Empty);
            rn.OnPresetUpdated(EventArgs.Empty);
        }

        /// <summary>
        /// Parses a colon-separated capability reply on the dispatcher thread, because it uses the
        /// MainWindow and the display. Field 0 is a model or bootloader name and field 1 a version
        /// string. Field 2 holds channel counts at fixed positions, and the last non-empty field
        /// may hold an OC(...) mask. Replies under 6 characters are ignored. Any exception is
        /// printed to the console, and whatever was already stored stays.
        /// </summary>
        public static void updateCapabilities(RemoteUnit rn, RNCommand rc)
        {
            // BeginInvoke queues the work and returns at once, so the fields on rn change later,
            // on the dispatcher thread.
            Application.Current.Dispatcher.BeginInvoke((Action)(() =>
            {
                try
                {
                    // mw is null when no MainWindow is open; the exception that follows is caught
                    // below.
                    MainWindow mw = Application.Current.Windows.OfType<MainWindow>().FirstOrDefault();
                    if (rc.data.Length < 6)
                    {
                        return;
                    }

                    // RN_CAP_RECEIVED is set as soon as the length check passes, before any field
                    // is validated.
                    mw.DU.setUnitFlag(rn, (ulong)Unit_Status_Flags.RN_CAP_RECEIVED);

                    string[] qc_args = rc.data.Split(':');
                    // BT_FUNCTION is only ever set here, and only for the listed names.
                    if ((qc_args[0] == "D-BTN44") || (qc_args[0] == "DD-BTN44"
                        || (qc_args[0] == "D-BTN21") || (qc_args[0] == "EU-BTN21")))
                    {
                        mw.DU.setUnitFlag(rn, (ulong)Unit_Status_Flags.BT_FUNCTION);
                    }
                    // For these exact names the model and a fixed manufacturer string are stored
                    // and the display is refreshed; other names leave rn.model unchanged.
                    if (qc_args[0] == "D-NMC1" || qc_args[0] == "D-NLC1" ||
                        qc_args[0] == "D-NMC1-FACTORY" || qc_args[0] == "D-NLC1-FACTORY" ||
                        qc_args[0] == "D-NMC1R" || qc_args[0] == "D-NLC1R")
                    {
                        rn.model = qc_args[0];
                        rn.mfr = "ELRIVEL";
                        rn._m.updateDisplay(rn);
                        rn.OnModelUpdated(EventArgs.Empty); 
                    }

                    // A reply with no colon has no field 1, so this line throws into the catch
                    // after the flags above are already set. The version event fires only when the
                    // value differs.
                    if (rn.version != qc_args[1])
                    {
                        rn.version = qc_args[1];
                        rn.OnVersionUpdated(EventArgs.Empty);
                    }



                    // run_mode is reset to App on every reply. It switches to BL only when field 0
                    // equals one of the exact bootloader names below, each of which also sets
                    // _bl_string and a fixed _bl_version.
                    rn.run_mode = "App";
                    if (qc_args[0] == "H7XX-UTX-Bootloader V2") {
                        rn._bl_string = qc_args[0];
                        rn.run_mode = "BL";
                        // unchecked is needed because 0x80020001 exceeds int.MaxValue; the cast
                        // keeps the bit pattern, which gives a negative int.
                        rn._bl_version = unchecked((int)0x80020001);
                        rn.OnBootloaderUpdated(EventArgs.Empty);
                    }

                    if (qc_args[0] == "H743-UTX-BOOTLOADER") {
                        rn._bl_string = qc_args[0];
                        rn.run_mode = "BL";
                        rn._bl_version = 0x00010005;
                        rn.OnBootloaderUpdated(EventArgs.Empty);
                    }
                    if (qc_args[0] == "F4XX-UTX-Bootloader V2") {
                        rn._bl_string = qc_args[0];
                        rn.run_mode = "BL";
                        rn._bl_version = unchecked((int)0x80020001);
                        rn.OnBootloaderUpdated(EventArgs.Empty);
                    }

                    if (qc_args[0] == "D-BTN44BOOTLOADER") {
                        rn._bl_string = qc_args[0];
                        rn.run_mode = "BL";
                        rn._bl_version = -1;
                        rn.OnBootloaderUpdated(EventArgs.Empty);
                    }

                    // Without field 2, neither the channel counts nor outChansAvailable are
                    // touched.
                    if (qc_args.Length < 3)
                    {
                        return;
                    }

                    if (!String.IsNullOrEmpty(qc_args[2]))
                    {
                        // One specific model gets a fixed 4 in and 4 out. Otherwise characters 3
                        // and 5 of field 2 are each read as a single digit. Example: if those
                        // characters are '2' and '4', the unit gets 2 inputs and 4 outputs.
                        if (rn.model == "D-NVC4")
                        {
                            rn.inChans = 4;
                            rn.outChans = 4;
                        }
                        else
                        {
                            rn.inChans = Convert.ToUInt16(qc_args[2].Substring(3, 1));
                            rn.outChans = Convert.ToUInt16(qc_args[2].Substring(5, 1));
                        }
                    }

                    if (qc_args.Length < 3)
                    {
                        return;
                    }

                    // Picks the last field, stepping back one when a trailing colon left it empty.
                    int i = qc_args.Length - 1;
                    if (String.IsNullOrEmpty(qc_args[i]))
                    {
                        i--;
                    }
                    // The mask must come after field 2. Otherwise, and also when no "OC(" is
                    // present, the low four bits are set as the default.
                    if (i > 2)
                    {
                        if (qc_args[i].Contains("OC("))
                        {
                            int j = 0;
                            rn.outChansAvailable = 0;
                            // Reading starts at character 3 of the field, right after a leading
                            // "OC(", and sets bit j for each 'Y' until ')'. Example: "OC(YNYY)"
                            // sets bits 0, 2 and 3, which gives 0x0D. A field without ')' runs out
                            // of characters and throws into the catch.
                            while (qc_args[i].Substring(3 + j, 1) != ")")
                            {
                                if (qc_args[i].Substring(3 + j, 1) == "Y")
                                {
                                    rn.outChansAvailable = rn.outChansAvailable | (1 << j);
                                }
                                j++;
                            }
                        }
                        else
                        {
                            rn.outChansAvailable = 0x0f;
                        }
                    }
                    else
                    {
                        rn.outChansAvailable = 0x0f;
                    }

                    // updateDisplay runs again here, once the channel counts and mask are stored.
                    rn._m.updateDisplay(rn);

                }
                catch (Exception e)
                {
                    Console.WriteLine(e.Message);
                }
            }));
        }


        /// <summary>
        /// Reads six-character records. In each record the three characters after a three-character
        /// prefix are taken as a signed level, and any remainder under six characters is ignored.
        /// Example: 12 characters give levels from positions 3..5 and 9..11, stored at indices 0
        /// and 1.
        /// </summary>
        public static void updateQueryLevels(RemoteUnit rn, RNCommand rc)
        {
            int idx;
            int numLevels = rc.data.Length / 6;

            rn._m.DU.clearUnitFlag(rn, (ulong)Unit_Status_Flags.LEVEL_IS_STALE);
            for (idx = 0; idx < numLevels; idx++)
            {
                rn._l[idx] = Convert.ToInt16(rc.data.Substring(3 + 6 * idx, 3));
            }
            rn.OnLevelUpdated(EventArgs.Empty);

        }
        /// <summary>
        /// The whole payload must be an integer string, or Convert throws. The value is stored in
        /// slot 0 and announced through the level event.
        /// </summary>
        public static void updateMeters(RemoteUnit rn, RNCommand rc)
        {
            int val = Convert.ToInt32(rc.data);
            rn._meter[0] = val;

            rn.OnLevelUpdated(EventArgs.Empty);
        }

        /// <summary>
        /// The first character picks the output row, and the records begin at position 2 with the
        /// same six-character layout as updateQueryLevels. Any parse or index error is swallowed:
        /// entries written before the error stay, and no event fires.
        /// </summary>
        public static void updateQueryMixLevels(RemoteUnit rn, RNCommand rc)
        {
            int idx;
            try
            {
                int vout_idx = Convert.ToInt16(rc.data.Substring(0, 1));
                string cmd_resp = rc.data.Substring(2);
                int numLevels = cmd_resp.Length / 6;

                rn._m.DU.clearUnitFlag(rn, (ulong)Unit_Status_Flags.LEVEL_IS_STALE);
                for (idx = 0; idx < numLevels; idx++)
                {
                    rn._mix[vout_idx, idx] = Convert.ToInt16(cmd_resp.Substring(3 + 6 * idx, 3));
                }
                rn.OnMixerLevelUpdated(EventArgs.Empty);

            }
            catch (Exception)
            {

            }
        }
        /// <summary>
        /// Three-character records, each holding one digit at offset 2, stored minus one. Example:
        /// six characters with '3' at index 2 and '2' at index 5 store 2 and 1. updateSetGains
        /// stores its value without this offset.
        /// </summary>
        public static void updateQueryGains(RemoteUnit rn, RNCommand rc)
        {
            int idx;
            int numGains = rc.data.Length / 3;

            for (idx = 0; idx < numGains; idx++)
            {
                rn._g[idx] = Convert.ToInt16(rc.data.Substring(2 + 3 * idx, 1)) - 1;
            }
            rn.OnGainsUpdated(EventArgs.Empty);
        }
        /// <summary>
        /// Same three-character layout as updateQueryGains, but the digit is stored unchanged.
        /// </summary>
        public static void updateOutAttens(RemoteUnit rn, RNCommand rc)
        {

            int idx;
            int numOutAtt = rc.data.Length / 3;

            for (idx = 0; idx < numOutAtt; idx++)
            {
                rn._oa[idx] = Convert.ToInt16(rc.data.Substring(3 * idx + 2, 1));
            }
            rn.OnOutAttensUpdated(EventArgs.Empty);
        }
        /// <summary>
        /// Same three-character layout, and the digit is stored unchanged.
        /// </summary>
        public static void updateQueryPhantoms(RemoteUnit rn, RNCommand rc)
        {
            int idx;
            int numPhantoms = rc.data.Length / 3;

            for (idx = 0; idx < numPhantoms; idx++)
            {
                rn._p[idx] = Convert.ToInt16(rc.data.Substring(2 + 3 * idx, 1));
            }
            rn.OnPhantomsUpdated(EventArgs.Empty);
        }
        /// <summary>
        /// Copies data_len - 1 bytes from the start of raw_data to the start of prop_data.
        /// prop_data must already be at least that long, or Array.Copy throws.
        /// </summary>
        public static void updatePropData(RemoteUnit rn, RNCommand rc)
        {
            Array.Copy(rc.raw_data, rn.prop_data, rc.data_len - 1);
            rn.OnPropsUpdated(EventArgs.Empty);
        }

        /// <summary>
        /// The first character is the index (0..9) and the rest is the gain, stored as given.
        /// </summary>
        public static void updateSetGains(RemoteUnit rn, RNCommand rc)
        {
            int idx = Convert.ToInt16(rc.data.Substring(0, 1));
            rn._g[idx] = Convert.ToInt16(rc.data.Substring(1));
            rn.OnGainsUpdated(EventArgs.Empty);
        }
        /// <summary>
        /// The first character is the index (0..9) and the rest is the value, stored as given.
        /// </summary>
        public static void updateSetPhantoms(RemoteUnit rn, RNCommand rc)
        {
            int idx = Convert.ToInt16(rc.data.Substring(0, 1));
            rn._p[idx] = Convert.ToInt16(rc.data.Substring(1));
            rn.OnPhantomsUpdated(EventArgs.Empty);
        }

        /// <summary>
        /// Takes the bytes from index 1 up to, but not including, the first '}' as UTF-8 text, and
        /// publishes it as a playPosition variable. Example: "{1234}" gives "1234". With no '}',
        /// the scan runs off the array and throws.
        /// </summary>
        public static void updateBTPlayStat(RemoteUnit rn, RNCommand rc)
        {
            int i = 1;
            int j = 1;

            while (rc.raw_data[j] != '}')
                j++;

            byte[] ba_pos = new byte[j - i];
            Array.Copy(rc.raw_data, 1, ba_pos, 0, (j - i));

            string s = Encoding.UTF8.GetString(ba_pos);
            EventArgs ea = new rn_v1_var_EventArgs("playPosition", s, rn);
            rn.OnVarUpdated(ea);

        }

        /// <summary>
        /// Scans to the first zero byte, decodes bytes 1..i-1 as UTF-8 and drops the last
        /// character. Example: "&lt;ABC&gt;" followed by 0 gives i = 5, the text "ABC&gt;", and the
        /// artist "ABC". A one-character result leaves media_artist unchanged, but the event still
        /// fires. A zero in the first byte makes the array size negative, which throws.
        /// </summary>
        public static void updateBTArtist(RemoteUnit rn, RNCommand rc)
        {
            int i = 0;

            while (rc.raw_data[i] != 0)
                i++;

            byte[] ba_artist = new byte[i - 1]; // omit 0 from data, trim closing bracket
            Array.Copy(rc.raw_data, 1, ba_artist, 0, (i - 1));

            string s = Encoding.UTF8.GetString(ba_artist);
            if (s.Length > 1)
            {
                rn.media_artist = s.Substring(0, s.Length - 1); // remove closing angle bracket
            }
            rn.OnMediaUpdated(EventArgs.Empty);

        }

        /// <summary>
        /// Same layout as updateBTArtist, but any non-empty result is trimmed, so a single
        /// character gives an empty title.
        /// </summary>
        public static void updateBTTitle(RemoteUnit rn, RNCommand rc)
        {
            int i = 0;

            while (rc.raw_data[i] != 0)
                i++;

            byte[] ba_title = new byte[i - 1];
            Array.Copy(rc.raw_data, 1, ba_title, 0, (i - 1));

            string s = Encoding.UTF8.GetString(ba_title);
            if (s.Length > 0)
            {
                rn.media_title = s.Substring(0, s.Length - 1);
            }
            rn.OnMediaUpdated(EventArgs.Empty);
        }

        /// <summary>
        /// Strips the first and last characters of rc.data. The pairing state becomes 2 when a name
        /// remains and 0 when it is empty. A payload shorter than two characters makes Substring
        /// throw.
        /// </summary>
        public static void updateBTPeername(RemoteUnit rn, RNCommand rc)
        {
            rn.bt_peer_name = rc.data.Substring(1, rc.data.Length - 2);
            rn.bt_pairing_state = 2;

            if (rn.bt_peer_name.Length > 0)
            {
                rn.bt_pairing_state = 2;
            }
            else
            {
                rn.bt_pairing_state = 0;
            }
            rn.OnMediaUpdated(EventArgs.Empty);
        }

        /// <summary>
        /// Byte 0 of raw_data selects which setting byte 1 holds. Codes 1 to 3 are stored and also
        /// published as two-digit hex, so 10 becomes "0A". Codes 16, 17 and 48 are stored without
        /// an event, and code 254 carries a UTF-8 name in the bytes after the selector. Other codes
        /// change nothing.
        /// </summary>
        public static void updateBTDeviceState(RemoteUnit rn, RNCommand rc)
        {

            EventArgs ea;
            String t_val = "";
            switch (rc.raw_data[0])
            {
                case 1:
                    {
                        t_val = rc.raw_data[1].ToString("X2");
                        ea = new rn_v1_var_EventArgs("ledDIM", t_val, rn);
                        rn.bt_led_dim_val = rc.raw_data[1];
                        rn.OnVarUpdated(ea);
                        break;
                    }
                case 2:
                    {
                        t_val = rc.raw_data[1].ToString("X2");
                        ea = new rn_v1_var_EventArgs("ledTO", t_val, rn);
                        rn.bt_led_dim_timeout = rc.raw_data[1];
                        rn.OnVarUpdated(ea);
                        break;
                    }
                case 3:
                    {
                        t_val = rc.raw_data[1].ToString("X2");
                        ea = new rn_v1_var_EventArgs("pairTO", t_val, rn);
                        rn.bt_pair_timeout = rc.raw_data[1];
                        rn.OnVarUpdated(ea);
                        break;
                    }
                case 16:
                    {
                        // MCU requires trimming of sample rate from USB_AUDIO_OUT_FREQ_REG
                        rn.mcu_audio_sample_rate = rc.raw_data[1];
                        break;
                    }
                case 17:
                    {
                        rn.mcu_audio_mix_chan_1_2 = rc.raw_data[1];
                        break;
                    }
                case 48:
                    {
                        rn.bt_pair_btn_disable = rc.raw_data[1];
                        break;
                    }
                case 254: // bt device name
                    {
                        byte[] ba_name = new byte[rc.data_len];
                        Array.Copy(rc.raw_data, 1, ba_name, 0, rc.data_len - 1);
                        rn.bt_device_name = Encoding.UTF8.GetString(ba_name);
                        ea = new rn_v1_var_EventArgs("btName", rn.bt_device_name, rn);
                        rn.OnVarUpdated(ea);

                        break;
                    }
            }
        }

        /// <summary>
        /// A PAIR reply sets state 1. updateBTPeername later sets 2 or 0, and updateBTStatus can
        /// reset it to 0.
        /// </summary>
        public static void updateBTPairing(RemoteUnit rn, RNCommand rc)
        {
            rn.bt_pairing_state = 1;
            rn.OnMediaUpdated(EventArgs.Empty);
        }


        /// <summary>
        /// Returns at once when rc.command is -1. Otherwise the first character of rc.data, taken
        /// as an ASCII byte, selects the status kind, and the later characters hold its value.
        /// </summary>
        public static void updateBTStatus(RemoteUnit rn, RNCommand rc)
        {
            if (rc.command == -1) {
                return;
            }

            EventArgs ea;
            String t_val = "";
            // rc.data must be non-empty, or bArr[0] throws. Characters outside ASCII become '?' in
            // bArr.
            byte[] bArr = System.Text.Encoding.ASCII.GetBytes(rc.data);
            byte b = bArr[0];
            switch (b)
            {
                case 1:
                case 7:
                    {
                        b = bArr[1];
                        // For kinds 1 and 7, a value of 0 or 2 clears the pairing state, artist
                        // and title; the media event fires either way.
                        if (b == 0 || b == 2) {
                            rn.bt_pairing_state = 0;
                            rn.media_artist = "";
                            rn.media_title = "";
                        }
                        rn.OnMediaUpdated(EventArgs.Empty);
                        break;
                    }
                case 4: // linkback enabled
                    {
                        t_val = rc.raw_data[1].ToString("X2");
                        ea = new rn_v1_var_EventArgs("linkback", t_val, rn);
                        // Any nonzero value enables the flag.
                        rn.bt_link_back_enable = ((bArr[1] == 0) ? false : true);
                        rn.OnVarUpdated(ea);
                        break;
                    }
                case 6: // pin pair mode enabled
                    {
                        t_val = rc.raw_data[1].ToString("X2");
                        ea = new rn_v1_var_EventArgs("pairMode", t_val, rn);
                        rn.bt_pin_pair_enable = ((bArr[1] == 0) ? false : true);
                        rn.OnVarUpdated(ea);
                        break;
                    }
                case 48:
                    {
                        // Kind 48 reads the sixth character, and '1' means playing. Data shorter
                        // than six characters throws.
                        rn.bt_playing = ((bArr[5] == '1') ? true : false);
                        rn.OnMediaUpdated(EventArgs.Empty);
                        break;
                    }


                    // 2/3 are connect/disconnect responses
                case 2:
                // Kinds 2, 3 and 5, like any unlisted kind, change nothing.
                case 3:
                case 5:
                    break;
            }
        }

        public static void updatePreIndex (RemoteUnit rn, RNCommand rc)
        {
            // The whole payload is the preset index; a non-numeric payload throws in Convert.
            int idx = Convert.ToInt16(rc.data);
            rn._preset_active = idx;
            rn.OnPresetUpdated(EventArgs.Empty);
        }

        public static void updateVADReleaseRamp (RemoteUnit rn, RNCommand rc)
        {
            // The whole payload is parsed as the ramp value before the VAD event.
            int v = Convert.ToInt16(rc.data);
            rn._releaseRamp = v;
            rn.OnVADUpdated(EventArgs.Empty);
        }

        public static void updateVADState(RemoteUnit rn, RNCommand rc)
        {
            // The whole payload becomes vad_state; a non-numeric payload throws.
            int v = Convert.ToInt16(rc.data);
            rn.vad_state = v;
            rn.OnVADUpdated(EventArgs.Empty);
        }

        public static void updateVADFilter(RemoteUnit rn, RNCommand rc)
        {
            // Only the first input-filter entry is set, from the whole payload.
            int v = Convert.ToInt16(rc.data);
            rn._inFilters[0] = v;
            rn.OnInputFilterUpdated(EventArgs.Empty);
        }

        /// <summary>
        /// The first three characters are a route tag and the fourth is the new value; tag2idx
        /// gives the position in rn.route, and only that character is replaced. Example: route
        /// "00000000" and data "RLR1" give index 6 and "00000010". An unknown tag gives -1, which
        /// makes Substring throw. That exception, like a short payload, is swallowed, and no event
        /// fires.
        /// </summary>
        public static void updateSetRoute(RemoteUnit rn, RNCommand rc)
        {
            try
            {
                string tag = rc.data.Substring(0, 3);
                string val = rc.data.Substring(3, 1);

                int idx = PacketBridge_ext.tag2idx(tag);
                rn.route = rn.route.Substring(0, idx) + val + rn.route.Substring(idx + 1);
                rn.OnRouteUpdated(EventArgs.Empty);

            }
            catch (Exception)
            {

            }
        }

        public static void updateQueryRoute(RemoteUnit rn, RNCommand rc)
        {
            // The whole payload replaces rn.route. updateSetRoute edits it by position, so edits
            // at index 7 need at least eight characters here.
            rn.route = rc.data;
            rn.OnRouteUpdated(EventArgs.Empty);
        }
        

        /// <summary>
        /// Same six-character record layout as updateQueryLevels, but writes row 5 of _pre_out_lv
        /// and raises the preset event.
        /// </summary>
        private static void updateVOutOverrideLevels(RemoteUnit rn, RNCommand rc)
        {
            int idx;
            int numLevels = rc.data.Length / 6;

            rn._m.DU.clearUnitFlag(rn, (ulong)Unit_Status_Flags.LEVEL_IS_STALE);
            for (idx = 0; idx < numLevels; idx++)
            {
                rn._pre_out_lv[5, idx] = Convert.ToInt16(rc.data.Substring(3 + 6 * idx, 3));
            }
            rn.OnPresetUpdated(EventArgs.Empty);
        }

        private static void updateVADThreshold (RemoteUnit rn, RNCommand rc)
        {
            // Only the first two characters are parsed; a one-character payload throws.
            int v = Convert.ToInt16(rc.data.Substring(0, 2));
            rn.vad_energy_thresh = v;
            rn.OnVADUpdated(EventArgs.Empty);
        }
        private static void updateVADReleaseTime (RemoteUnit rn, RNCommand rc)
        {
            // The whole payload is parsed, so trailing text makes Convert throw.
            int v = Convert.ToInt16(rc.data);
            rn.vad_release_time = v;
            rn.OnVADUpdated(EventArgs.Empty);
        }
        private static void updateVADPriorityChan(RemoteUnit rn, RNCommand rc)
        {
            // Only the first character is parsed, so the channel is a single digit.
            int v = Convert.ToInt16(rc.data.Substring(0, 1));
            rn.vad_priority_chan = v;
            rn.OnVADUpdated(EventArgs.Empty);
        }
        private static void updateVADMXOverride(RemoteUnit rn, RNCommand rc)
        {
            // The payload string is stored in slot 5 as-is, without parsing.
            rn._pre_mx_en[5] = rc.data;
            rn.OnVADUpdated(EventArgs.Empty);
        }
        private static void updateVADOutOverride(RemoteUnit rn, RNCommand rc)
        {
            // The payload string is stored in slot 5 as-is, without parsing.
            rn._pre_out_en[5] = rc.data;
            rn.OnVADUpdated(EventArgs.Empty);
        }
        /// <summary>
        /// The first character picks the output, and the records begin at position 1, one earlier
        /// than in updateQueryMixLevels. Levels are written into slot 5 of _pre_mx_level. There is
        /// no try here, so malformed data throws out of the method.
        /// </summary>
        private static void updateVADMXLevels (RemoteUnit rn, RNCommand rc)
        {
            int idx;
            int vout_idx = Convert.ToInt16(rc.data.Substring(0, 1));
            string cmd_resp = rc.data.Substring(1);
            int numLevels = cmd_resp.Length / 6;

            for (idx = 0; idx < numLevels; idx++)
            {
                rn._pre_mx_level[5, vout_idx, idx] = Convert.ToInt16(cmd_resp.Substring(3 + 6 * idx, 3));
            }
            rn.OnVADUpdated(EventArgs.Empty);
        }
        /// <summary>
        /// Empty handler: tokens registered with it are accepted without changing any state.
        /// </summary>
        private static void ackcm (RemoteUnit rn, RNCommand rc)
        {

        }

        private static void ackqml (RemoteUnit rn, RNCommand rc)
        {
            Console.WriteLine("ack qml");
        }

        /// <summary>
        /// Sets nak_v2 to 1 only when rc.command is 0; handleV2 resets it to 0 on the next V2
        /// reply.
        /// </summary>
        private static void v2_nak (RemoteUnit rn, RNCommand rc)
        {
            if (rc.command == 0)
            {
                rn.nak_v2 = 1;
            }
        }
        /// <summary>
        /// Same logic as v2_nak; this one is registered for the NAK token.
        /// </summary>
        private static void killnak (RemoteUnit rn, RNCommand rc)
        {
            if (rc.command == 0)
            {
                rn.nak_v2 = 1;
            }
        }
    }
}
