/*
 * Builds an in-memory flash image from an Intel HEX file, hashes a partition of it, and sends that
 * image to a remote unit in address-tagged chunks. The constructor picks the chunk size: 32 bytes
 * when the low 12 bits of mcu_id are 0x450, otherwise 8. parseInputFile then fills VirtualFlash
 * from type 4 and type 0 records, and hash_partition_local computes a 64-bit FNV-1a hash of the
 * first partition_size bytes. Each send_hex_block_v2 call sends the next chunks starting at
 * _offset and keeps the packet, so re_send_v2_frame can send it again.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Net.Sockets;
using System.IO;

namespace WpfApp3
{
    public class Boot_flash_utility_st_v2
    {
        private MainWindow _m;
        private WpfApp3.RemoteUnit _r;
        private byte[] VirtualFlash = new byte[393216]; // the size of psoc4
        public int _current_line;
        /// <summary>
        /// _offset is the next image index to send; it only grows and is never reset here.
        /// </summary>
        public int _offset;
        public int _max_line;
        public int _total_lines;
        /// <summary>
        /// Data bytes per frame.
        /// </summary>
        public int offset_size = 8;
        private uint _partition_size;
        public ulong _partition_hash_local;
        public string _file_name;
        private StreamReader f_stream_reader;
        private Stream f_stream;
        private uint _fileHash_baseAddress;
        private uint fileHash_currentAddress;
        /// <summary>
        /// Set during parsing to the index of the most recently written byte, which is not
        /// necessarily the largest.
        /// </summary>
        public uint virtual_max_address;
        private WpfApp1.rn_v2_packet_builder v_resend;
        public Boot_flash_utility_st_v2(
            RemoteUnit r,
            uint fileHash_baseAddress,
            uint partition_size,
            string file_name)
        {

            // The MainWindow lookup goes through the dispatcher because application windows belong
            // to the UI thread.
            System.Windows.Application.Current.Dispatcher.Invoke(new Action(() => { _m = System.Windows.Application.Current.Windows.OfType<MainWindow>().FirstOrDefault(); }));
            // Unwritten bytes stay 0xFF, and that is what the hash and the sent chunks see for
            // them.
            for (int i = 0; i < VirtualFlash.Length; i++)
            {
                VirtualFlash[i] = 255;
            }
            _r = r;
            _fileHash_baseAddress = fileHash_baseAddress;
            _partition_size = partition_size;
            _file_name = file_name;
            // Example: mcu_id 0x1450 masks to 0x450 and selects 32-byte chunks.
            if ((_r.mcu_id & 0xFFF) == 0x450)
            {
                // // MchpBootloader_v3 protocol
                offset_size = 32;
            }

            Boot_flash_init();

        }

        public void Boot_flash_init()
        {
            parseInputFile();
            hash_partition_local();
        }
        public void parseInputFile()
        {
            // With no file name nothing is parsed and the reader stays null, so the hash covers an
            // image that is entirely 0xFF.
            if(String.IsNullOrEmpty(_file_name))
            {
                return;
            }

            f_stream = File.OpenRead(_file_name);
            _current_line = 0;

            f_stream_reader = new StreamReader(f_stream, System.Text.Encoding.UTF8, true, 128);
            try
            {
                _process_hex_file_local();
            }
            catch
            {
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
        /// FNV-1a over VirtualFlash from index 0 for len bytes: XOR each byte, then multiply by the
        /// FNV prime modulo 2^64. addr is incremented but does not choose the start.
        /// </summary>
        public ulong fnv_hash(int addr, int len)
        {

            ulong hval = 0xcbf29ce484222325;

            for(int i=0; i < len; i++)
            {
                byte t_d = VirtualFlash[i];

                hval ^= t_d;
                hval *= 0x100000001B3;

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

            // Rewinds for send_hex_line; DiscardBufferedData is needed, or the reader keeps
            // serving text buffered from the end.
            f_stream.Position = 0L;
            f_stream_reader.DiscardBufferedData();
        }
        private void _process_hex_line_local(string hexline)
        {
            Console.WriteLine(hexline);
            byte[] t = new byte[255];
            // Substring(1) drops the ':'; t[0] is the byte count, t[1..2] the offset, t[3] the
            // record type, and data starts at t[4].
            _m.pic.ConvertAsciiToHex(hexline.Substring(1), t);

            int _size = t[0];
            int offset = ((t[1] << 8) | t[2]);
            int type = t[3];
            Console.WriteLine("{0:x} {1:X}", offset, type);

            // Type 4 sets the upper 16 address bits; record types other than 0 and 4 are ignored.
            if (type == 0x4)
            {
                fileHash_currentAddress = 0;
                uint high_addr = t[4];
                uint low_addr = t[5];
                fileHash_currentAddress |= ((high_addr << 24) | (low_addr << 16));

            }


            if (type == 0)
            {

                uint high_addr = t[1];
                uint low_addr = t[2];

                // Type 0 keeps the upper half and takes the lower half from the record offset.
                // Example: upper 0x0001, offset 0x0010 and base 0x00010000 give index 0x10.
                fileHash_currentAddress &= 0xFFFF0000;
                fileHash_currentAddress |= ((high_addr << 8) | low_addr);


                for (int i = 4; i < _size + 4; i++)
                {
                    virtual_max_address = (uint)((long)fileHash_currentAddress + ((long)i - 4) - _fileHash_baseAddress);
                
                    // An index below zero or past the image throws, and parseInputFile then closes
                    // the file and rethrows.
                    VirtualFlash[((long)fileHash_currentAddress + ((long)i - 4) - _fileHash_baseAddress)] = t[i];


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
            // Only logged, not transmitted.
            string hchunk = f_stream_reader.ReadLine();

            Console.WriteLine(_current_line + " sending:BL8" + hchunk);
        }

        public void send_hex_block_v2(int block_size)
        {
            // MchpBootloader_v2 protocol emulation
            byte[] buf = new byte[255];
            int _s = 0;
            WpfApp1.rn_v2_packet_builder p = new WpfApp1.rn_v2_packet_builder();
            p.build_header();

            _s = block_size;

            while (_s > 0)
            {
                // Frame layout: a 4-byte target address, then offset_size image bytes.
                byte[] b = new byte[4 + offset_size];
                // source and target assumed on protocol level
                uint s_address = _fileHash_baseAddress + (uint)_offset;
                // The address is base plus _offset, so image index 0 maps back to the base
                // address.
                _m.DU.danteSet32bitInt(0, b, s_address);

                Array.Copy(VirtualFlash, _offset, b, 4, offset_size);

                p.add_cmd_frame(0x2F16, b);

                _s--;
                // Example: offset_size 8, block_size 3 and _offset 0 send addresses base, base+8
                // and base+16, and leave _offset at 24.
                _offset += offset_size;

                // Stops once the partition is covered, even if fewer than block_size frames were
                // built; a call with _offset already at the end still builds and sends one frame.
                if (_offset >= _partition_size)
                {
                    break;
                }
            }

            // Kept so re_send_v2_frame can repeat this exact packet without advancing _offset.
            v_resend = p;
            send_v2_frame(p);
        }

        public void re_send_v2_frame()
        {
            send_v2_frame(v_resend);
        }

        private void send_v2_frame(WpfApp1.rn_v2_packet_builder v)
        {
            int _s = v._ptr;

            // Lengths 110 and 142 are padded by one zero byte.
            if(_s == 110){ _s = 111;}
            if(_s == 142){ _s = 143;}

            byte[] b = new byte[_s];

            System.Array.Copy(v._raw_cmd, 0, b, 0, v._ptr);

            // A fresh mdnsListener is created and disposed for each packet sent to port 18700 on
            // the unit's address.
            GalnoTor.mdnsListener mdns = new GalnoTor.mdnsListener(_r.ip, 18700, false, "");
            mdns.sendBytes(b, _r.ip, 18700);
            mdns.Dispose();

        }
    }
}
