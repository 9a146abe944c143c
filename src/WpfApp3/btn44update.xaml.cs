/*
 * Firmware updater that drives a remote unit's bootloader over text commands and acknowledgements.
 * doUpdate sends BL1. Replies arrive through msgReceived into rnMessageRx, which reads "Bootloader
 * Ready", "ERRBLB" and "ACKBL" codes and calls bl_state_handler, which sends the next BL command.
 * The main path saves the app partition (BLB), erases it (BL2), and loads the chosen Intel HEX
 * file into VirtualFlash to compute an FNV-1a hash. It then streams the file one line per BL8
 * acknowledgement, asks for the device hash (BL4), and on a match stores the hash (BLA) and
 * restarts (BL0). bl_state and flash_in_progress are the shared state that gates each step.
 */
using Microsoft.Win32;
using GalnoTor;
using GarroTro;
using System;
using System.Linq;
using System.Net.Sockets;
using System.IO;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Threading;

namespace WpfApp3
{
    public partial class BTN44Updater : UserControl
    {
        MainWindow _m;
        public RemoteUnit _r;
        public string strFileName = null;
        private FileStream fileStream;
        private StreamReader streamReader;
        public int lineno = 0;
        public int maxlineno = 0;
        public int curline = 0;
        private bool flash_in_progress = false;
        private ulong fileHash;
        private int fileHash_size;
        private uint fileHash_baseAddress;
        private uint fileHash_currentAddress;
        private ulong deviceHash;

        public BL_STATE_T bl_state = BL_STATE_T.BL_IDLE;
        public bool updateinprogress = false;
        private int flash_counter = 0;

        public enum BL_STATE_T : int
        {
            BL_IDLE = 0,
            BL_READY = 1,
            BL_HASH_APP = 2,
            BL_HASH_BAK = 3,
            BL_APP_ERASE = 4,
            BL_BAK_ERASE = 5,
            BL_COPY_APP = 6,
            BL_SAVE_APP = 7,
            BL_COPY_BAK = 8,
            BL_FLASH_START = 9,
            BL_FLASHING = 10,
            BL_FLASHING_DONE = 11,
            BL_SAVE_HASH = 12,
            BL_VERIFY = 13,
            BL_RESTART = 14,
        };
        /// <summary>
        /// Image of the flashed region, rebuilt from the HEX file only so it can be hashed; its
        /// size matches the larger of the two hash windows.
        /// </summary>
        private byte[] VirtualFlash = new byte[393216];
        private string display_save = "";
        public BTN44Updater(RemoteUnit r)
        {
            this.InitializeComponent();
            Console.WriteLine("LEN:{0}", VirtualFlash.Length);

            Application.Current.Dispatcher.Invoke(() => {
                _m = Application.Current.Windows.OfType<MainWindow>().FirstOrDefault();
            });
            _r = r;
            // These three models hash a 393216-byte window starting at 0x8060000; every other
            // model hashes 131072 bytes starting at 0x8020000. HEX addresses are made relative to
            // this base.
            if ((_r.model == "D-NMC1R") || (_r.model == "D-NLC1R") || (_r.model == "BOOT"))
            {
                fileHash_size = 393216;
                fileHash_baseAddress = 0x8060000;
            } else
            {
                fileHash_size = 131072;
                fileHash_baseAddress = 0x8020000;
            }
            currentFile.Text = strFileName;

            // Subscribed for the control's lifetime; doUnload removes the subscription.
            _r.msgReceived += new EventHandler(rnMessageRx);
        }

        void rnMessageRx(object sender, EventArgs e)
        {
            this.Dispatcher.BeginInvoke(new Action(() => {
                string fullstr = System.Text.Encoding.UTF8.GetString((e as MessageEventArgs).Message);
                // "Bootloader Ready" is only acted on from idle, and it starts the save-app step
                // only if the user has pressed update.
                if (fullstr.Contains("Bootloader Ready") && (bl_state==BL_STATE_T.BL_IDLE))
                {
                    Console.WriteLine("BL:Bootloadr Ready");
                    flashTrace.Text = "";
                    flashTrace.Text += "Bootloader Ready..." + Environment.NewLine;
                    if (flash_in_progress)
                    {
                        bl_state_handler(BL_STATE_T.BL_SAVE_APP);
                    }
                }
                // This asks for the app erase step, which bl_state_handler only performs while in
                // BL_SAVE_APP.
                if (fullstr.Contains("ERRBLB"))
                {
                    bl_state_handler(BL_STATE_T.BL_APP_ERASE);
                }
                // The acknowledgement code is the single character at index 5, right after
                // "ACKBL", and replies are only handled while an update is running.
                if (fullstr.Contains("ACKBL") && flash_in_progress && fullstr.Length > 5)
                {
                    Application.Current.Dispatcher.Invoke(new Action(() => {
                        string u = fullstr.Substring(5, 1);
                        switch (u)
                        {
                            case "0":
                                flash_in_progress = false;
                                flashTrace.Text += "Update Complete..." + Environment.NewLine;
                                break;
                            case "1":
                                Console.WriteLine("evt:1");
                                bl_state = BL_STATE_T.BL_IDLE;
                                break;
                            case "2":
                                if (bl_state == BL_STATE_T.BL_APP_ERASE)
                                {
                                    Console.WriteLine("evt:2");
                                    flashTrace.Text += "App Partition Erased..." + Environment.NewLine;
                                    flashTrace.Text += "Updating Firmware..." + Environment.NewLine;
                                    display_save = flashTrace.Text;
                                    bl_state_handler(BL_STATE_T.BL_FLASH_START);
                                }
                                break;
                            case "3":
                                flashTrace.Text += "Backup Partition Erased..." + Environment.NewLine;
                                bl_state_handler(BL_STATE_T.BL_COPY_APP);
                                break;
                            case "4":
                                if (fullstr.Length < 6)
                                {
                                    break;
                                }
                                // The device hash comes as hex text after the code character. It
                                // is decoded to 8 bytes and reversed so that, on a little-endian
                                // host, the first byte in the text becomes the most significant in
                                // deviceHash.
                                byte[] tmp = new byte[8];
                                _m.pic.ConvertAsciiToHex(fullstr.Substring(6), tmp);
                                for (int i = 0; i < 8; i++)
                                {
                                    Console.Write("{0:X}  ", tmp[i]);
                                }

                                Console.WriteLine("");
                                Array.Reverse(tmp);
                                deviceHash = BitConverter.ToUInt64(tmp, 0);
                                Console.WriteLine("{0} {1:x}",fullstr.Substring(6),deviceHash);
                                // After flashing, a matching hash moves on to saving it; a
                                // mismatch stops the update and returns to idle without restarting
                                // the unit.
                                if (bl_state == BL_STATE_T.BL_FLASHING_DONE)
                                {
                                    if (deviceHash == fileHash)
                                    {
                                        flashTrace.Text += "Verification Successful..." + Environment.NewLine;
                                        bl_state_handler(BL_STATE_T.BL_SAVE_HASH);
                                    }
                                    else
                                    {
                                        Console.WriteLine("Why am i here?");
                                        flashTrace.Text += "Verification Failed..." + Environment.NewLine;
                                        flash_in_progress = false;
                                        bl_state = BL_STATE_T.BL_IDLE;
                                    }
                                }
                                // A hash reply received while hashing the app partition goes on to
                                // hash the backup partition with BL5.
                                if (bl_state == BL_STATE_T.BL_HASH_APP)
                                {
                                    bl_state_handler(BL_STATE_T.BL_HASH_BAK);
                                }
                                break;
                            case "5":
                                bl_state_handler(BL_STATE_T.BL_APP_ERASE);
                                break;
                            case "6":
                                flashTrace.Text += "App Copied to Backup..." + Environment.NewLine;
                                bl_state_handler(BL_STATE_T.BL_APP_ERASE);
                                break;
                            case "8":
                                flash_counter++;
                                if ((flash_counter % 34) == 0)
                                {
                                    flashTrace.Text = display_save;
                                    flashTrace.Text += ((double)lineno / (double)maxlineno * 100.0).ToString("F0") + "% Complete";
                                }
                                flashTrace.Text += "  .";
                                bl_state_handler(BL_STATE_T.BL_FLASHING);
                                break;
                            case "9":
                                flashTrace.Text += Environment.NewLine + "Updating Complete...Verifying Image..." + Environment.NewLine;
                                streamReader.Close();
                                fileStream.Close();
                                bl_state_handler(BL_STATE_T.BL_FLASHING_DONE);
                                break;
                            case "A":
                                bl_state_handler(BL_STATE_T.BL_RESTART);
                                break;
                            case "B":
                                // The "B" reply for the saved partition only counts if the save
                                // was the step in progress.
                                if (bl_state == BL_STATE_T.BL_SAVE_APP)
                                {
                                    flashTrace.Text += "App Partition Copied to Backup..." + Environment.NewLine;
                                    bl_state_handler(BL_STATE_T.BL_APP_ERASE);
                                }
                                break;
                        }
                    }));
                }
            }));
        }

        private void bl_state_handler(BL_STATE_T _bl_state_)
        {
            // The argument is the requested step and bl_state is the current one. Several cases
            // only proceed from a particular current state and otherwise do nothing, or fall back
            // to idle.
            switch (_bl_state_)
            {
                case BL_STATE_T.BL_READY:
                    bl_state = BL_STATE_T.BL_HASH_APP;
                    sendRNCommand("BL4");
                    break;
                case BL_STATE_T.BL_HASH_APP:
                    // Requesting the app hash from idle sends BL4; from any other state it resets
                    // to idle instead.
                    if (bl_state == BL_STATE_T.BL_IDLE)
                    {
                        Console.WriteLine("rsp:hash app " + _r.ip);
                        bl_state = BL_STATE_T.BL_HASH_APP;
                        sendRNCommand("BL4");
                        break;
                    }
                    else
                    {
                        bl_state = BL_STATE_T.BL_IDLE;
                    }
                    break;
                case BL_STATE_T.BL_HASH_BAK:
                    if(bl_state==BL_STATE_T.BL_HASH_APP)
                    {
                        bl_state = BL_STATE_T.BL_HASH_BAK;
                        sendRNCommand("BL5");
                    } else
                    {
                        bl_state = BL_STATE_T.BL_IDLE;
                    }
                    break;
                // Erasing is only allowed right after the save step, so a stray "ERRBLB", "5" or
                // "6" in other states does nothing.
                case BL_STATE_T.BL_APP_ERASE:
                    if (bl_state == BL_STATE_T.BL_SAVE_APP)
                    {
                        bl_state = BL_STATE_T.BL_APP_ERASE;
                        flashTrace.Text += "Erasing App Partition...";
                        sendRNCommand("BL2");
                    }
                    break;
                case BL_STATE_T.BL_SAVE_APP:
                    if(bl_state==BL_STATE_T.BL_IDLE)
                    {
                        flashTrace.Text += "Saving App Partition...";
                        bl_state = BL_STATE_T.BL_SAVE_APP;
                        sendRNCommand("BLB");
                    }
                    break;
                case BL_STATE_T.BL_BAK_ERASE:
                    bl_state = BL_STATE_T.BL_BAK_ERASE;
                    sendRNCommand("BL3");
                    break;
                case BL_STATE_T.BL_COPY_APP:
                    bl_state = BL_STATE_T.BL_COPY_APP;
                    sendRNCommand("BL6");
                    break;
                case BL_STATE_T.BL_RESTART:
                    bl_state = BL_STATE_T.BL_RESTART;
                    sendRNCommand("BL0");                   // restart
                    bl_state = BL_STATE_T.BL_RESTART;
                    break;
                // The state is set to flashing before parsing, so the "8" acknowledgements are
                // accepted. The file is then fully parsed and hashed, and only the first line is
                // sent here; each later line waits for its acknowledgement, so one line is in
                // flight at a time.
                case BL_STATE_T.BL_FLASH_START:
                    bl_state = BL_STATE_T.BL_FLASHING;
                    parseInputFile();
                    fileHash = fnv_hash(0, fileHash_size);
                    curline = 0;
                    Console.WriteLine("{0:X}", fileHash);
                    send_next_line();
                    break;
                case BL_STATE_T.BL_FLASHING:
                    // Lines are only sent while flashing; once BL_FLASHING_DONE is set, late "8"
                    // acknowledgements send nothing.
                    if (bl_state == BL_STATE_T.BL_FLASHING)
                    {
                        send_next_line();
                    }
                    break;
                // The hash request is sent after the state changes, so the "4" reply is compared
                // against fileHash.
                case BL_STATE_T.BL_FLASHING_DONE:
                    if (bl_state == BL_STATE_T.BL_FLASHING)
                    {
                        bl_state = BL_STATE_T.BL_FLASHING_DONE;
                        Console.WriteLine("Yay!  Flashing done");
                        sendRNCommand("BL4");
                    }
                    break;
                case BL_STATE_T.BL_SAVE_HASH:
                    bl_state = BL_STATE_T.BL_SAVE_HASH;
                    sendRNCommand("BLA");
                    break;
                case BL_STATE_T.BL_COPY_BAK:
                    break;
                case BL_STATE_T.BL_VERIFY:
                    break;
            }
        }

        /// <summary>
        /// Commands go as UTF-8 bytes through the main window's sender to port 18700 on the remote
        /// unit.
        /// </summary>
        private void sendRNCommand(String rn)
        {
            //        convert string to array of bytes
            _r._m.sendBytes2Remote(_r, Encoding.UTF8.GetBytes(rn), 18700);
        }
        
        private void SelectFile(object sender, RoutedEventArgs e)
        {
            strFileName = _m.pic.openFile();
            currentFile.Text = strFileName;
        }
        private void doUpdate(object sender, RoutedEventArgs e)
        {
            // A file must be chosen first, and a second press while an update runs only repeats
            // nothing.
            if (string.IsNullOrEmpty(strFileName))
            {
                MessageBox.Show("Please Select A Firmware File");
                return;
            }
            if (flash_in_progress==false)
            {
                flash_in_progress = true;
                flashTrace.Text += "Initiating Bootloader...";
                sendRNCommand("BL1");
            }
        }
        private void send_next_line()
        {
            // lineno counts the lines sent and feeds the progress percentage. Once the file is
            // exhausted ReadLine returns null and only "BL8" is sent.
            lineno += 1;
            string tmp_str = streamReader.ReadLine();
            Console.WriteLine("{0} sending:BL8{1}", lineno, tmp_str);
            sendRNCommand("BL8" + tmp_str);
        }
        public void parseInputFile()
        {
            // Gaps the HEX file does not cover hash as 0xff bytes.
            for (int i = 0; i < VirtualFlash.Length; i++)
            {
                VirtualFlash[i] = 0xff;
            }
            fileStream = File.OpenRead(strFileName);
            lineno = 0;
            // The reader stays open after parsing because send_next_line reads the same file
            // again; it is closed when the "9" acknowledgement arrives, or here if parsing throws.
            streamReader = new StreamReader(fileStream, Encoding.UTF8, true, 128);
            try
            {
                localProcessHexFile();
            }
            catch
            {
                streamReader.Close();
                throw;
            }
        }
        /// <summary>
        /// 64-bit FNV-1a, xor each byte then multiply by the prime, over the first len bytes of
        /// VirtualFlash. The result is compared with the hash the device reports after flashing.
        /// </summary>
        public ulong fnv_hash(int addr, int len)
        {
            ulong hash = 14695981039346656037;
            byte octet;
            for (int i = 0; i < len; i++)
            {
                octet = VirtualFlash[i];
                hash ^= octet;
                hash *= 1099511628211;
                addr++;
            }
            return hash;
        }
        public void localProcessHexLine(String hexline)
        {
            Console.WriteLine(hexline);
            byte[] b = new byte[255];
            _m.pic.ConvertAsciiToHex(hexline.Substring(1), b);
            // The leading character is skipped and the rest is decoded to bytes, read as byte
            // count, 16-bit address, record type, then data from b[4].
            int byteCount = b[0];
            int _address = (b[1] << 8) | b[2];
            int _recordType = b[3];
            Console.WriteLine("{0:x} {1:X}", _address, _recordType);
            uint _hi, _lo;
            // Record type 04 sets the upper 16 bits of the running address from its two data bytes
            // and clears the lower half.
            if (_recordType == 0x04)
            {
                fileHash_currentAddress = 0;
                _hi = b[4];
                _lo = b[5];
                fileHash_currentAddress |= (_hi << 24 | _lo << 16);
            }
            // Record type 00 replaces the lower 16 bits with the record address. For example,
            // upper 0x0806 plus address 0x0010 with base 0x8060000 puts the first data byte at
            // offset 0x10.
            if (_recordType == 0x00)
            {
                _hi = b[1];
                _lo = b[2];
                fileHash_currentAddress &= 0xffff0000;
                fileHash_currentAddress |= (_hi << 8 | _lo);

                for (int i = 4; i < byteCount + 4 && i < b.Length; i++)
                {
                    // Bytes that fall outside the hash window are skipped, not written.
                    long offset = (long)fileHash_currentAddress + i - 4 - (long)fileHash_baseAddress;
                    if (offset < 0 || offset >= VirtualFlash.Length)
                    {
                        continue;
                    }
                    VirtualFlash[offset] = b[i];
                    Console.Write(b[i]+"  ");
                }
            }
        }
        public void localProcessHexFile()
        {
            maxlineno = 0;
            string line;
            while ((line = streamReader.ReadLine()) != null)
            {
                this.localProcessHexLine(line);
                maxlineno += 1;
            }
            // Rewinding the stream alone would leave the reader serving its buffered text.
            // Discarding the buffer makes send_next_line start again from the first line.
            fileStream.Position = 0;
            streamReader.DiscardBufferedData();
        }

        private void restart(object sender, RoutedEventArgs e)
        {
            if (updateinprogress)
            {
                _m.pic.commandIndex = 0;
                _m.pic.sendCommand(_m.pic.commandSequence[_m.pic.commandIndex]);
            }
        }

        private void HelpMe_bt_fw_update(object sender, RoutedEventArgs e)
        {
            String help_str = "btn44-fwupdate";
            // An open help window named "HelpMe" is reused and switched to this topic; otherwise a
            // new one is created.
            HelpForm _w = Application.Current.Windows.OfType<HelpForm>().Where(w => w.Name.Equals("HelpMe")).FirstOrDefault();
            if (_w == null)
            {
                HelpForm hf = new HelpForm(_m, help_str);
                hf.Show();
            }
            else
            {
                _w.Activate();
                _w.ProcessHelpMenu(help_str);
                //select a topic from the treeview widget
                _w.HelpTopic(help_str);
                _w.WindowState = WindowState.Normal;
            }
        }

        private void doUnload(object sender, RoutedEventArgs e)
        {
            // A new delegate over the same target and method compares equal, so this removes the
            // handler added in the constructor.
            _r.msgReceived -= new EventHandler(rnMessageRx);
        }
    }
}
