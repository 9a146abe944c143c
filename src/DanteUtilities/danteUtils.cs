/*
 * Decodes Dante control replies for a RemoteUnit and builds outgoing routing commands.
 * danteProcessResponse reads a big-endian command id at bytes 6-7 and sends the reply to a parser.
 * Each parser follows 16-bit offsets inside the reply to NUL-terminated strings, writes names,
 * routes or versions onto the unit, and raises the unit's update event. The get and set helpers
 * swap bytes around BitConverter so integers travel big-endian. Routing commands are assembled as
 * byte arrays and queued on the main window's dispatcher for port 4440. A 64-bit mask on each unit
 * records which replies have arrived.
 */
using System;
using System.Linq;
using System.Text;
using System.Windows;
using System.Runtime.CompilerServices;
using System.Windows.Threading;

namespace DanteUtilities
{
    using WpfApp3;

    /// <summary>
    /// Holds no fields, so every method works only on its arguments and the unit passed in.
    /// </summary>
    public class danteUtils
    {

        /// <summary>
        /// ORs the mask in, and bits that are already set stay set; r must not be null, unlike in
        /// checkUnitFlag.
        /// </summary>
        public void setUnitFlag(WpfApp3.RemoteUnit r, ulong flagMask)
        {
            r.flags = r.flags | flagMask;
        }

        public bool checkUnitFlag(WpfApp3.RemoteUnit r, ulong flagMask)
        {
            if (r != null)
            {
                // True only when every bit of the mask is set: mask 0x6 against flags 0x2 gives
                // false, and mask 0 gives true for any non-null unit.
                if ((r.flags & flagMask) == flagMask)
                {
                    return true;
                }
                else
                    return false;
            }
            else
                return false;
        }

        public void clearUnitFlag(WpfApp3.RemoteUnit r, ulong flagMask)
        {
            ulong compare = UInt64.MaxValue;
            // Gives the complement of the mask, e.g. mask 0x4 becomes ...FFFB, so the AND below
            // clears bit 2 and keeps all others.
            compare = compare & ~flagMask;
            r.flags = r.flags & compare;
        }

        /// <summary>
        /// Compares len bytes from each start offset and stops at the first mismatch; len 0 returns
        /// true, and no bounds check is made, so a range past either array throws.
        /// </summary>
        public bool byteCompare(byte[] a, int start_a, byte[] b, int start_b, int len)
        {
            bool rvb = true;
            for (int i = 0; i < len; i++)
            {
                if (a[i + start_a] != b[i + start_b])
                {
                    return false;
                }
            }
            return rvb;
        }

        private bool hasBytes(byte[] message, int pos, int len)
        {
            // True only when the span [pos, pos+len) lies inside the message; the parsers call it
            // before indexing so a short reply is ignored instead of throwing.
            return message != null && pos >= 0 && len >= 0 && pos + len <= message.Length;
        }

        public bool byteCompare(byte[] a, byte[] b, int len)
        {
            bool rvb = true;
            for (int i = 0; i < len; i++)
            {
                if (a[i] != b[i])
                {
                    return false;
                }
            }
            return rvb;
        }

        // **********************dante commands***************************

        public void danteProcessResponse(WpfApp3.RemoteUnit rn, byte[] msg)
        {
            byte[] mybytes = new byte[2];
            int cmd;

            // The reply needs at least 8 bytes to hold the command id.
            if (!hasBytes(msg, 6, 2))
                return;

            // command id is bytes [6] and [7]
            mybytes[0] = msg[7];
            mybytes[1] = msg[6];
            // Swapping the bytes reads the id big-endian, e.g. msg[6]=0x30 and msg[7]=0x00 give
            // 0x3000 and select the receiver parser.
            cmd = BitConverter.ToInt16(mybytes, 0);

            switch (cmd)
            {
                case 0x1003:   // unit 1003 needed for ultimo
                    danteGetDeviceName(rn, msg);
                    break;
                case 0x2000:  // Tx Get Channel Names
                    danteGetDeviceTransmitters(msg, rn);
                    break;
                case 0x3000: // RX Get channel names command
                    danteGetDeviceReceivers(msg, rn);
                    break;
                // Set-route and clear-route replies share one handler, which asks the unit for its
                // receiver list again.
                case 0x3010:  // set dante routing response
                case 0x3014:  // clear dante routing channel response
                    danteClearDanteRoutingChannelResponse(msg, rn);
                    break;
                // Replies with any other id are dropped without touching the unit.
                default:
                    break;
            }
        }

        public void danteRXChannelChange(RemoteUnit rn, byte[] msg)
        {
            rn.OnDanteRxUpdated(EventArgs.Empty);
        }
        /// <summary>
        /// A route was set or cleared: ask the unit's receivers again, whose reply raises routeUpdated
        /// </summary>
        public void danteClearDanteRoutingChannelResponse(byte[] msg, WpfApp3.RemoteUnit rn)
        {
            rn._m.sendBytes2Unit(rn.ip, 4440, danteMessages.CMD_REQUEST_RECEIVERS);
        }

        public void getManufVersions(WpfApp3.RemoteUnit rn, byte[] msg)
        {
            string man;
            string mod;
            string boot;

            // Manufacturer and model are NUL-terminated strings at fixed offsets; a reply that
            // ends early yields a shortened or empty string rather than an error.
            man = danteGetString(76, msg);
            mod = danteGetString(204, msg);
            // Falls back to the four-byte version field at 332 when no string is present at 336.
            if (String.IsNullOrEmpty(danteGetString(336, msg)) && hasBytes(msg, 332, 4))
            {
                boot = dante8816toString(332, msg);
            }
            else
            {
                boot = danteGetString(336, msg);
            }
            rn.model = mod;
            rn.mfr = man;
        }

        public void getDanteVersions(WpfApp3.RemoteUnit rn, byte[] msg)
        {
            string dantefw;
            string dantehw;
            string danteboot;
            string dantemodel;

            // The numeric reads below need bytes 32 through 75; the model string at 88 tolerates a
            // shorter reply.
            if (!hasBytes(msg, 32, 44))
                return;

            dantefw = dante8816toString(32, msg) + "." + this.danteGet32toString(64, msg);
            dantehw = dante8816toString(36, msg) + "." + this.danteGet32toString(68, msg);
            danteboot = dante8816toString(72, msg);
            dantemodel = danteGetString(88, msg);

            rn.dantefw = dantefw;
            rn.dantehw = dantehw;
            rn.danteboot = danteboot;
            rn.dantemodel = dantemodel;
        }

        public void danteSetBlock(int pos, byte[] message, byte val, int len)
        {
            // Fills the whole block or, if it would run past the end, writes nothing.
            if ((pos + len) <= message.Length)
            {
                for (int i = pos; i < pos + len; i++)
                {
                    message[i] = val;
                }
            }
        }

        public int danteSetByte(int pos, byte[] message, byte val)
        {
            message[pos] = val;
            return 0;
        }

        public byte danteGetByte(int pos, byte[] message)
        {
            return message[pos];
        }

        public int danteSet32bitInt(int pos, byte[] message, uint val)
        {
            // On a little-endian host GetBytes puts the low byte first, so reversing writes
            // big-endian: 0x01020304 becomes 01 02 03 04 at pos.
            byte[] mybytes = BitConverter.GetBytes(val);
            message[pos] = mybytes[3];
            message[pos + 1] = mybytes[2];
            message[pos + 2] = mybytes[1];
            message[pos + 3] = mybytes[0];
            return 0;
        }
        public int danteSetFloat(int pos, byte[] message, float val)
        {
            // Writes the float in BitConverter's own byte order, with no swap.
            byte[] mybytes = BitConverter.GetBytes(val);
            message[pos] = mybytes[0];
            message[pos + 1] = mybytes[1];
            message[pos + 2] = mybytes[2];
            message[pos + 3] = mybytes[3];
            return 0;
        }
        public int danteSet16bitInt(int pos, byte[] message, UInt16 val)
        {
            // Big-endian: 0x1234 puts 0x12 at pos and 0x34 at pos+1.
            byte[] mybytes = BitConverter.GetBytes(val);
            message[pos + 1] = mybytes[0];
            message[pos] = mybytes[1];
            return 0;
        }

        public int danteGet32bitInt(int pos, byte[] message)
        {
            // Reads big-endian as a signed value, so FF FF FF FF gives -1.
            byte[] mybytes = { message[pos + 3], message[pos + 2], message[pos + 1], message[pos] };
            return BitConverter.ToInt32(mybytes, 0);
        }
        public float danteGetFloat(int pos, byte[] message)
        {
            // Reads four bytes at pos in host order, without the reversal the integer readers
            // apply.
            return BitConverter.ToSingle(message, pos);
        }

        public int danteGet16bitInt(int pos, byte[] message)
        {
            // Reads big-endian as unsigned, so results range from 0 to 65535.
            byte[] mybytes = { message[pos + 1], message[pos] };
            return BitConverter.ToUInt16(mybytes, 0);
        }

        public int danteSetString(int pos, byte[] message, byte[] val)
        {
            // Copies val exactly and adds no terminator; Buffer.BlockCopy throws if val does not
            // fit after pos.
            Buffer.BlockCopy(val, 0, message, pos, val.Length);
            return 0;
        }

        public string danteGetString(int pos, byte[] message)
        {
            StringBuilder sb = new StringBuilder();
            bool rvb = false;
            // Reads from pos until a zero byte or the end of the array; each byte becomes the char
            // with the same code, and a pos at or past the end gives "".
            while (!rvb)
            {
                if (pos < message.Length)
                {
                    if (message[pos] == 0)
                    {
                        rvb = true;
                    }
                    else
                    {
                        sb.Append(Convert.ToChar(message[pos]).ToString());
                        pos++;
                    }
                }
                else
                {
                    rvb = true;
                }
            }
            return sb.ToString();
        }
        public string danteGet32toString(int pos, byte[] message)
        {
            byte[] mybytes = { message[pos], message[pos + 1], message[pos + 2], message[pos + 3] };
            // The reversal reads the four bytes big-endian and returns the signed value in
            // decimal.
            Array.Reverse(mybytes);
            return BitConverter.ToInt32(mybytes, 0).ToString();
        }
        public string dante8816toString(int pos, byte[] message)
        {
            int x, y;
            int z;
            byte[] mybytes = new byte[2];
            x = message[pos];
            y = message[pos + 1];
            mybytes[0] = message[pos + 3];
            mybytes[1] = message[pos + 2];
            z = BitConverter.ToUInt16(mybytes, 0);
            // Major and minor are single bytes and the third part is big-endian 16-bit: 01 02 00
            // 0A gives "1.2.10".
            return x.ToString() + "." + y.ToString() + "." + z.ToString();
        }

        public void danteGetDeviceName(WpfApp3.RemoteUnit rn, byte[] message)
        {
            int user_pos;
            int dev_pos1;
            int dev_pos2;
            string name1;
            string name2;

            if (!hasBytes(message, 13, 1) || !hasBytes(message, 16, 2))
                return;

            // Byte 13 holds the offset of a table whose 16-bit entries at +2 and +4 point at name
            // strings.
            user_pos = message[13];
            if (!hasBytes(message, user_pos + 2, 4))
                return;
            dev_pos1 = danteGet16bitInt(user_pos + 2, message);
            name1 = danteGetString(dev_pos1, message);
            dev_pos2 = danteGet16bitInt(user_pos + 4, message);
            name2 = danteGetString(dev_pos2, message);
            rn.userSuppliedName = name1;
            // The flag is set only once the name has been stored, so checkUnitFlag sees it after a
            // complete parse.
            setUnitFlag(rn, RNAudioProperties.UNITFLAG_DANTENAME_RECEIVED);
            // Bytes 16-17 give the offset of the model string.
            dev_pos1 = danteGet16bitInt(16, message);
            rn.dantemodel = danteGetString(dev_pos1, message);
        }

        public void danteGetDeviceTransmitters(byte[] message, WpfApp3.RemoteUnit r)
        {
            int numTx;      // number of information blocks in message
            int blockstart; // start of first channel info block
            int blocklen;   // length of each channel info block
            int i;
            int pos;
            string name;
            int tmp;

            if (!hasBytes(message, 11, 1))
                return;

            numTx = message[11];                    // num channels in message at byte 11
            blockstart = 18;                             // start of channel info block - first at 18
            blocklen = 8;                                // each channel info block is 8 bytes long
            // Clamped to the unit's name slots so a reply listing more channels than the unit
            // holds cannot overrun inNames.
            numTx = Math.Min(numTx, r.inNames.Count());
            for (i = 0; i < numTx; i++)
            {
                // Blocks are 8 bytes from 18, so channel 2 (i=2) starts at 34, and its first two
                // bytes give the offset of its name.
                pos = blockstart + (i * blocklen);
                if (!hasBytes(message, pos, 2))
                    break;
                tmp = danteGet16bitInt(pos, message);                      // pos for transmitter name index
                name = danteGetString(tmp, message);                       // pos for transmitter name
                r.inNames[i] = name;
            }
            // Raised even when no channel was parsed.
            r.OnDanteTxUpdated(EventArgs.Empty);
        }


        public void danteGetDeviceReceivers(byte[] message, WpfApp3.RemoteUnit r)
        {
            int poffset = 13;   // first channel parameter block (in message)
            int psize = 10 + 4 + 6;  // size of channel parameter block
            int pos;            // position of block within message
            int numRx;          // number of receivers
            int i;              // index var
            int dst;            // position of params within channel block
            int src;            // position of src channel name within message
            byte rxCount;
            int len = 5;
            int srcUnit = 7;

            // A 16-byte reply carries no channel blocks and returns without raising the route
            // event.
            if (message.Length == 16)
                return;         // empty response  - 12308 returns empty sometimes

            if (!hasBytes(message, 11, 1))
                return;

            rxCount = message[11]; // offset only works if no error
            numRx = rxCount;       // num of params in message
            // inChans keeps the full count from the reply, before clamping to the unit's arrays.
            r.inChans = rxCount;   // number of RX channels on device

            numRx = Math.Min(numRx, Math.Min(r.outNames.Count(), r.receiverMaps.Count()));
            for (i = 0; i < numRx; i++)
            {
                pos = poffset + i * psize;
                // Needs bytes pos+5 to pos+10, which hold the three 16-bit offsets read below.
                if (!hasBytes(message, pos + len, 6))
                    break;
                // The channel's own name offset is at +9; block 1 starts at 33, so it is read from
                // 42.
                dst = pos + 9;
                src = danteGet16bitInt(dst, message);
                r.outNames[i] = danteGetString(src, message);

                dst = poffset + i * psize + len;
                src = danteGet16bitInt(dst, message);
                // A zero offset means no source channel, stored as "".
                if (src > 0)
                {
                    r.receiverMaps[i] = danteGetString(src, message);
                }
                else
                {
                    r.receiverMaps[i] = "";
                }

                dst = poffset + i * psize + srcUnit;
                src = danteGet16bitInt(dst, message);
                // A non-zero device offset yields "channel@device"; with no channel but a device
                // it yields "@device".
                if (src > 0)
                {
                    r.receiverMaps[i] = r.receiverMaps[i] + "@" + danteGetString(src, message);
                }
            }
            
            // Raised even if the loop stopped early on a short reply.
            r.OnRouteUpdated(EventArgs.Empty);
        }

        public void danteClearDanteRouting(string destIP, int chanid)
        {
            //                                                    CHANID        
            byte[] clear_packet = { 0x27, 0x29, 0x00, 0x10, 0x00, 0xa2, 0x30, 20, 0x00, 0x00, 0x00, 0x01, 0x00, 0x00, 0x00, 0x00 };
            // Only the low 16 bits of chanid are used, written big-endian to bytes 14-15: chanid 3
            // gives 00 03.
            byte[] chan_array = BitConverter.GetBytes(chanid);
            clear_packet[15] = chan_array[0];
            clear_packet[14] = chan_array[1];
            // The send is queued on the window's dispatcher, so it may run after this method
            // returns.
            MainWindow w = Application.Current.Windows.OfType<MainWindow>().FirstOrDefault();
            w.Dispatcher.BeginInvoke((Action)(() => { w.sendBytes2Unit(destIP, 4440, clear_packet); }));
        }

        public void danteSetRouting(string destIP, string destChan, string srcUnit, string srcChannel)
        {
            byte[] hdr = { 0x27, 0x29, 0x00, 0x42, 0x01, 0xa2, 0x30, 0x10, 0x00, 0x00, 0x01, 0x01 };
            byte[] flag = { 0x00, 0x20 };
            byte[] str_len = new byte[2];
            byte[] str_hdr = new byte[14];

            // Each string gets one extra zero byte as its terminator; ASCII encoding gives one
            // byte per char, so Length fits.
            byte[] str_srcChannel = new byte[srcChannel.Length + 1];
            byte[] str_srcDevice = new byte[srcUnit.Length + 1];
            Buffer.BlockCopy(Encoding.ASCII.GetBytes(srcChannel), 0, str_srcChannel, 0, srcChannel.Length);
            Buffer.BlockCopy(Encoding.ASCII.GetBytes(srcUnit), 0, str_srcDevice, 0, srcUnit.Length);
            // destChan must parse as an integer; it is cut to 16 bits and written big-endian.
            byte[] ch = BitConverter.GetBytes((Int16)Convert.ToInt32(destChan));
            Array.Reverse(ch);
            // The sum 12+2+2+2+14 is 32 plus the channel bytes, which is the offset where the
            // device name starts: channel "01" (3 bytes) gives 35.
            byte[] len1 = BitConverter.GetBytes((Int16)(hdr.Length + ch.Length + flag.Length + str_len.Length + str_hdr.Length + str_srcChannel.Length));
            Array.Reverse(len1);
            // The full packet size, e.g. 35 plus 4 for device "amp" gives 39.
            byte[] len2 = BitConverter.GetBytes((Int16)(hdr.Length + ch.Length + flag.Length + str_len.Length + str_hdr.Length + str_srcChannel.Length + str_srcDevice.Length));
            Array.Reverse(len2);
            Buffer.BlockCopy(len1, 0, str_len, 0, len1.Length);
            byte[] set_packet = new byte[hdr.Length + ch.Length + flag.Length + str_len.Length + str_hdr.Length + str_srcChannel.Length + str_srcDevice.Length];
            int tot = 0;
            Buffer.BlockCopy(hdr, 0, set_packet, 0, hdr.Length);
            tot = tot + hdr.Length;
            Buffer.BlockCopy(ch, 0, set_packet, tot, ch.Length);
            tot = tot + ch.Length;
            Buffer.BlockCopy(flag, 0, set_packet, tot, flag.Length);
            tot = tot + flag.Length;
            Buffer.BlockCopy(str_len, 0, set_packet, tot, str_len.Length);
            tot = tot + str_len.Length;
            Buffer.BlockCopy(str_hdr, 0, set_packet, tot, str_hdr.Length);
            tot = tot + str_hdr.Length;
            Buffer.BlockCopy(str_srcChannel, 0, set_packet, tot, str_srcChannel.Length);
            tot = tot + str_srcChannel.Length;
            Buffer.BlockCopy(str_srcDevice, 0, set_packet, tot, str_srcDevice.Length);
            tot = tot + str_srcDevice.Length;

            // The total size overwrites header bytes 2-3, replacing their fixed values.
            set_packet[2] = len2[0];
            set_packet[3] = len2[1];
            MainWindow m = Application.Current.Windows.OfType<MainWindow>().FirstOrDefault();
            m.Dispatcher.BeginInvoke((Action)(() => { m.sendBytes2Unit(destIP, 4440, set_packet); }));
        }
    }
}
