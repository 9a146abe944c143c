using System;
using System.Collections.Generic;
using System.Text;

namespace WpfApp3
{
    /// <summary>
    /// Status bits kept on RemoteUnit.flags (the UNITFLAG values of RNAudioProperties)
    /// </summary>
    public enum Unit_Status_Flags : ulong
    {
        KN_TRIM = 0x80,
        MX = 0x40000,
        BT_FUNCTION = 0x100000,
    }

    /// <summary>
    /// One entry of the token table: the token, its length and the handlers of its command, NAK and ACK forms
    /// </summary>
    public class zzx
    {
        public string tok;
        public int len;
        public int opt_len;
        public rnState_t _type;
        public cmd_handler cmd;
        public nak_handler nak;
        public ack_handler ack;

        public zzx() { }

        public zzx(string tok, int len, rnState_t _type, cmd_handler cmd, nak_handler nak, ack_handler ack, int opt_len)
        {
            this.tok = tok;
            this.len = len;
            this._type = _type;
            this.cmd = cmd;
            this.nak = nak;
            this.ack = ack;
            this.opt_len = opt_len;
        }
    }

    /// <summary>
    /// What a reply handler receives: the bytes of the reply after its token
    /// </summary>
    public class RNCommand
    {
        public string data;
        public byte[] raw_data;
        public int data_len;
        public int command;
    }

    /// <summary>
    /// Sends the commands of every unit (one queue per unit) and parses their replies against the token table
    /// </summary>
    public class PacketBridge
    {
        public List<zzx> Tokens = new List<zzx>();

        public PacketBridge()
        {
            this.pb_initialization();
        }

        public byte[] str2Byte(string s)
        {
            return Encoding.GetEncoding("Windows-1252").GetBytes(s);
        }

        public void processPacket(RemoteUnit r, byte[] data) { }

        public void add2Q(RemoteUnit r, string cmd) { }
        public void add2Q(RemoteUnit r, string cmd, int attempts) { }
        public void add2Q(RemoteUnit r, string cmd, int attempts, int wait) { }
        public void add2Q(RemoteUnit r, string cmd, int attempts, int wait, RNCommand rc) { }
        public void add2Q(RemoteUnit r, byte[] cmd, int attempts) { }
        public void add2Q(RemoteUnit r, byte[] cmd, int attempts, int wait) { }
        public void add2Q(RemoteUnit r, byte[] cmd, int attempts, int wait, RNCommand rc) { }
    }
}
