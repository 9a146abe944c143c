using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;

namespace WpfApp3
{
    /// <summary>
    /// Status bits kept on RemoteUnit.flags (the UNITFLAG values of RNAudioProperties)
    /// </summary>
    public enum Unit_Status_Flags : ulong
    {
        RN_CAP_RECEIVED = 0x80,
        LEVEL_IS_STALE = 0x40000,
        BT_FUNCTION = 0x100000,
    }

    /// <summary>
    /// One entry of the token table: the token, its length and the handlers of its command, NAK and ACK forms
    /// </summary>
    public class RNToken
    {
        public string tok;
        public int len;
        public int opt_len;
        public rnState_t _type;
        public cmd_handler cmd;
        public nak_handler nak;
        public ack_handler ack;

        public RNToken() { }

        public RNToken(string tok, int len, rnState_t _type, cmd_handler cmd, nak_handler nak, ack_handler ack, int opt_len)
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
        public List<RNToken> Tokens = new List<RNToken>();

        /// <summary>
        /// A queued command: its bytes, how often to send it and how long to wait for the unit's ACK or NAK each time
        /// </summary>
        private class rnQItem
        {
            public byte[] data;
            public int attempts;
            public int wait;
        }

        /// <summary>
        /// The queue of one unit; done is set by the unit's ACK or NAK
        /// </summary>
        private class rnQ
        {
            public BlockingCollection<rnQItem> q = new BlockingCollection<rnQItem>();
            public AutoResetEvent done = new AutoResetEvent(false);
        }

        private Dictionary<RemoteUnit, rnQ> queues = new Dictionary<RemoteUnit, rnQ>();

        private static Encoding latin1 = Encoding.GetEncoding(28591);

        public PacketBridge()
        {
            this.pb_initialization();
        }

        public byte[] str2Byte(string s)
        {
            return latin1.GetBytes(s);
        }

        public void processPacket(RemoteUnit r, byte[] data)
        {
            try
            {
                rnState_t state = rnState_t.RN_CMD;
                int pos = 0;
                RNToken pre = Tokens.FirstOrDefault(t => (t._type == rnState_t.RN_ACK || t._type == rnState_t.RN_NAK) && tokMatch(t, data, 0));
                if (pre != null)
                {
                    state = pre._type;
                    pos = pre.len;
                    rnQ u;
                    lock (queues)
                    {
                        queues.TryGetValue(r, out u);
                    }
                    if (u != null)
                    {
                        u.done.Set();
                    }
                    if (pre.nak != null)
                    {
                        pre.nak(r, makeCommand(data, pos));
                    }
                }

                RNToken tok = null;
                foreach (RNToken t in Tokens)
                {
                    if (t._type == rnState_t.RN_CMD && (tok == null || t.len > tok.len) && tokMatch(t, data, pos))
                    {
                        tok = t;
                    }
                }
                if (tok == null)
                {
                    return;
                }

                RNCommand rc = makeCommand(data, pos + tok.len);
                if (state == rnState_t.RN_NAK)
                {
                    tok.nak?.Invoke(r, rc);
                }
                else if (tok.ack != null && (state == rnState_t.RN_ACK || tok.cmd == null))
                {
                    tok.ack(r, rc);
                }
                else
                {
                    tok.cmd?.Invoke(r, rc);
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
            }
        }

        private static bool tokMatch(RNToken t, byte[] data, int pos)
        {
            if (pos + t.len > data.Length)
            {
                return false;
            }
            for (int i = 0; i < t.len; i++)
            {
                if (data[pos + i] != (byte)t.tok[i])
                {
                    return false;
                }
            }
            return true;
        }

        private static RNCommand makeCommand(byte[] data, int pos)
        {
            RNCommand rc = new RNCommand();
            rc.data_len = data.Length - pos;
            rc.raw_data = new byte[rc.data_len];
            Array.Copy(data, pos, rc.raw_data, 0, rc.data_len);
            rc.data = latin1.GetString(rc.raw_data);
            rc.command = (rc.data_len == 0) ? -1 : 0;
            return rc;
        }

        public void add2Q(RemoteUnit r, string cmd) { add2Q(r, str2Byte(cmd), 8, 0, null); }
        public void add2Q(RemoteUnit r, string cmd, int attempts) { add2Q(r, str2Byte(cmd), attempts, 0, null); }
        public void add2Q(RemoteUnit r, string cmd, int attempts, int wait) { add2Q(r, str2Byte(cmd), attempts, wait, null); }
        public void add2Q(RemoteUnit r, string cmd, int attempts, int wait, RNCommand rc) { add2Q(r, str2Byte(cmd), attempts, wait, rc); }
        public void add2Q(RemoteUnit r, byte[] cmd, int attempts, int wait) { add2Q(r, cmd, attempts, wait, null); }

        public void add2Q(RemoteUnit r, byte[] cmd, int attempts, int wait, RNCommand rc)
        {
            rnQ u;
            lock (queues)
            {
                if (!queues.TryGetValue(r, out u))
                {
                    u = new rnQ();
                    queues[r] = u;
                    Thread t = new Thread(() => runQ(r, u));
                    t.IsBackground = true;
                    t.Start();
                }
            }
            u.q.Add(new rnQItem { data = cmd, attempts = attempts, wait = wait });
        }

        /// <summary>
        /// Sends a unit's commands one at a time to its port 18700, each again after its wait until the unit answers or its attempts are used up
        /// </summary>
        private void runQ(RemoteUnit r, rnQ u)
        {
            foreach (rnQItem c in u.q.GetConsumingEnumerable())
            {
                u.done.Reset();
                for (int i = 0; i < c.attempts; i++)
                {
                    r._m.sendBytes2Remote(r, c.data, 18700);
                    if (u.done.WaitOne((c.wait == 0) ? r.rnCommandTimeout : c.wait))
                    {
                        break;
                    }
                }
            }
        }
    }
}
