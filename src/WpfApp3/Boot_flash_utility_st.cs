/*
 * Loads an Intel HEX firmware file into an in-memory flash image, hashes a partition of that
 * image, and streams the file's lines to a remote unit in packets. The constructor stores the base
 * address and partition size, and parseInputFile fills VirtualFlash from type 4 and type 0 records
 * and then rewinds the file. hash_partition_local then computes a 64-bit FNV-1a hash of the first
 * partition_size bytes. After that, send_hex_block_v2 reads the rewound file again line by line,
 * so the reader stays open until close is called.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Net.Sockets;
using System.IO;

namespace WpfApp3
{
    public class Boot_flash_utility_st
    {
        private MainWindow _m;
        private WpfApp3.RemoteUnit _r;
        private byte[] VirtualFlash = new byte[393216]; // the size of psoc4
        /// <summary>
        /// _current_line counts lines consumed by the send methods; _max_line holds the file's line
        /// count after parsing.
        /// </summary>
        public int _current_line;
        public int _max_line;
        public int _total_lines;
        private uint _partition_size;
        public ulong _partition_hash_local;
        public string _file_name;
        private StreamReader f_stream_reader;
        private Stream f_stream;
        private uint _fileHash_baseAddress;
        private uint fileHash_currentAddress;
        public Boot_flash_utility_st(
            RemoteUnit r,
            uint fileHash_baseAddress,
            uint partition_size,
            string file_name)
        {

            // Application windows belong to the UI thread, so the MainWindow lookup runs through
            // the dispatcher; _m.pic is needed later to decode hex text.
            System.Windows.Application.Current.Dispatcher.Invoke(new Action(() => { _m = System.Windows.Application.Current.Windows.OfType<MainWindow>().FirstOrDefault(); }));
            // Bytes not covered by any data record stay 0xFF and are hashed as such.
            for (int i = 0; i < VirtualFlash.Length; i++)
            {
                VirtualFlash[i] = 255;
            }
            _r = r;
            _fileHash_baseAddress = fileHash_baseAddress;
            _partition_size = partition_size;
            _file_name = file_name;

            // Runs last because parsing needs the base address and hashing needs the partition
            // size set above.
            Boot_flash_init();

        }

        public void Boot_flash_init()
        {

            parseInputFile();
            hash_partition_local();
        }
        public void parseInputFile()
        {

            f_stream = File.OpenRead(_file_name);
            _current_line = 0;

            // UTF-8 with byte-order-mark detection and a 128-byte buffer.
            f_stream_reader = new StreamReader(f_stream, System.Text.Encoding.UTF8, true, 128);
            try
            {
                _process_hex_file_local();
            }
            catch
            {
                // On a parse failure both the reader and the file are closed before rethrowing; on
                // success they stay open for sending.
                close();
                throw;
            }

        }
        private ulong hash_partition_local()
        {

            ulong _l = fnv_hash(0, (int)_partition_size);
            _partition_hash_local = _l;

            _current_line = 0;
            Console.WriteLine("{0:X}", _l);
            return _partition_hash_local;
        }
        /// <summary>
        /// FNV-1a: XOR each byte into the offset basis, then multiply by the 64-bit FNV prime,
        /// wrapping modulo 2^64. Bytes are read from index 0 for len bytes; addr does not select
        /// the start.
        /// </summary>
        public ulong fnv_hash(int addr, int len)
        {

            ulong hval = 0xcbf29ce484222325;
            byte t_d;

            for(int i=0; i < len; i++)
            {
                t_d = VirtualFlash[i];

                hval = hval ^ t_d;
                hval = hval * 0x100000001B3;

                addr++;
            }


            return hval;
        }
        void _process_hex_file_local()
        {
            _max_line = 0;
            while (f_stream_reader.ReadLine() is string hex_line)
            {
                _process_hex_line_local(hex_line);
                _max_line++;
            }

            // Rewinds and drops the reader's buffer so the next ReadLine starts again at the first
            // line; without the discard the reader would return text already buffered from the
            // end.
            f_stream.Position = 0L;
            f_stream_reader.DiscardBufferedData();
        }
        private void _process_hex_line_local(string hexline)
        {
            uint high_addr, low_addr;
            byte[] t = new byte[255];
            Console.WriteLine(hexline);
            // Substring(1) drops the leading ':'; t then holds the byte count, the 16-bit offset,
            // the record type, and data from t[4].
            _m.pic.ConvertAsciiToHex(hexline.Substring(1), t);

            int _size = t[0];
            int offset = ((t[1] << 8) | t[2]);
            int type = t[3];
            Console.WriteLine("{0:x} {1:X}", offset, type);

            // Extended linear address record: t[4] and t[5] become the top 16 address bits. Record
            // types other than 0 and 4 are ignored.
            if (type == 0x4)
            {
                fileHash_currentAddress = 0;
                high_addr = t[4];
                low_addr = t[5];
                fileHash_currentAddress |= high_addr << 24;
                fileHash_currentAddress |= low_addr << 16;
            }


            if (type == 0)
            {

                high_addr = t[1];
                low_addr = t[2];

                // Data record: keep the upper half set by the last type 4 record and take the
                // lower half from the record's offset. Example: upper 0x0001, offset 0x0020 and
                // base 0x00010000 put the first byte at index 0x20.
                fileHash_currentAddress &= 0xFFFF0000;
                fileHash_currentAddress |= high_addr << 8;
                fileHash_currentAddress |= low_addr;


                for (int i = 4; i < _size + 4; i++)
                {
                    // An address below the base or beyond the image throws, which parseInputFile
                    // turns into close and rethrow.
                    VirtualFlash[fileHash_currentAddress + ((long)i - 4) - _fileHash_baseAddress] = t[i];


                    Console.Write(t[i] + "  ");

                }
            }

        }
        public void close()
        {
            f_stream_reader.Close();
            f_stream.Close();
        }
        public void send_hex_line()
        {
            _current_line++;
            // The line is only logged; nothing is transmitted here.
            string hchunk = f_stream_reader.ReadLine();
            
            Console.WriteLine(_current_line + " sending:BL8" + hchunk);
        }

        public void send_hex_block_v2(int block_size)
        {
            byte[] buf = new byte[255];
            uint _s = 0;
            string hchunk;
            
            // MchpBootloader_v3 protocol emulation
            int _size = 0;
            WpfApp1.rn_v2_packet_builder p = new WpfApp1.rn_v2_packet_builder();
            p.build_header();

            _size = block_size;

            // Adds one frame per line for up to block_size lines and stops early at end of file;
            // the packet is sent even if no frame was added.
            while (_size > 0)
            {
                hchunk = f_stream_reader.ReadLine();
                if (hchunk == null)
                {
                    break;
                }

                _current_line++;
                _s = _m.pic.ConvertAsciiToHex(hchunk.Substring(1), buf);

                byte[] b = new byte[_s + 1];
                // Each frame is the decoded record with the ':' byte 0x3a put back in front.
                b[0] = 0x3a;
                Array.Copy(buf, 0, b, 1, _s);

                p.add_cmd_frame(0x2F0A, b);

                _size--;
            }

              send_v2_frame(p);
            
        }

        private void send_v2_frame(WpfApp1.rn_v2_packet_builder v)
        {
            int _s = v._ptr;

            // These two lengths are sent one byte longer; the extra byte is zero.
            if (_s == 0x6E){ _s=0x6F;}
            if (_s == 0x8E){ _s=0x8F;}

            byte[] b = new byte[_s];

            System.Array.Copy(v._raw_cmd, 0, b, 0, v._ptr);

            // A new mdnsListener is created and disposed for every packet sent to port 18700 on
            // the unit's address.
            GalnoTor.mdnsListener mdns = new GalnoTor.mdnsListener(_r.ip, 18700, false, "");
            mdns.sendBytes(b, _r.ip, 18700);
            mdns.Dispose();
        }
    }
}
