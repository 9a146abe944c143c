/*
 * Lists every IPv4 address from a start to an end address, both included, as dotted strings.
 * ipToUint folds the bytes into an integer with the first byte highest, so the range is counted by
 * adding one; reverseBytesArray turns each value back into the byte order the IPAddress
 * constructor expects.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Net;
using System.ComponentModel;

namespace SocketServices
{
    public class RangeFinder
    {
        public IEnumerable<string> GetIPRange(IPAddress startIP, IPAddress endIP)
        {
            uint sIP = ipToUint(startIP.GetAddressBytes());
            uint eIP = ipToUint(endIP.GetAddressBytes());

            // A start above the end yields nothing.
            while (sIP <= eIP)
            {
                yield return new IPAddress(reverseBytesArray(sIP)).ToString();
                if (sIP == eIP) break;
                sIP++;
            }
        }

        protected uint reverseBytesArray(uint ip)
        {
            return (uint)(BitConverter.ToInt32(BitConverter.GetBytes(ip).Reverse().ToArray(), 0));
        }

        protected uint ipToUint(byte[] ipBytes)
        {
            var converter = new ByteConverter();
            uint ipUint = 0;

            // The first byte is shifted by 24, the next by 16 and 8, and the last is added
            // unshifted.
            int shift = 3 * 8;
            foreach (byte b in ipBytes)
            {
                if (ipUint == 0)
                {
                    ipUint = (uint)converter.ConvertTo(b, typeof(uint)) << shift;
                    shift = shift - 8;
                }
                else if (shift >= 8)
                {
                    ipUint = ipUint + ((uint)converter.ConvertTo(b, typeof(uint)) << shift);
                    shift = shift - 8;
                }
                else
                {
                    ipUint = ipUint + ((uint)converter.ConvertTo(b, typeof(uint)));
                    shift = shift - 8;
                }
            }

            return ipUint;
        }
    }
}
