/*
 * Event payload for one received v2 message. It carries the command and length values, the raw
 * bytes, and the RemoteUnit the message came from.
 */
using GalnoTor;
using System;
using System.Net;

namespace WpfApp3
{
    public class rn_v2_EventArgs : EventArgs
    {
        public byte[] Message { get; set; }
        public RemoteUnit _rn { get; set; }
        public IPEndPoint RemoteEndPoint { get; set; }

        public UInt16 V2_Length { get; set; }
        public UInt16 V2_Command { get; set; }

        /// <summary>
        /// Leaves RemoteEndPoint unset, so it stays null unless assigned afterwards.
        /// </summary>
        public rn_v2_EventArgs(UInt16 v2_cmd, UInt16 v2_len, RemoteUnit rn, byte[] message)
        {
            Message = message;
            _rn = rn;
            V2_Command = v2_cmd;
            V2_Length = v2_len;
        }
    }
}
