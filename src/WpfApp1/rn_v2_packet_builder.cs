/*
 * Assembles a binary packet in a fixed 256-byte buffer. build_header writes a 20-byte header and
 * resets the write position, then each add_cmd_frame call appends one command frame after it. Each
 * append rewrites the big-endian total length at bytes 8 and 9 and increments the frame counter at
 * byte 2, so build_header must run before the first frame.
 */
namespace WpfApp1;

using System;
using System.Linq;
using System.Text;

public class rn_v2_packet_builder
{
    /// <summary>
    /// Packet buffer; a write past 256 bytes makes Array.Copy throw ArgumentException.
    /// </summary>
    public byte[] _raw_cmd = new byte[256];
    private byte[] _rn_cmd = new byte[] { 0x56, 0x32 };
    private byte[] _rn_h1 = new byte[4];
    private byte[] _rn_grp_target = new byte[2];
    private byte[] _rn_pkt_len = new byte[2];
    private byte[] _rn_cmd_tag = new byte[2];
    private byte[] _rn_sender_id = new byte[8];
    /// <summary>
    /// Next write position in _raw_cmd, which also equals the packet length so far.
    /// </summary>
    public ushort _ptr;

    public void build_header()
    {
        // Header layout: bytes 0-1 command marker, 2-5 _rn_h1, 6-7 group target, 8-9 length, 10-11
        // tag, 12-19 sender id, 20 bytes in all.
        _ptr = 0;
        Array.Copy(_rn_cmd, 0, _raw_cmd, _ptr, _rn_cmd.Length); _ptr += (ushort)_rn_cmd.Length;
        Array.Copy(_rn_h1, 0, _raw_cmd, _ptr, _rn_h1.Length); _ptr += (ushort)_rn_h1.Length;
        Array.Copy(_rn_grp_target, 0, _raw_cmd, _ptr, _rn_grp_target.Length); _ptr += (ushort)_rn_grp_target.Length;
        Array.Copy(_rn_pkt_len, 0, _raw_cmd, _ptr, _rn_pkt_len.Length); _ptr += (ushort)_rn_pkt_len.Length;
        Array.Copy(_rn_cmd_tag, 0, _raw_cmd, _ptr, _rn_cmd_tag.Length); _ptr += (ushort)_rn_cmd_tag.Length;
        Array.Copy(_rn_sender_id, 0, _raw_cmd, _ptr, _rn_sender_id.Length); _ptr += (ushort)_rn_sender_id.Length;
        set_len(_ptr);
    }

    public void set_len(ushort len)
    {
        byte[] tmp = BitConverter.GetBytes(len);
        // On little-endian hosts tmp[0] is the low byte, so this stores the length big-endian: a
        // length of 20 gives byte 8 = 0x00 and byte 9 = 0x14.
        _raw_cmd[8] = tmp[1];
        _raw_cmd[9] = tmp[0];
    }

    public void inc_frame_count()
    {
        ushort tmp = _raw_cmd[2];
        tmp++;
        // Only the low byte is kept, so the count wraps from 255 to 0.
        _raw_cmd[2] = BitConverter.GetBytes(tmp)[0];
    }

    public void add_cmd_frame(ushort cmd, byte[] cmd_dat)
    {
        byte[] tmp = BitConverter.GetBytes(cmd);
        // The reversal makes the command big-endian on little-endian hosts, matching the length
        // bytes.
        Array.Reverse(tmp, 0, tmp.Length);

        // The frame length counts its own 2-byte command and 2-byte length fields plus the data.
        // Example: cmd 0x0102 with 3 data bytes writes 01 02 00 07 and then the data, moves _ptr
        // from 20 to 27 and sets the total length to 0x001B.
        byte[] tmpLen = BitConverter.GetBytes((ushort)(cmd_dat.Length + 4));
        Array.Reverse(tmpLen, 0, tmpLen.Length);

        Array.Copy(tmp, 0, _raw_cmd, _ptr, tmp.Length); _ptr += (ushort)tmp.Length;
        Array.Copy(tmpLen, 0, _raw_cmd, _ptr, tmpLen.Length); _ptr += (ushort)tmpLen.Length;
        Array.Copy(cmd_dat, 0, _raw_cmd, _ptr, cmd_dat.Length); _ptr += (ushort)cmd_dat.Length;
        set_len(_ptr);
        inc_frame_count();
    }
}
